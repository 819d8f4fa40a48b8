using System;
using System.Net.Http;
using System.Threading.Tasks;
using NortaVio.DSS.Common.Utils.Middleware;
using NortaVio.DSS.Identity.Clients;

namespace NortaVio.DSS.MyDss.ApiGateway.Common.Clients
{
    /// <summary>
    /// Класс клиента для обращения к MyDss.Sts.
    /// </summary>
    public class MdagStsClient : StsClient
    {
        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="apiBaseAddress">Базовый адрес API.</param>
        /// <param name="contextId">Контекст запроса.</param>
        /// <param name="accessToken">Токен доступа.</param>
        public MdagStsClient(string apiBaseAddress, RequestContext contextId, string accessToken = null)
            : base(apiBaseAddress, contextId, accessToken)
        {
        }

        /// <summary>
        /// Replaces the base success check so that token service failures become gateway errors
        /// whose source is Sts.
        /// </summary>
        protected override void EnsureSuccessStatusCode(
            HttpResponseMessage response, string localUri)
        {
            LogResponse(response);

            // The response is logged before this call because a failed status throws here.
            MdagClientUtils.ThrowIfError(response, MdagErrorSources.Sts);
        }

        /// <summary>
        /// Подтверждает ранее одобренную операцию. Подтверждение (TOTP) происходит асинхронно.
        /// Результат операции придет через un/sn.
        /// </summary>
        /// <param name="approvedOperation">Одобренная операция (X, Y, id, type, не более одного списка).</param>
        /// <param name="hmac">HMAC, высчитанный от (X || Y).</param>
        public async Task ConfirmOperationAsync(string approvedOperation, byte[] hmac)
        {
            // Both values go in one anonymous body under the names approvedOperation and hmac;
            // only the request is awaited, since the confirmation result arrives separately.
            await this.ApiPostAsync("api/mydss/message", new {approvedOperation, hmac});
        }
    }
}
