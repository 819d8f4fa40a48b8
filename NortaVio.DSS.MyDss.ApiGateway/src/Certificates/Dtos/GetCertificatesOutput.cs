/*
 * Wraps an array of CertificateOutput entries for a single reply.
 */
namespace NortaVio.DSS.MyDss.ApiGateway.Certificates.Dtos
{
    public class GetCertificatesOutput
    {
        public  CertificateOutput[] Certificates { get; set; }
    }
}
