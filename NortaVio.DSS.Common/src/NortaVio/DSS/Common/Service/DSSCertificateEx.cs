/*
 * Certificate record as the signing server returns it, linking a Base64 certificate to its user
 * and its CA module.
 */
namespace NortaVio.DSS.Common.Service
{
    /// <summary>
    /// Сертификат пользователя на сервере подписи.
    /// </summary>
    public class DSSCertificateEx
    {
        public int ID { get; set; }

        public string UserId { get; set; }

        public int CertificateAuthorityID { get; set; }

        public string CertificateBase64 { get; set; }

        public string DName { get; set; }

        /// <summary>
        /// Nullable, so a missing status is not read as ACTIVE (0).
        /// </summary>
        public DSSCertificateStatusEnum? Status { get; set; }

        public string FriendlyName { get; set; }

        public bool IsDefault { get; set; }
    }
}
