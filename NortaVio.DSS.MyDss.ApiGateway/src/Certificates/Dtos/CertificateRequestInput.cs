/*
 * Body for the create action: the CaId, the Tid and the Dn string dictionary, on top of the shared
 * MdagRequest fields.
 */
using NortaVio.DSS.MyDss.ApiGateway.Common.Dtos;
using System.Collections.Generic;

namespace NortaVio.DSS.MyDss.ApiGateway.Certificates.Dtos
{
    public class CertificateRequestInput : MdagRequest
    {
        public int CaId { get; set; }

        public string Tid { get; set; }

        public IDictionary<string, string> Dn { get; set; }
    }
}
