/*
 * Body for the friendlyname action: the Cid and the new FriendlyName.
 */
using NortaVio.DSS.MyDss.ApiGateway.Common.Dtos;

namespace NortaVio.DSS.MyDss.ApiGateway.Certificates.Dtos
{
    public class SetFriendlyNameInput : MdagRequest
    {
        public string Cid { get; set; }

        public string FriendlyName { get; set; }
    }
}
