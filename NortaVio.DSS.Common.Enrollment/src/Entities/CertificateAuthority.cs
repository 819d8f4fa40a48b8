/*
 * One configured CA record holding its ID, its type link, an enabled flag and a raw Settings
 * string. EnrollDescription exposes Enabled as IsEnabled.
 */
using NortaVio.DSS.Common.Utils.Configuration;

namespace NortaVio.DSS.Common.Enrollment.Entities
{
    public class CertificateAuthority : IConfigurableEntity
    {
        public int ID { get; set; }

        public int CATypeID { get; set; }

        public bool Enabled { get; set; }

        public string Settings { get; set; }

        public virtual CAType CAType { get; set; }

        public CertificateAuthority()
        { }
    }
}
