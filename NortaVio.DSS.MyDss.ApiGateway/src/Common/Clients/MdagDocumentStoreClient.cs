using System.Net.Http;
using NortaVio.DSS.Common.Utils.Middleware;
using NortaVio.DSS.DocumentStore.Client;

namespace NortaVio.DSS.MyDss.ApiGateway.Common.Clients
{
    /// <summary>
    /// Класс клиента для обращения к API СХД.
    /// </summary>
    public class MdagDocumentStoreClient : DocumentStoreClient
    {
        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="apiBaseAddress">Базовый адрес API.</param>
        /// <param name="contextId">Контекст запроса.</param>
        /// <param name="accessToken">Токен доступа.</param>
        public MdagDocumentStoreClient(string apiBaseAddress, RequestContext contextId, string accessToken = null)
            : base(apiBaseAddress, contextId, accessToken)
        {
        }

        /// <summary>
        /// Replaces the base success check so that failures from the document store become gateway
        /// errors whose source is DocumentStore.
        /// </summary>
        protected override void EnsureSuccessStatusCode(
            HttpResponseMessage response, string localUri)
        {
            LogResponse(response);

            // Logging comes first so the response is recorded even when ThrowIfError throws for a
            // failed status.
            MdagClientUtils.ThrowIfError(response, MdagErrorSources.DocumentStore);
        }
    }
}
