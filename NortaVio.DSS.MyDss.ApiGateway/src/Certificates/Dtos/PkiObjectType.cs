/*
 * Marks a CertificateOutput entry as Crt or Req; Crt has the value 0.
 */
namespace NortaVio.DSS.MyDss.ApiGateway.Certificates.Dtos
{
    public enum PkiObjectType
    {
        Crt,
        Req
    }
}
