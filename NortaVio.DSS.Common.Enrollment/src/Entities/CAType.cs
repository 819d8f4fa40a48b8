/*
 * Database record for a CA module type. EnrollTypeDescription splits its Name into "type,assembly"
 * and requires exactly two parts.
 */
using System.Collections.Generic;

namespace NortaVio.DSS.Common.Enrollment.Entities
{
    public class CAType
    {
        public CAType()
        {
            // Starts the navigation collection empty, so a new instance never exposes a null
            // collection.
            this.CertificateAuthority = new HashSet<CertificateAuthority>();
        }

        public int ID { get; set; }

        public string Name { get; set; }

        public virtual ICollection<CertificateAuthority> CertificateAuthority { get; set; }
    }
}
