/*
 * A Web API action filter that stops an action from running when model binding left the model
 * state invalid, and answers with 400 Bad Request instead. An oversized-request error among the
 * binding errors is checked first and gets a short fixed message, so it applies even to actions
 * marked to skip validation. Other invalid states are logged as JSON and returned with full error
 * details. If the action carries SkipModelValidationAttribute, it runs with the invalid state
 * instead.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Management;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using System.Web.Http.Results;
using NortaVio.DSS.Common.Utils.Logging;
using NortaVio.DSS.SignatureServer.Web.Infrastructure;
using Newtonsoft.Json;

namespace NortaVio.DSS.MyDss.ApiGateway.Infrastructure
{
    public class ValidateModelAttribute : ActionFilterAttribute
    {
        public ILogger<ValidateModelAttribute> Logger { get; set; }

        public override async Task OnActionExecutingAsync(HttpActionContext actionContext, CancellationToken cancellationToken)
        {
            if (!actionContext.ModelState.IsValid)
            {
                // Only the first error whose exception is an HttpException with the post-too-large
                // web event code is used; other exceptions and plain message errors are passed
                // over here.
                var maxRequestSizeExceeded = actionContext.ModelState.Values
                    .SelectMany(v => v.Errors)
                    .Where(e => 
                            (e.Exception is HttpException exception) && 
                            exception.WebEventCode == WebEventCodes.RuntimeErrorPostTooLarge
                        )
                    .Select(e => e.Exception)
                    .FirstOrDefault() as HttpException;

                if (maxRequestSizeExceeded != null)
                {
                    Logger.WriteError($"The request to {actionContext.Request.RequestUri} failed: " + Constants.Errors.InfrastructureErrors.MaxRequestSizeExceeded);
                    var result = new BadRequestErrorMessageResult(Constants.Errors.InfrastructureErrors.MaxRequestSizeExceeded, (ApiController)actionContext.ControllerContext.Controller);

                    actionContext.Response = await result.ExecuteAsync(cancellationToken);
                    return;
                }

                Collection<SkipModelValidationAttribute> skipValidation = actionContext.ActionDescriptor
                    .GetCustomAttributes<SkipModelValidationAttribute>();
                if (skipValidation != null && skipValidation.Any())
                {
                    return;
                }

                LogModelState(actionContext);

                // Error details are included whatever the configured detail policy is, so the
                // client sees the message for each field.
                actionContext.Request.GetRequestContext().IncludeErrorDetail = true;
                actionContext.Response = actionContext.Request.CreateErrorResponse(HttpStatusCode.BadRequest, actionContext.ModelState);
            }
        }

        private void LogModelState(HttpActionContext actionContext)
        {
            // The true flag includes error details, matching what the client receives; null
            // members are left out of the logged JSON.
            var error = new HttpError(actionContext.ModelState, true);
            Logger.WriteError($"The request '{actionContext.Request.RequestUri}' is invalid. Error:\r\n" + JsonConvert.SerializeObject(error, new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            }));
        }
    }
}
