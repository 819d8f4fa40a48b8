/*
 * Error codes with explicit values. InternalError is declared first but has the value 10, so
 * default(MdagErrorCodes) is AccessDenied, which is 0.
 */
namespace NortaVio.DSS.MyDss.ApiGateway.Common
{
    public enum MdagErrorCodes
    {
        InternalError = 10,
        AccessDenied = 0,
        UserNotFound = 1,
        IvalidInput = 2,
        InvalidKeyId = 3,
        IvalidTemplateId = 4,
        InvalidCertId = 5,
        InvalidRequestId = 6,
        InvalidRevocationReason = 7,
        RequestNotFound = 8,
        CertificateNotFound = 9
    }
}
