/*
 * Body for the revoke action: the Cid, an integer Reason and a long Date.
 */
using NortaVio.DSS.MyDss.ApiGateway.Common.Dtos;

namespace NortaVio.DSS.MyDss.ApiGateway.Certificates.Dtos
{
    public class RevokeRequestInput : MdagRequest
    {
        public string Cid { get; set; }

        public int Reason { get; set; }

        public long Date { get; set; }
    }
}
