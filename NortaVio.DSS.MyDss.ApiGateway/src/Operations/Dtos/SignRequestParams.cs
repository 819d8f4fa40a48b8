/*
 * Key names for sign request parameters: signTemplateId, certId and pinCode.
 */
namespace NortaVio.DSS.MyDss.ApiGateway.Operations.Dtos
{
    public static class SignRequestParams
    {
        public const string SignTemplateId = "signTemplateId";

        public const string CertId = "certId";

        public const string PinCode = "pinCode";
    }
}
