using System.Threading.Tasks;
using NortaVio.DSS.Common.Clients.Rest;
using NortaVio.DSS.Common.Utils.Middleware;
using NortaVio.DSS.MyDss.ApiGateway.Operations.Dtos;

namespace NortaVio.DSS.Identity.Clients
{
    /// <summary>
    /// Клиент STS службы идентификации (базовый адрес - адрес службы): операции, ждущие
    /// подтверждения пользователем, и их подтверждение.
    /// </summary>
    public class StsClient : RestDssClient
    {
        public StsClient(string apiBaseAddress, RequestContext contextId, string accessToken = null)
            : base(apiBaseAddress, contextId, accessToken)
        {
        }

        /// <summary>GET api/mydss/operations[?opId=]: операции пользователя, ждущие подтверждения.</summary>
        public Task<GetOperationOutput> GetOperationsAsync(string opId = null)
            => ApiGetAsync<GetOperationOutput>("api/mydss/operations" + (string.IsNullOrEmpty(opId) ? string.Empty : "?opId=" + System.Uri.EscapeDataString(opId)));

        /// <summary>POST api/mydss/operations: операция подписания документа пользователя; ответ - её id.</summary>
        public Task<string> CreateSignOperationAsync(string documentId)
            => ApiPostAsync<string>("api/mydss/operations", new { DocumentId = documentId });
    }
}
