using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using NortaVio.DSS.MyDss.ApiGateway.Common.Dtos;

namespace NortaVio.DSS.MyDss.ApiGateway.Infrastructure
{
    /// <summary>
    /// MDAG request attribute.
    /// </summary>
    public class MdagRequestAttribute : ActionFilterAttribute
    {
        /// <summary>
        /// Called prior to the IHttpActionMethodExecutor's ExecuteActionAsync method.
        /// </summary>
        /// <param name="actionContext">The action context.</param>
        /// <param name="cancellationToken">The cancellation token associated with the filter.</param>
        public override Task OnActionExecutingAsync(HttpActionContext actionContext, CancellationToken cancellationToken)
        {
            //////////////////////////////////////////////////////////////////////
            // Проверяем в действии, есть ли ссылка на MdagRequest

            var suitableArgument = actionContext.ActionArguments.FirstOrDefault();
            // Only the first action argument is checked. If the MdagRequest is not the first
            // parameter, or the action has none, Subject is not set.
            if (suitableArgument.Value is MdagRequest request)
            {
                // Takes whatever principal the authentication filters set for this request.
                request.Subject = actionContext.RequestContext.Principal;
            }

            return Task.FromResult(0);
        }
    }
}
