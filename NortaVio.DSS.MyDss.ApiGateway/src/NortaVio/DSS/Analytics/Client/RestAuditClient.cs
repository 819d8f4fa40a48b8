using System.Threading.Tasks;
using NortaVio.DSS.Analytics.WebApi.Models;
using NortaVio.DSS.Common.AnalyticsService;
using NortaVio.DSS.Common.Clients.Rest;
using NortaVio.DSS.Common.Utils.Middleware;

namespace NortaVio.DSS.Analytics.Client
{
    /// <summary>
    /// Клиент аудита службы аналитики (базовый адрес - адрес службы).
    /// </summary>
    public class RestAuditClient : RestDssClient
    {
        public RestAuditClient(string apiBaseAddress, RequestContext contextId, string accessToken = null)
            : base(apiBaseAddress, contextId, accessToken)
        {
        }

        /// <summary>POST api/audit/records: записи аудита пользователя маркера.</summary>
        public Task<DssAuditRecordsResponse> GetAuditRecordsAsync(GetAuditRecordsInput input)
            => ApiPostAsync<DssAuditRecordsResponse>("api/audit/records", input);
    }
}
