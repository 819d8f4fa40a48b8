/*
 * Carries one certificate change at a time. Each constructor sets a single property and leaves the
 * others null, so an unset property stays distinguishable from a set one.
 */
namespace NortaVio.DSS.Common.Service
{
    /// <summary>
    /// Изменяемое свойство сертификата: одно из имени, признака "по умолчанию" и статуса.
    /// </summary>
    public class CertificateProperty
    {
        public CertificateProperty()
        {
        }

        public CertificateProperty(string friendlyName)
        {
            FriendlyName = friendlyName;
        }

        public CertificateProperty(bool isDefault)
        {
            IsDefault = isDefault;
        }

        public CertificateProperty(CertificateStatus status)
        {
            Status = status;
        }

        public string FriendlyName { get; set; }

        /// <summary>
        /// Nullable so that "not set" differs from false.
        /// </summary>
        public bool? IsDefault { get; set; }

        public CertificateStatus Status { get; set; }
    }
}
