/*
 * Adds only a Cid to the common request base; unlike HoldRequestInput, it carries no dates.
 */
using NortaVio.DSS.MyDss.ApiGateway.Common.Dtos;

namespace NortaVio.DSS.MyDss.ApiGateway.Certificates.Dtos
{
    public class UnholdRequestInput : MdagRequest
    {
        public string Cid { get; set; }
    }
}
