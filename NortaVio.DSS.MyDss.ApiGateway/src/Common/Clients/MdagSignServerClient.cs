/*
 * Extends the signature server client in two ways. Each response it checks is logged and passed to
 * MdagClientUtils.ThrowIfError under the SignServer error source. It also adds a call that
 * installs a Base64-encoded certificate through the certificatesex endpoint.
 */
using System.Net.Http;
using System.Threading.Tasks;
using NortaVio.DSS.Common.Service;
using NortaVio.DSS.Common.Utils.Middleware;
using NortaVio.DSS.SignatureServer.Clients;
using NortaVio.DSS.SignatureServer.Models;
using NortaVio.DSS.SignatureServer.Models.Web;

namespace NortaVio.DSS.MyDss.ApiGateway.Common.Clients
{
    /// <summary>
    /// Класс MdagSignServerClient.
    /// </summary>
    public class MdagSignServerClient : SignServerClient
    {
        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="apiBaseAddress">Базовый адрес API.</param>
        /// <param name="contextId">Контекст запроса.</param>
        /// <param name="accessToken">Токен доступа.</param>
        public MdagSignServerClient(string apiBaseAddress, RequestContext contextId, string accessToken = null)
            : base(apiBaseAddress, contextId, accessToken)
        {
        }

        protected override void EnsureSuccessStatusCode(
            HttpResponseMessage response, string localUri)
        {
            // Logging comes first, so the response is kept even when the check throws.
            LogResponse(response);

            MdagClientUtils.ThrowIfError(response, MdagErrorSources.SignServer);
        }

        public async Task<DSSCertificateEx> InstallCertificateExBase64Async(string certificateBase64, bool isServerSideCertificate, System.Guid? cspId, string userId = null)
        {
            // The base client's authentication step runs before the request is built and posted.
            await AuthenticateAsync(null);

            // The certificate goes into the body as the Base64 text it arrived as, and userId may
            // stay null.
            var installRequest = new InstallCertificateRequest
            {
                Certificate = certificateBase64,
                UserId = userId
            };

            // Posts to the relative path certificatesex and returns the reply read as
            // DSSCertificateEx.
            return await ApiPostAsync<DSSCertificateEx>("certificatesex", installRequest);
        }
    }
}
