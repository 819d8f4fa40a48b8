/*
 * Exposes three versioned routes: listing waiting operations, confirming one, and signing a
 * document. Each action passes its input straight to OperationsManager. A successful MdagResult is
 * turned into 200 OK, and any other result goes through CreateFaultResponse. Every action
 * authenticates with a Kauth key. Sign is the only action that names SignServer alongside Usms,
 * and its manager method calls both the STS client and the sign server client.
 */
using System.Threading.Tasks;
using System.Web.Http;
using NortaVio.DSS.MyDss.ApiGateway.Authentication;
using NortaVio.DSS.MyDss.ApiGateway.Common;
using NortaVio.DSS.MyDss.ApiGateway.Infrastructure;
using NortaVio.DSS.MyDss.ApiGateway.Operations.Dtos;
using Microsoft.Web.Http;

namespace NortaVio.DSS.MyDss.ApiGateway.Operations
{
    [ApiVersion("1.0")]
    [ValidateModel]
    public class OperationsController : MdagApiController
    {
        /// <summary>
        /// Injected through the constructor. The controller holds no other state.
        /// </summary>
        private readonly OperationsManager operationsManager;

        public OperationsController(OperationsManager operationsManager)
        {
            this.operationsManager = operationsManager;
        }

        /// <summary>
        /// Операции текущего пользователя, ожидающие подтверждения, или одна по OpId.
        /// </summary>
        [HttpGet]
        [Route("v{version:apiVersion}/operations", Name = "v1-operations-get")]
        [MdagAuthenticate(MyDssResources.Usms, KeyType = MyDssKeyTypes.Kauth, NoBody = true)]
        [MdagRequest]
        public async Task<IHttpActionResult> GetOperations([MdagRequestInit] GetOperationsInput input)
        {
            // The GET carries no body (NoBody = true), so the input is bound through
            // MdagRequestInit.
            var result = await operationsManager.GetAsync(input);
            return result.Succeeded ? Ok(result.Value) : CreateFaultResponse(result);
        }

        /// <summary>
        /// Подтверждение или отклонение операции.
        /// </summary>
        [HttpPost]
        [Route("v{version:apiVersion}/operations/confirm", Name = "v1-operations-confirm")]
        [MdagAuthenticate(MyDssResources.Usms, KeyType = MyDssKeyTypes.Kauth)]
        [MdagRequest]
        public async Task<IHttpActionResult> Confirm(ApproveRequestInput input)
        {
            var result = await operationsManager.ConfirmAsync(input);
            // Success returns 200 with an empty body, since ConfirmAsync produces no value.
            return result.Succeeded ? Ok() : CreateFaultResponse(result);
        }

        /// <summary>
        /// Создание операции подписания документа и его подписание.
        /// </summary>
        [HttpPost]
        [Route("v{version:apiVersion}/operations/sign", Name = "v1-operations-sign")]
        [MdagAuthenticate(new MyDssResources[] { MyDssResources.SignServer, MyDssResources.Usms }, KeyType = MyDssKeyTypes.Kauth)]
        [MdagRequest]
        public async Task<IHttpActionResult> Sign(SignRequestInput input)
        {
            var result = await operationsManager.SignAsync(input);
            // On success the body holds both the new operation id and the signed document id.
            return result.Succeeded ? Ok(result.Value) : CreateFaultResponse(result);
        }
    }
}
