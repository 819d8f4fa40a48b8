/*
 * Body for the default action: the Cid and the IsDefault flag to apply.
 */
using NortaVio.DSS.MyDss.ApiGateway.Common.Dtos;

namespace NortaVio.DSS.MyDss.ApiGateway.Certificates.Dtos
{
    public class SetDefaultInput : MdagRequest
    {
        public string Cid { get; set; }

        public bool IsDefault { get; set; }
    }
}
