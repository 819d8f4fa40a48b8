namespace NortaVio.DSS.Common.UserManagementService.QRCode
{
    /// <summary>
    /// Данные QR-кода проверки устройства: одноразовый nonce для ключа.
    /// </summary>
    public class QRCodeVerificaton
    {
        public QRCodeVerificatonData data { get; set; }
    }

    public class QRCodeVerificatonData
    {
        public string kid { get; set; }

        public byte[] nonce { get; set; }
    }
}
