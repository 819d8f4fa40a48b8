using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NortaVio.DSS.Common.Clients.Rest;
using NortaVio.DSS.Common.Service;
using NortaVio.DSS.Common.Utils.Middleware;
using NortaVio.DSS.SignatureServer.Models;
using NortaVio.DSS.SignatureServer.Models.Web;

namespace NortaVio.DSS.SignatureServer.Clients
{
    /// <summary>
    /// Клиент сервера подписи (базовый адрес - "{signserver}/rest/api"); запросы и сертификаты -
    /// пользователя маркера доступа.
    /// </summary>
    public class SignServerClient : RestDssClient
    {
        public SignServerClient(string apiBaseAddress, RequestContext contextId, string accessToken = null)
            : base(apiBaseAddress, contextId, accessToken)
        {
        }

        /// <summary>
        /// Обращения идут с маркером доступа, заданным при создании клиента; без него сервер
        /// откажет, поэтому отсутствие маркера - ошибка до запроса.
        /// </summary>
        protected Task AuthenticateAsync(DssTransaction transaction)
        {
            if (HttpClient.DefaultRequestHeaders.Authorization == null)
                throw new InvalidOperationException("Маркер доступа сервера подписи не задан.");
            return Task.FromResult(0);
        }

        /// <summary>GET policy: политики УЦ и шаблоны обработки.</summary>
        public Task<DssPolicy> GetPolicyAsync()
            => ApiGetAsync<DssPolicy>("policy");

        /// <summary>POST requests: новый запрос на сертификат в УЦ caId; ответ - id запроса.</summary>
        public Task<int> CreateRequestExAsync(string distinguishedName, string template, int caId, Dictionary<RequestParams, string> parameters)
            => ApiPostAsync<int>("requests", new { DistName = distinguishedName, Template = template, CaId = caId, Parameters = parameters });

        /// <summary>GET requests/{id}</summary>
        public Task<DSSCertRequestEx> GetRequestAsync(int id)
            => ApiGetAsync<DSSCertRequestEx>($"requests/{id}");

        /// <summary>GET requests</summary>
        public Task<List<DSSCertRequestEx>> GetRequestsAsync()
            => ApiGetAsync<List<DSSCertRequestEx>>("requests");

        /// <summary>DELETE requests/{id}</summary>
        public Task DeleteRequestAsync(int id)
            => ApiDeleteAsync($"requests/{id}");

        /// <summary>GET certificates</summary>
        public Task<List<DSSCertificateEx>> GetCertificatesAsync()
            => ApiGetAsync<List<DSSCertificateEx>>("certificates");

        /// <summary>GET certificates/{id}</summary>
        public Task<DSSCertificateEx> GetCertificateAsync(int id)
            => ApiGetAsync<DSSCertificateEx>($"certificates/{id}");

        /// <summary>DELETE certificates/{id}</summary>
        public Task DeleteCertificateAsync(int id)
            => ApiDeleteAsync($"certificates/{id}");

        /// <summary>PATCH certificates/{id}: имя, признак "по умолчанию" или статус.</summary>
        public Task SetCertificatePropertyAsync(int id, CertificateProperty property)
            => ApiPatchAsync($"certificates/{id}", property);

        /// <summary>POST documents/{documentId}/sign: подпись документа операции; ответ - id подписанного документа.</summary>
        public Task<string> SignDocumentAsync(string operationId, string documentId, IDictionary<string, string> parameters)
            => ApiPostAsync<string>($"documents/{documentId}/sign", new { OperationId = operationId, Parameters = parameters });

        /// <summary>POST certificates: установка выпущенного сертификата пользователю userId.</summary>
        public async Task<DSSCertificateEx> InstallCertificateBase64Async(string certificateBase64, bool isServerSideCertificate, Guid? cspId, string userId = null)
        {
            await AuthenticateAsync(null);
            return await ApiPostAsync<DSSCertificateEx>("certificates", new InstallCertificateRequest { Certificate = certificateBase64, UserId = userId });
        }
    }
}
