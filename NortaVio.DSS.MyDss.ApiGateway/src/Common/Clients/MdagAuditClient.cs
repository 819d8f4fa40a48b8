/*
 * Extends the shared audit REST client so that each response it checks is first logged and then
 * passed to MdagClientUtils.ThrowIfError, tagged with the audit error source.
 */
using System.Net.Http;
using NortaVio.DSS.Analytics.Client;
using NortaVio.DSS.Common.Utils.Middleware;

namespace NortaVio.DSS.MyDss.ApiGateway.Common.Clients
{
    /// <summary>
    /// Класс MdagAuditClient.
    /// </summary>
    public class MdagAuditClient : RestAuditClient
    {
        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="apiBaseAddress">Базовый адрес API.</param>
        /// <param name="contextId">Контекст запроса.</param>
        /// <param name="accessToken">Токен доступа.</param>
        public MdagAuditClient(string apiBaseAddress, RequestContext contextId, string accessToken = null)
            : base(apiBaseAddress, contextId, accessToken)
        {
        }

        protected override void EnsureSuccessStatusCode(
            HttpResponseMessage response, string localUri)
        {
            // Logging comes before the check, so a failing response is still recorded if
            // ThrowIfError throws.
            LogResponse(response);

            MdagClientUtils.ThrowIfError(response, MdagErrorSources.Audit);
        }
    }
}
