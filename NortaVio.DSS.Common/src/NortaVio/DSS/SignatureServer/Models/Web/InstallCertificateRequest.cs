namespace NortaVio.DSS.SignatureServer.Models.Web
{
    /// <summary>
    /// Установка сертификата (Base64) пользователю UserId.
    /// </summary>
    public class InstallCertificateRequest
    {
        public string Certificate { get; set; }

        public string UserId { get; set; }
    }
}
