namespace TransactionsWebApp.Clients.Models.Ums
{
    /// <summary>
    /// Класс, представляющий ответ методов SignTransaction и SignDocument UMS-SDK
    /// </summary>
    public class MyDssKinit
    {
        /// <summary>
        /// QR код в виде Base64 строки для входа через КриптоПро MyDepstro
        /// </summary>
        public string QRCode
        {
            // Holds only the Base64 text of the image; decode it before display. Null until the
            // signing call fills it.
            get; set;
        }

        /// <summary>
        /// Станартный формат QR кода, описанный здесь:
        /// https://www.iana.org/assignments/uri-schemes/prov/multipas
        /// </summary>
        public string QRCodeData
        {
            // Carries the raw URI the QR encodes, unencoded.
            get; set;
        }
    }
}
