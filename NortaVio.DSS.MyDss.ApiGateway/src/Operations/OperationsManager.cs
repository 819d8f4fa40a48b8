/*
 * Turns operation requests into calls to the STS client and the sign server client, which are
 * obtained from each input. Every public method uses the same error mapping. An
 * MdagResultException yields its carried result, retyped when a value type is needed. Any other
 * exception becomes InternalError with the exception message. The manager keeps no state between
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NortaVio.DSS.MyDss.ApiGateway.Common;
using NortaVio.DSS.MyDss.ApiGateway.Configuration;
using NortaVio.DSS.MyDss.ApiGateway.Operations.Dtos;

namespace NortaVio.DSS.MyDss.ApiGateway.Operations
{
    /// <summary>
    /// Operations waiting for the user (STS): listing, confirmation and signing of a document.
    /// </summary>
    public class OperationsManager : MdagManager
    {
        public OperationsManager(MdagConfigurationManager configurationManager) : base(configurationManager)
        {
        }

        public async Task<MdagResult<GetOperationOutput>> GetAsync(GetOperationsInput input)
        {
            try
            {
                // OpId is passed as given, and a null or empty OpId makes the STS client list all
                // waiting operations.
                return Succeeded(await GetStsClient(input).GetOperationsAsync(input.OpId));
            }
            catch (MdagResultException e)
            {
                // OfType carries the same error over to the result type this method returns.
                return e.MdagResult.OfType<GetOperationOutput>();
            }
            catch (Exception e)
            {
                return new MdagResult<GetOperationOutput>(MdagErrorCodes.InternalError, e.Message);
            }
        }

        public async Task<MdagResult> ConfirmAsync(ApproveRequestInput input)
        {
            try
            {
                await GetStsClient(input).ConfirmOperationAsync(input.ApprovedOperation, input.Hmac);
                return Succeeded();
            }
            catch (MdagResultException e)
            {
                return e.MdagResult;
            }
            catch (Exception e)
            {
                return new MdagResult(MdagErrorCodes.InternalError, e.Message);
            }
        }

        /// <summary>
        /// Creates the signing operation over the document, then has the sign server sign it.
        /// </summary>
        public async Task<MdagResult<SignRequestOutput>> SignAsync(SignRequestInput input)
        {
            try
            {
                // Only DocId is checked. CertId, SignTemplateId and PinCode may be null and are
                // then sent as null dictionary values.
                if (string.IsNullOrEmpty(input.DocId))
                    return NotValid<SignRequestOutput>(MdagErrorCodes.IvalidInput, "Параметр [DocId] не задан.");

                // The operation has to exist first, because its id is passed to SignDocumentAsync.
                // If signing then fails, the operation stays created and the caller gets an error
                // without the OpId.
                var opId = await GetStsClient(input).CreateSignOperationAsync(input.DocId);
                var signedDocId = await GetSignServerClient(input).SignDocumentAsync(opId, input.DocId, new Dictionary<string, string>
                {
                    { SignRequestParams.CertId, input.CertId },
                    { SignRequestParams.SignTemplateId, input.SignTemplateId },
                    { SignRequestParams.PinCode, input.PinCode }
                });

                return Succeeded(new SignRequestOutput { OpId = opId, SignedDocId = signedDocId });
            }
            catch (MdagResultException e)
            {
                return e.MdagResult.OfType<SignRequestOutput>();
            }
            catch (Exception e)
            {
                return new MdagResult<SignRequestOutput>(MdagErrorCodes.InternalError, e.Message);
            }
        }
    }
}
