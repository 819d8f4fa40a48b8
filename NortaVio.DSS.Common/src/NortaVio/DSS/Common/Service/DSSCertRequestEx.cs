namespace NortaVio.DSS.Common.Service
{
    /// <summary>
    /// Запрос на сертификат на сервере подписи; CertificateID задан, когда сертификат выпущен.
    /// </summary>
    public class DSSCertRequestEx
    {
        public int ID { get; set; }

        public string UserId { get; set; }

        public int CertificateAuthorityID { get; set; }

        public string Base64Request { get; set; }

        public string DistName { get; set; }

        public DSSRequestStatusEnum Status { get; set; }

        public int CertificateID { get; set; }
    }
}
