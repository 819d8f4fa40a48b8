/*
 * Authenticates Web API actions whose Authorization header uses the myDSS scheme, by trading the
 * client's signature for an access token from an identity provider. AuthenticateAsync splits the
 * header parameter into a key id, an HMAC and an optional nonce, and may buffer the request body.
 * It packs these, with the key type and allowed key states, into a base64 JSON assertion and posts
 * it with Basic client credentials to the provider's token endpoint. A returned token is mapped to
 * each required resource server and stored in a principal named by the key id. Any failure leaves
 * Principal null and sets an AuthenticationFailureResult carrying an error code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Filters;
using System.Web.Http.Results;
using NortaVio.DSS.Common.UserManagementService;
using NortaVio.DSS.Common.Utils.Middleware;
using NortaVio.DSS.Identity.Services.Authentication.MyDssAuth;
using NortaVio.DSS.MyDss.ApiGateway.Authentication;
using NortaVio.DSS.MyDss.ApiGateway.Configuration;
using NortaVio.DSS.MyDss.ApiGateway.Diagnostics.Interfaces;
using NortaVio.DSS.MyDss.ApiGateway.Properties;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace NortaVio.DSS.MyDss.ApiGateway.Infrastructure
{
    /// <summary>
    /// MyDss authentication provider.
    /// http://stackoverflow.com/questions/31051879/how-to-use-the-new-owin-katana-authorizeattribute-in-web-api-2-2
    /// https://blogs.msdn.microsoft.com/azuredev/2017/05/04/table-storage-role-based-auth-for-asp-net-web-api-using-adal/
    /// http://stackoverflow.com/questions/43642315/custom-basedigest-authentication-in-web-api
    /// </summary>
    /// <seealso cref="System.Attribute" />
    /// <seealso cref="System.Web.Http.Filters.IAuthenticationFilter" />
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public class MdagAuthenticateAttribute : Attribute, IAuthenticationFilter
    {
        /// <summary>
        /// Authentication type given to the ClaimsIdentity that is built on success.
        /// </summary>
        public const string MdagAuthenticationType = "http://dss.nortavio.ru/identity/authenticationmethod/mydss/sdk";
        /// <summary>
        /// Compared ordinally and case-sensitively with the header scheme, and also sent back as
        /// the challenge scheme.
        /// </summary>
        public const string MyDssAuthenticationScheme = "myDSS";

        /// <summary>
        /// Ignoring nulls drops Nonce when the header has none, and Data when NoBody is set,
        /// instead of writing them as JSON null.
        /// </summary>
        private static readonly JsonSerializerSettings JsonSerializerSettings = new JsonSerializerSettings()
        {
            NullValueHandling = NullValueHandling.Ignore
        };

        /// <summary>
        /// Lower-cased resource names passed to the constructor; GetResources turns them into
        /// server URNs on each request.
        /// </summary>
        private readonly IList<string> resources;
        /// <summary>
        /// Base64 of "clientId:clientSecret", built on the first AuthenticateAsync call and reused
        /// by this attribute instance afterwards.
        /// </summary>
        private string clientCredentials = null;

        /// <summary>
        /// Обязательно ли тело: для get-запросов - нет
        /// </summary>
        public bool NoBody { get; set; } = false;

        /// <summary>
        /// Тип ключа (подпись)
        /// </summary>
        public MyDssKeyTypes KeyType { get; set; } = MyDssKeyTypes.Kauth;

        /// <summary>
        /// Пропустить проверку отпечатка системы клиента
        /// </summary>
        public bool SkipDeviceFingerprint { get; set; } = false;

        /// <summary>
        /// Описывает состояния ключа, с которыми разрешено пользоваться
        /// </summary>
        public MyDssKeyState AllowedKeyStates { get; set; } = MyDssKeyState.RequiresConfirmation;

        /// <summary>
        /// Конструктор
        /// </summary>
        public MdagAuthenticateAttribute(params MyDssResources[] resources)
        {
            // Enum members become lower-case names, e.g. a member Foo gives "foo". A null array
            // gives an empty list, which makes GetResources fall back to every configured server.
            this.resources = resources?.Select(r => r.ToString().ToLowerInvariant())?.ToList() ?? new List<string>();
        }

        /// <summary>
        /// Gets the configuration manager.
        /// </summary>
        /// <value>
        /// The configuration manager.
        /// </value>
        public MdagConfigurationManager ConfigurationManager { get; set; }

        /// <summary>
        /// Gets the logger.
        /// </summary>
        /// <value>
        /// The logger.
        /// </value>
        public IMdagAuthenticationLogger<MdagAuthenticateAttribute> Logger { get; set; }

        /// <summary>
        /// Текущий контекст запроса
        /// </summary>
        public RequestContextAccessor RequestContext { get; set; }

        /// <summary>
        /// Gets a value that indicates if multiple filter attributes of this type are allowed. (Becomes inherited from IFilter.)
        /// </summary>
        /// <value>true if multiple user are allowed, false if not.</value>
        public bool AllowMultiple { get; } = false;

        /// <summary>
        /// Asynchronously authenticates the request.
        /// </summary>
        /// <param name="context">The authentication context.</param>
        /// <param name="cancellationToken">The cancellation token to cancel the operation.</param>
        public async Task AuthenticateAsync(HttpAuthenticationContext context, CancellationToken cancellationToken)
        {
            // Logger and ConfigurationManager are used without null checks, so they must be
            // assigned before the filter runs. RequestContext may be null, in which case the
            // logger gets a null current context.
            Logger.MdagAuthenticationStart(RequestContext?.Current);

            // значения по умолчанию, если все плохо
            context.Principal = null;

            if (clientCredentials == null)
            {
                // The UTF-8 bytes of "id:secret" are base64-encoded, as the Basic scheme expects.
                var pair = $"{ConfigurationManager.ClientId}:{ConfigurationManager.ClientSecret}";
                clientCredentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(pair));
            }

            // Null when the request has no Authorization header.
            var auth = context.Request.Headers.Authorization;

            // если не направлены креды, то это ошибка, здесь authentication!=null всегда
            if (auth == null)
            {
                // Each failure branch takes the same steps: log the error, set ErrorResult with
                // the error code as reason phrase, log the stop with a null principal, and return.
                Logger.MdagAuthenticationError(RequestContext?.Current, string.Empty, string.Empty, string.Empty, Constants.Errors.AuthenticationErrors.CredentialsMissing, Resources.MdagAuthenticationErrorCredentialsNotFound);
                context.ErrorResult = new AuthenticationFailureResult(context.Request, Constants.Errors.AuthenticationErrors.CredentialsMissing);
                Logger.MdagAuthenticationStop(RequestContext?.Current, null);
                return;
            }

            Logger.MdagAuthenticationHeaderReceived(RequestContext?.Current, auth.Scheme, auth.Parameter);

            // схема должна быть myDSS, иначе ошибка
            if (auth.Scheme != MyDssAuthenticationScheme)
            {
                // Reached for any other scheme, including "Basic" or a different casing such as
                // "MYDSS".
                Logger.MdagAuthenticationError(RequestContext?.Current, auth.Scheme, string.Empty, string.Empty, Constants.Errors.AuthenticationErrors.InvalidAuthenticationScheme, Resources.MdagAuthenticationErrorInvalidScheme);
                context.ErrorResult = new AuthenticationFailureResult(context.Request, Constants.Errors.AuthenticationErrors.InvalidAuthenticationScheme);
                Logger.MdagAuthenticationStop(RequestContext?.Current, null);
                return;
            }

            string keyId;
            byte[] hmac;
            byte[] nonce;

            // The parameter must read keyId:hmac[:nonce], with the HMAC and nonce in base64; see
            // TryExtractHeaders.
            if (!TryExtractHeaders(auth.Parameter, out keyId, out hmac, out nonce))
            {
                Logger.MdagAuthenticationError(RequestContext?.Current, auth.Scheme, string.Empty, string.Empty, Constants.Errors.AuthenticationErrors.InvalidCredentials, Resources.MdagAuthenticationErrorInvalidCredentials);
                context.ErrorResult = new AuthenticationFailureResult(context.Request, Constants.Errors.AuthenticationErrors.InvalidCredentials);
                Logger.MdagAuthenticationStop(RequestContext?.Current, null);
                return;
            }

            // читаем и кладем в буфер (траффик?)
            byte[] body = null;
            // Buffering first lets the body be read here and still be read again by later model
            // binding. With NoBody set, Data stays null and is left out of the assertion.
            if (!NoBody) {
                await context.Request.Content.LoadIntoBufferAsync();
                body = await context.Request.Content.ReadAsByteArrayAsync();
            }

            // The key type is sent as its lower-cased enum name and the allowed key states as
            // their enum name. Json.NET writes the byte arrays as base64 strings.
            var jws = new QuaziJws()
            {
                KeyId = keyId,
                Hmac = hmac,
                Nonce = nonce,
                Data = body,
                KeyType = KeyType.ToString().ToLowerInvariant(),
                AllowedKeyStates = AllowedKeyStates.ToString()
            };

            // токен запроса: base64(json(квази-JWS))
            var assertion = Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(jws, JsonSerializerSettings)));
            // Maps each required resource server URN to the same access token.
            var ctx = new Dictionary<string, string>();
            var requiredResources = GetResources();
            using (var httpClient = new HttpClient())
            {
                // A new HttpClient is created and disposed for each authentication.
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", clientCredentials);
                var req = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>
                {
                    // квази-Jws в бинарном JSON виде
                    new KeyValuePair<string, string>("assertion", assertion),
                    // константа, не трогаем
                    new KeyValuePair<string, string>("grant_type", "urn:nortavio:dss:identity:oauth:grant-type:mydss"),
                    // константа, не трогаем
                    new KeyValuePair<string, string>("scope", "dss"),
                    new KeyValuePair<string, string>("resource", ConfigurationManager.MdagResource),
                });

                // The path is appended to IdpBaseAddress as plain text, so a base address ending
                // in "/" gives "//oauth/token". The filter's cancellation token cancels this call.
                var res = await httpClient.PostAsync(ConfigurationManager.IdpBaseAddress + "/oauth/token", req, cancellationToken);
                if (!res.IsSuccessStatusCode)
                {
                    string error = string.Empty;
                    // Only a 400 with a JSON body is read. Other failures, e.g. 401 or 500, are
                    // logged and reported with an empty error text.
                    if (res.StatusCode == HttpStatusCode.BadRequest &&
                        res.Content?.Headers?.ContentType?.MediaType == "application/json") {
                        error = await res.Content.ReadAsStringAsync();
                    }

                    Logger.MdagAuthenticationError(RequestContext?.Current, auth.Scheme, keyId, Convert.ToBase64String(hmac), "authentication_failed", string.Format(Resources.MdagAuthenticationTokenRequestFailedFrmt, res.StatusCode, res.ReasonPhrase, error));

                    // An OAuth-style body such as {"error":"invalid_grant"} makes "invalid_grant"
                    // the reason phrase. Without an error member, the reason phrase falls back to
                    // authentication_failed.
                    var errorObj = string.IsNullOrEmpty(error) ? null : JObject.Parse(error);
                    string errorCode = null;
                    if (errorObj != null && errorObj.ContainsKey("error")) {
                        errorCode = errorObj.GetValue("error").Value<string>(); 
                    }

                    context.ErrorResult = new AuthenticationFailureResult(context.Request,
                        errorCode ?? "authentication_failed");
                    Logger.MdagAuthenticationStop(RequestContext?.Current, null);
                    return;
                }

                // парсим ответ на запрос токена, нам нужен только токен
                var resp = await res.Content.ReadAsStringAsync();
                // A missing access_token member gives null here and is treated as a failure. Other
                // members of the response are ignored.
                var accessToken = JObject.Parse(resp)["access_token"]?.Value<string>();
                if (accessToken == null)
                {
                    Logger.MdagAuthenticationError(RequestContext?.Current, auth.Scheme, keyId, Convert.ToBase64String(hmac), "authentication_failed", string.Format(Resources.MdagAuthenticationTokenRequestFailedFrmt, res.StatusCode, res.ReasonPhrase, resp));
                    context.ErrorResult = new AuthenticationFailureResult(context.Request, "authentication_failed");
                    Logger.MdagAuthenticationStop(RequestContext?.Current, null);
                    return;
                }

                // кладем токен совпавшим для запроса сервисам (интерфейсам)
                foreach (var resource in requiredResources)
                {
                    ctx.Add(resource, accessToken);
                }

                // и полезно, чтоб везде было одинаково, в формате нашего pipeline
                context.Principal = new ClaimsPrincipal(new ClaimsIdentity(new List<Claim>
                {
                    new Claim(ClaimTypes.Name, keyId)
                }, MdagAuthenticationType)
                {
                    // The resource-to-token map rides in BootstrapContext, so later pipeline code
                    // can pick the token for the server it calls.
                    BootstrapContext = ctx
                });

                // The stop is logged with a principal only on this success path.
                Logger.MdagAuthenticationStop(RequestContext?.Current, context.Principal);
            }
        }

        /// <summary>
        /// Asynchronously adds an authentication challenge to the current response.
        /// </summary>
        /// <param name="context">The challenge context.</param>
        /// <param name="cancellationToken">The cancellation token to cancel the operation.</param>
        public Task ChallengeAsync(HttpAuthenticationChallengeContext context, CancellationToken cancellationToken)
        {
            // Wraps whatever result is present with the myDSS scheme as the challenge, and
            // completes synchronously.
            var challenge = new AuthenticationHeaderValue(MyDssAuthenticationScheme);
            context.Result = new AddChallengeOnUnauthorizedResult(challenge, context.Result);
            return Task.FromResult(0);
        }

        /// <summary>
        /// Example: "k1:AAEC:BAU=" gives keyId "k1", hmac {0,1,2} and nonce {4,5}, while "k1:AAEC"
        /// gives a null nonce. Empty parts are dropped before counting, so "k1::AAEC" reads AAEC as
        /// the HMAC. Parts after the third are ignored.
        /// </summary>
        private static bool TryExtractHeaders(string header, out string keyId, out byte[] hmac, out byte[] nonce)
        {
            keyId = null;
            hmac = null;
            nonce = null;

            if (string.IsNullOrEmpty(header))
            {
                return false;
            }

            // keyId:hmac:nonce
            var components = header.Split(new [] {':'}, StringSplitOptions.RemoveEmptyEntries);
            // Fewer than two non-empty parts, e.g. "k1" or "k1:", fail.
            if (components.Length > 1)
            {
                keyId = components[0];
                try
                {
                    hmac = Convert.FromBase64String(components[1]);
                    if (components.Length > 2)
                    {
                        // аутентификатор может идти без ноунса
                        nonce = Convert.FromBase64String(components[2]);
                    }
                }
                catch (Exception)
                {
                    // Invalid base64 in the HMAC or nonce fails the whole header. keyId may
                    // already be set, but the caller ignores the outputs when the result is false.
                    return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Each lower-cased name "x" takes the first server whose URN starts with
        /// "urn:nortavio:dss:x", ignoring case. That also matches "urn:nortavio:dss:xy".
        /// </summary>
        private IEnumerable<string> GetResources()
        {
            // Servers are collected in the order of the constructor arguments; names with no
            // matching server are skipped.
            var res = new List<string>();
            foreach (var r in resources)
            {
                var found =
                    ConfigurationManager.AvailableResourceServers.FirstOrDefault(
                        s => s.StartsWith("urn:nortavio:dss:" + r, StringComparison.OrdinalIgnoreCase));
                if (found != null)
                {
                    res.Add(found);
                }
            }
            // When nothing matched, including when no names were given, every configured server is
            // returned, so the token is offered to all of them.
            if (!res.Any())
            {
                res.AddRange(ConfigurationManager.AvailableResourceServers);
            }

            return res;
        }
    }
}
