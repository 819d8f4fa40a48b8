/*
 * One entry returned from the certificate store. Type tells a Crt from a Req, and the entry
 * carries its Rid and Cid ids, its content bytes, a CaId and a Dn string dictionary. It also holds
 * NotBefore and NotAfter as longs, a state string, a friendly name and a default flag.
 */
using System.Collections.Generic;

namespace NortaVio.DSS.MyDss.ApiGateway.Certificates.Dtos
{
    public class CertificateOutput
    {
        public PkiObjectType Type { get; set; }

        public string Rid { get; set; }

        public string Cid { get; set; }

        public byte[] Content { get; set; }

        public int CaId { get; set; }

        public IDictionary<string, string> Dn { get; set; }

        public long NotBefore { get; set; }

        public long NotAfter { get; set; }

        public string State { get; set; }

        public string FriendlyName { get; set; }

        public bool IsDefault { get; set; }
    }
}
