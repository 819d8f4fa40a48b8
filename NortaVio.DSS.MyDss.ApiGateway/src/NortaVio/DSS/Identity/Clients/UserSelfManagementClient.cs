using System.Threading.Tasks;
using NortaVio.DSS.Common.Clients.Rest;
using NortaVio.DSS.Common.UserManagementService;
using NortaVio.DSS.Common.UserManagementService.AuthDataInfos;
using NortaVio.DSS.Common.Utils.Middleware;

namespace NortaVio.DSS.Identity.Clients
{
    /// <summary>
    /// Клиент самообслуживания пользователя службы идентификации (базовый адрес - "{idp}/self");
    /// пользователь и его ключ определяются маркером доступа.
    /// </summary>
    public class UserSelfManagementClient : RestDssClient
    {
        public UserSelfManagementClient(string apiBaseAddress, RequestContext contextId, string accessToken = null)
            : base(apiBaseAddress, contextId, accessToken)
        {
        }

        /// <summary>GET mydss/keys: ключи пользователя.</summary>
        public Task<MyDssUserAuthTokenInfo> GetUserMyDssAuthTokenInfo()
            => ApiGetAsync<MyDssUserAuthTokenInfo>("mydss/keys");

        /// <summary>GET mydss/users/{userId}/keys: ключи указанного пользователя (вызов службы).</summary>
        public Task<MyDssUserAuthTokenInfo> GetUserMyDssAuthTokenInfoAnon(string userId)
            => ApiGetAsync<MyDssUserAuthTokenInfo>($"mydss/users/{userId}/keys");

        /// <summary>POST mydss/devices: самостоятельная регистрация пользователя с устройством.</summary>
        public Task<MyDssRegDeviceResponse> SelfRegMyDssUser(MyDssSelfRegRequest request)
            => ApiPostAsync<MyDssRegDeviceResponse>("mydss/devices", request);

        /// <summary>POST mydss/devices/kinit: регистрация устройства по ключу kinit.</summary>
        public Task<MyDssRegDeviceResponse> CompleteMyDssDeviceInitialization(MyDssRegDeviceRequest request)
            => ApiPostAsync<MyDssRegDeviceResponse>("mydss/devices/kinit", request);

        /// <summary>POST mydss/devices/confirm: подтверждение устройства ключом запроса.</summary>
        public Task<MyDssKeyInfo> ConfirmMyDssDevice()
            => ApiPostAsync<MyDssKeyInfo>("mydss/devices/confirm", null);

        /// <summary>POST mydss/devices/verify: проверка устройства.</summary>
        public Task<MyDssKeyInfo> VerifyMyDssDevice(MyDssVerifyKeyRequest request)
            => ApiPostAsync<MyDssKeyInfo>("mydss/devices/verify", request);

        /// <summary>DELETE mydss/keys/{kid}: удаление ключа пользователя.</summary>
        public Task DeleteMyDssKey(string kid)
            => ApiDeleteAsync($"mydss/keys/{kid}");

        /// <summary>POST mydss/devices/add: добавление устройства для входа по QR.</summary>
        public Task<MyDssRegDeviceResponse> AddNewMyDssDevice(MyDssRegNewDeviceRequest request)
            => ApiPostAsync<MyDssRegDeviceResponse>("mydss/devices/add", request);

        /// <summary>GET mydss/devices/status: состояние добавленного устройства.</summary>
        public Task<MyDssKeyInfo> CheckNewMyDssDeviceStatus()
            => ApiGetAsync<MyDssKeyInfo>("mydss/devices/status");

        /// <summary>POST mydss/devices/{kid}/approve: одобрение добавленного устройства.</summary>
        public Task ApproveMyDssNewDevice(string kid)
            => ApiPostAsync($"mydss/devices/{kid}/approve", null);

        /// <summary>POST mydss/devices/{kid}/reject: отклонение добавленного устройства.</summary>
        public Task RejectMyDssNewDevice(string kid)
            => ApiPostAsync($"mydss/devices/{kid}/reject", null);

        /// <summary>POST mydss/devices/assign: привязка сертификата (Base64) к устройству запроса.</summary>
        public Task<MyDssKeyInfo> AssignMyDssCertifiedDevice(string certificate)
            => ApiPostAsync<MyDssKeyInfo>("mydss/devices/assign", new { Certificate = certificate });

        /// <summary>POST mydss/devices/{kid}/assign: привязка сертификата к указанному устройству.</summary>
        public Task<MyDssKeyInfo> AssignMyDssCertifiedDeviceAnon(string certificate, string kid)
            => ApiPostAsync<MyDssKeyInfo>($"mydss/devices/{kid}/assign", new { Certificate = certificate });

        /// <summary>GET mydss/policy: политика myDSS.</summary>
        public Task<MyDssPolicy> GetPolicy()
            => ApiGetAsync<MyDssPolicy>("mydss/policy");
    }
}
