/*
 * Body for the hold action: the Cid, plus HoldDate and UnholdDate as long values.
 */
using NortaVio.DSS.MyDss.ApiGateway.Common.Dtos;

namespace NortaVio.DSS.MyDss.ApiGateway.Certificates.Dtos
{
    public class HoldRequestInput : MdagRequest
    {
        public string Cid { get; set; }

        public long HoldDate { get; set; }

        public long UnholdDate { get; set; }
    }
}
