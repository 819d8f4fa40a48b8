/*
 * Body for the delete action, which names its target by Cid and Rid.
 */
using NortaVio.DSS.MyDss.ApiGateway.Common.Dtos;

namespace NortaVio.DSS.MyDss.ApiGateway.Certificates.Dtos
{
    public class DeleteCertificateInput : MdagRequest
    {
        public string Cid { get; set; }

        public string Rid { get; set; }
    }
}
