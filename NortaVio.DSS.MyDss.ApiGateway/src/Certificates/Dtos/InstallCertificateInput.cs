/*
 * Body shared by both install actions, carrying the certificate as the string Crt.
 */
using NortaVio.DSS.MyDss.ApiGateway.Common.Dtos;

namespace NortaVio.DSS.MyDss.ApiGateway.Certificates.Dtos
{
    public class InstallCertificateInput : MdagRequest
    {
        public string Crt { get; set; }
    }
}
