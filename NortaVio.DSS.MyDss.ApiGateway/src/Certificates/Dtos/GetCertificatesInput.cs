/*
 * Body for the get action; it adds no fields to MdagRequest.
 */
using NortaVio.DSS.MyDss.ApiGateway.Common.Dtos;

namespace NortaVio.DSS.MyDss.ApiGateway.Certificates.Dtos
{
    public class GetCertificatesInput : MdagRequest
    {
    }
}
