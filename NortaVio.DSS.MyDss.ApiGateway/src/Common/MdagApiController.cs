/*
 * Turns a failed MdagResult into a Web API action result for controllers built on this base class.
 * CreateFaultResponse compares the error code with known codes in a fixed order and either throws,
 * returns a built-in result, or returns the nested BadRequestErrorMessageResultEx. That result
 * keeps the error fields and the controller until Web API runs it, then writes a 400 response
 * carrying them.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Results;
using NortaVio.DSS.Identity.Services.UserManagement;

namespace NortaVio.DSS.MyDss.ApiGateway.Common
{
    public abstract class MdagApiController : ApiController
    {
        /// <summary>
        /// InternalError throws, so callers must handle it before reaching here. UserNotFound maps
        /// to 404, AccessDenied to 403, anything else to 400 with a body.
        /// </summary>
        protected IHttpActionResult CreateFaultResponse(MdagResult result)
        {
            // Checked first, so an internal error never reaches the client as a 400 body; the
            // exception has no message, so the result's description is dropped.
            if (result.ErrorCode == MdagErrorCodes.InternalError.ToErrorCode())
                throw new InvalidOperationException();

            if (result.ErrorCode == MdagErrorCodes.UserNotFound.ToErrorCode())
                return NotFound();

            if (result.ErrorCode == MdagErrorCodes.AccessDenied.ToErrorCode())
                return new StatusCodeResult(System.Net.HttpStatusCode.Forbidden, this);

            // Any code not matched above, including an unrecognised one, falls through to this 400
            // with code, description and source.
            return new BadRequestErrorMessageResultEx(result.ErrorCode, result.ErrorDescription, result.ErrorCodeSource.ToString(), this);
        }

        /// <summary>
        /// Bad request error with error code result.
        /// </summary>
        protected class BadRequestErrorMessageResultEx : IHttpActionResult
        {
            /// <summary>
            /// Kept so the request is read only at execution time, which needs controller.Request
            /// to be set by then.
            /// </summary>
            private readonly ApiController controller;
            private readonly string error;
            private readonly string errorDetail;
            private readonly string errorSource;

            public BadRequestErrorMessageResultEx(string error, string errorDetail, string errorSource, ApiController controller)
            {
                this.error = error;
                this.errorDetail = errorDetail;
                this.errorSource = errorSource;
                this.controller = controller;
            }

            public Task<HttpResponseMessage> ExecuteAsync(CancellationToken cancellationToken)
            {
                // The anonymous object is serialised by the request configuration's formatters, or
                // by a new HttpConfiguration's defaults when the request has none.
                var response = controller.Request.CreateResponse(HttpStatusCode.BadRequest,
                                                                 new
                                                                 {
                                                                     Error = error,
                                                                     ErrorDetail = errorDetail,
                                                                     ErrorSource = errorSource
                                                                 },
                                                                 controller.Request.GetConfiguration() ?? new HttpConfiguration());

                // The response is built synchronously, so it is wrapped in an already completed
                // task.
                return Task.FromResult(response);
            }
        }
    }
}
