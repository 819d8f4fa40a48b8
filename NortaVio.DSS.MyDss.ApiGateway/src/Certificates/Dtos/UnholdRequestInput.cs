using NortaVio.DSS.MyDss.ApiGateway.Common.Dtos;

namespace NortaVio.DSS.MyDss.ApiGateway.Certificates.Dtos
{
    /// <summary>
    /// The qualified base name resolves to the same MdagRequest as the other inputs.
    /// </summary>
    public class UnholdRequestInput : MyDss.ApiGateway.Common.Dtos.MdagRequest
    {
        public string Cid { get; set; }
    }
}
