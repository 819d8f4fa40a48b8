/*
 * Extends the user self-management client so that each response it checks is logged and then
 * passed to MdagClientUtils.ThrowIfError with the SelfUms error source. The constructor only
 * forwards its arguments to the base client.
 */
using System.Net.Http;
using NortaVio.DSS.Common.Utils.Middleware;
using NortaVio.DSS.Identity.Clients;

namespace NortaVio.DSS.MyDss.ApiGateway.Common.Clients
{
    /// <summary>
    /// Класс MdagSelfUmsClient.
    /// </summary>
    public class MdagSelfUmsClient : UserSelfManagementClient
    {
        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="apiBaseAddress">Базовый адрес API МПАС.</param>
        /// <param name="contextId">Контекст запроса.</param>
        /// <param name="accessToken">Токен доступа.</param>
        public MdagSelfUmsClient(string apiBaseAddress, RequestContext contextId, string accessToken = null)
            : base(apiBaseAddress, contextId, accessToken)
        {
        }

        protected override void EnsureSuccessStatusCode(
            HttpResponseMessage response, string localUri)
        {
            // Logged first so that an error response is still recorded if ThrowIfError throws.
            LogResponse(response);

            MdagClientUtils.ThrowIfError(response, MdagErrorSources.SelfUms);
        }
    }
}
