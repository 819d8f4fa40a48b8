// Part of the DssServices stand-in: the identity service (/idp: OAuth token endpoint, user
// self-service, policy) and the transactions app's user calls (/tts: kinit codes and nonces),
// written from UserSelfManagementClient, MdagAuthenticateAttribute, MdagServiceAuthenticateAttribute
// and the emulator's TtsClient. Users, keys and tokens live in memory for the life of the process.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using NortaVio.DSS.Common.UserManagementService;
using NortaVio.DSS.Common.UserManagementService.AuthDataInfos;
using NortaVio.DSS.Common.UserManagementService.QRCode;
using NortaVio.DSS.Identity.Models.User;
using NortaVio.DSS.Identity.Services.Authentication.MyDssAuth;

namespace DssServices
{
    public class User
    {
        public string Id;
        public string UserName;
    }

    public class Key
    {
        public string Kid;
        public User User;
        public bool IsKinit;
        public MyDssKeyState State;
        public byte[] InitKey;
        public byte[] AuthKey;
        public byte[] ConfirmKey;
        public string Fingerprint;
        public string DeviceName;
        public string Alias;
        public string Profile;
        public bool NonceRequired;
        public long NotBefore;
        public long NotAfter;
        public long Order;
    }

    /// <summary>
    /// Who a bearer token was issued to: a key, or the gateway itself (Key is null).
    /// </summary>
    public class Principal
    {
        public Key Key;
    }

    public class Identity
    {
        /// <summary>
        /// The state names the service reports (MyDssKeyState's ToString is not used: equal values
        /// have more than one name).
        /// </summary>
        public static readonly IReadOnlyDictionary<MyDssKeyState, string> StateNames = new Dictionary<MyDssKeyState, string>
        {
            { MyDssKeyState.RequiresConfirmation, "RequiresConfirmation" },
            { MyDssKeyState.Created, "Created" },
            { MyDssKeyState.NotVerified, "NotVerified" },
            { MyDssKeyState.Active, "Active" },
            { MyDssKeyState.NotConfirmed, "NotConfirmed" },
            { MyDssKeyState.Remove, "Remove" }
        };

        private readonly Settings settings;
        private readonly List<User> users = new List<User>();
        private readonly Dictionary<string, Key> keys = new Dictionary<string, Key>();
        private readonly Dictionary<string, Principal> tokens = new Dictionary<string, Principal>();
        private readonly Dictionary<string, byte[]> nonces = new Dictionary<string, byte[]>();
        private long order;

        public Identity(Settings settings)
        {
            this.settings = settings;
            Idp = new Router();
            Tts = new Router();

            Idp.Add("POST", "oauth/token", Token);
            Idp.Add("GET", "self/mydss/keys", c => Json(KeysOf(Caller(c, true).Key.User)));
            Idp.Add("GET", "self/mydss/users/(?<uid>[^/]+)/keys", c => { Caller(c, false); return Json(KeysOf(FindUser(c["uid"]))); });
            Idp.Add("POST", "self/mydss/devices", SelfRegister);
            Idp.Add("POST", "self/mydss/devices/kinit", RegisterWithKinit);
            Idp.Add("POST", "self/mydss/devices/confirm", Confirm);
            Idp.Add("POST", "self/mydss/devices/verify", Verify);
            Idp.Add("DELETE", "self/mydss/keys/(?<kid>[^/]+)", Delete);
            Idp.Add("POST", "self/mydss/devices/add", AddDevice);
            Idp.Add("GET", "self/mydss/devices/status", c => Json(Info(Caller(c, true).Key)));
            Idp.Add("POST", "self/mydss/devices/(?<kid>[^/]+)/approve", c => Decide(c, MyDssKeyState.Active));
            Idp.Add("POST", "self/mydss/devices/(?<kid>[^/]+)/reject", c => Decide(c, MyDssKeyState.Remove));
            Idp.Add("GET", "self/mydss/policy", Policy);

            Tts.Add("POST", "users/kinit/(?<username>[^/]+)", Kinit);
            Tts.Add("POST", "users/nonce/(?<kid>[^/]+)", Nonce);
        }

        public Router Idp { get; }

        /// <summary>
        /// Where what users do is recorded.
        /// </summary>
        public Analytics Analytics { get; set; }

        public Router Tts { get; }

        private static Reply Json(object value) => Reply.Json(value);

        private static long Now => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        private static string NewId() => Guid.NewGuid().ToString("N");

        #region Token endpoint

        private Reply Token(Call call)
        {
            var expected = Convert.ToBase64String(Encoding.UTF8.GetBytes(settings["ClientId"] + ":" + settings["ClientSecret"]));
            if (call.Headers["Authorization"] != "Basic " + expected)
                return Reply.Json(new { error = "invalid_client" }, 401);

            var form = call.Form;
            Principal principal;
            switch (form["grant_type"])
            {
                case "client_credentials":
                    principal = new Principal();
                    break;
                case "urn:nortavio:dss:identity:oauth:grant-type:mydss":
                    var error = CheckAssertion(form["assertion"], out principal);
                    if (error != null)
                        return Reply.Json(new { error, error_description = error }, 400);
                    break;
                default:
                    return Reply.Json(new { error = "unsupported_grant_type" }, 400);
            }

            var token = Convert.ToBase64String(KeyCrypto.RandomBytes(32));
            tokens[token] = principal;
            return Json(new { access_token = token, token_type = "Bearer", expires_in = 3600 });
        }

        /// <summary>
        /// The key exists and is of the assertion's type; it is in the working state or in one of
        /// the route's states; and the HMAC over kid, fingerprint (not for a kinit), body, nonce and
        /// the time step is right for the step before, the current one or the one after.
        /// </summary>
        private string CheckAssertion(string assertion, out Principal principal)
        {
            principal = null;
            QuaziJws jws;
            try
            {
                jws = JsonConvert.DeserializeObject<QuaziJws>(Encoding.UTF8.GetString(Convert.FromBase64String(assertion)));
            }
            catch
            {
                return "invalid_request";
            }

            if (jws?.KeyId == null || !keys.TryGetValue(jws.KeyId, out var key))
                return "key_not_found";

            byte[] hmacKey = jws.KeyType == "kinit" ? (key.IsKinit ? key.InitKey : null)
                : jws.KeyType == "kauth" ? (key.IsKinit ? null : key.AuthKey)
                : jws.KeyType == "kconf" ? (key.IsKinit ? null : key.ConfirmKey)
                : null;
            if (hmacKey == null)
                return "invalid_key_type";

            MyDssKeyState allowed;
            if (!Enum.TryParse(jws.AllowedKeyStates ?? string.Empty, out allowed))
                allowed = MyDssKeyState.None;
            if (key.State != MyDssKeyState.Active && (allowed & key.State) == 0)
                return "invalid_key_state";

            var head = Encoding.UTF8.GetBytes(key.Kid)
                .Concat(key.IsKinit || string.IsNullOrEmpty(key.Fingerprint) ? new byte[0] : Encoding.UTF8.GetBytes(key.Fingerprint))
                .Concat(jws.Data ?? new byte[0])
                .Concat(jws.Nonce ?? new byte[0]).ToArray();
            long step = Now / settings.Int("MyDssTimeStep");
            bool valid = jws.Hmac != null && new[] { step - 1, step, step + 1 }.Any(s =>
                KeyCrypto.Hmac(hmacKey, head.Concat(Encoding.UTF8.GetBytes(s.ToString())).ToArray()).SequenceEqual(jws.Hmac));
            if (!valid)
                return "invalid_hmac";

            principal = new Principal { Key = key };
            return null;
        }

        /// <summary>
        /// The bearer token's principal; forKey requires a key, false the gateway itself, null
        /// either.
        /// </summary>
        public Principal Caller(Call call, bool? forKey)
        {
            var header = call.Headers["Authorization"] ?? string.Empty;
            if (!header.StartsWith("Bearer ") || !tokens.TryGetValue(header.Substring(7), out var principal))
                throw new ReplyException(401, "invalid_token");
            if (forKey.HasValue && forKey != (principal.Key != null))
                throw new ReplyException(403, "access_denied");
            if (principal.Key != null && !keys.ContainsKey(principal.Key.Kid))
                throw new ReplyException(404, "key_not_found");
            return principal;
        }

        #endregion

        #region Users and keys

        public User FindUser(string idOrName)
        {
            return users.FirstOrDefault(u => u.Id == idOrName || string.Equals(u.UserName, idOrName, StringComparison.OrdinalIgnoreCase))
                ?? throw new ReplyException(404, "requested_user_not_found", "User not found: " + idOrName);
        }

        public User FindOrCreateUser(string userName)
        {
            var user = users.FirstOrDefault(u => string.Equals(u.UserName, userName, StringComparison.OrdinalIgnoreCase));
            if (user == null)
                users.Add(user = new User { Id = NewId(), UserName = userName });
            return user;
        }

        private Key AddKey(Key key)
        {
            key.Order = ++order;
            key.NotBefore = Now;
            key.NotAfter = Now + 365L * 24 * 3600;
            keys[key.Kid] = key;
            return key;
        }

        private MyDssUserAuthTokenInfo KeysOf(User user)
        {
            return new MyDssUserAuthTokenInfo
            {
                UserId = user.Id,
                Keys = keys.Values.Where(k => k.User == user && !k.IsKinit).OrderByDescending(k => k.Order).Select(Info).ToList()
            };
        }

        private static MyDssKeyInfo Info(Key key)
        {
            return new MyDssKeyInfo
            {
                Kid = key.Kid,
                Uid = key.User.Id,
                UserName = key.User.UserName,
                DeviceName = key.DeviceName,
                Profile = key.Profile,
                State = StateNames[key.State],
                NotBefore = key.NotBefore,
                NotAfter = key.NotAfter,
                NonceRequired = key.NonceRequired
            };
        }

        /// <summary>
        /// A device key pair (auth and confirm) for the user, sent back wrapped under the
        /// activation code and encrypted to the client's transport key.
        /// </summary>
        private MyDssRegDeviceResponse CreateDevice(User user, MyDssRegDeviceRequest request, MyDssKeyState state, bool nonceRequired, string alias)
        {
            if (request?.PublicKey == null)
                throw new ReplyException(400, "invalid_device_params", "PublicKey is required.");
            if (alias != null && keys.Values.Any(k => k.Alias == alias))
                throw new ReplyException(400, "not_unique_alias");

            var key = AddKey(new Key
            {
                Kid = NewId(),
                User = user,
                State = state,
                AuthKey = KeyCrypto.RandomBytes(32),
                ConfirmKey = KeyCrypto.RandomBytes(32),
                Fingerprint = request.DeviceFingerprint,
                DeviceName = request.DeviceName,
                Alias = alias,
                NonceRequired = nonceRequired
            });
            key.Profile = $"{key.User.Id}:{key.Kid}:{key.Fingerprint}";
            Analytics?.Record(user, Analytics.DeviceRegistered, "Зарегистрировано устройство " + key.DeviceName);

            var code = settings["ActivationCode"];
            var blobs = KeyCrypto.Wrap(key.AuthKey, code, key.Kid).Concat(KeyCrypto.Wrap(key.ConfirmKey, code, key.Kid)).ToArray();
            var encrypted = KeyCrypto.EncryptToTransportKey(request.PublicKey, blobs);
            return new MyDssRegDeviceResponse
            {
                KeyInfo = new MyDssCreatedKeyInfo
                {
                    Kid = key.Kid,
                    Uid = user.Id,
                    UserName = user.UserName,
                    Alias = alias,
                    PublicKey = encrypted.Item1,
                    EncryptedBlobs = encrypted.Item2,
                    NotBefore = key.NotBefore,
                    NotAfter = key.NotAfter,
                    State = StateNames[key.State],
                    NonceRequired = key.NonceRequired
                }
            };
        }

        #endregion

        #region Self-service

        private Reply SelfRegister(Call call)
        {
            Caller(call, false);
            var request = call.Json<MyDssSelfRegRequest>();
            var user = FindOrCreateUser(string.IsNullOrEmpty(request?.UserName) ? NewId() : request.UserName);
            return Json(CreateDevice(user, request, MyDssKeyState.Created, settings.Bool("VerifyNonceRequired"), string.IsNullOrEmpty(request?.Alias) ? null : request.Alias));
        }

        private Reply RegisterWithKinit(Call call)
        {
            var kinit = Caller(call, true).Key;
            if (!kinit.IsKinit)
                throw new ReplyException(400, "invalid_key_id", "A kinit key is required.");
            keys.Remove(kinit.Kid);
            return Json(CreateDevice(kinit.User, call.Json<MyDssRegDeviceRequest>(), MyDssKeyState.Created, false, null));
        }

        private Reply Confirm(Call call)
        {
            var key = Caller(call, true).Key;
            if (key.State == MyDssKeyState.Active)
                throw new ReplyException(400, "key_already_confirmed", "The key is already active.");
            if (key.State != MyDssKeyState.Created)
                throw new ReplyException(400, "invalid_key_state", "The key is " + StateNames[key.State] + ".");
            key.State = MyDssKeyState.NotVerified;
            Analytics?.Record(key.User, Analytics.DeviceConfirmed, "Подтверждено устройство " + key.DeviceName);
            return Json(Info(key));
        }

        private Reply Verify(Call call)
        {
            var key = Caller(call, true).Key;
            var request = call.Json<MyDssVerifyKeyRequest>() ?? new MyDssVerifyKeyRequest();
            if (key.State != MyDssKeyState.NotVerified)
                throw new ReplyException(400, "invalid_key_state", "The key is " + StateNames[key.State] + ".");

            byte[] hmac;
            try
            {
                hmac = Convert.FromBase64String(request.ProfileHmac ?? string.Empty);
            }
            catch (FormatException)
            {
                hmac = new byte[0];
            }
            if (!KeyCrypto.Hmac(key.ConfirmKey, Encoding.UTF8.GetBytes(key.Profile)).SequenceEqual(hmac))
                throw new ReplyException(400, "invalid_profile_hmac");

            if (key.NonceRequired)
            {
                if (request.Nonce == null || !nonces.TryGetValue(key.Kid, out var nonce) || Convert.ToBase64String(nonce) != request.Nonce)
                    throw new ReplyException(400, "invalid_verification_nonce");
                nonces.Remove(key.Kid);
            }

            key.State = MyDssKeyState.Active;
            Analytics?.Record(key.User, Analytics.DeviceVerified, "Проверено устройство " + key.DeviceName);
            return Json(Info(key));
        }

        private Reply Delete(Call call)
        {
            var caller = Caller(call, true).Key;
            if (!keys.TryGetValue(call["kid"], out var key) || key.User != caller.User)
                throw new ReplyException(404, "key_not_found");
            keys.Remove(key.Kid);
            Analytics?.Record(key.User, Analytics.DeviceRemoved, "Удалено устройство " + key.DeviceName);
            return Json(new { });
        }

        private Reply AddDevice(Call call)
        {
            Caller(call, false);
            var request = call.Json<MyDssRegNewDeviceRequest>();
            var user = FindUser(request?.UserIdentifier ?? string.Empty);
            return Json(CreateDevice(user, request, MyDssKeyState.NotConfirmed, false, null));
        }

        /// <summary>
        /// An active device of the same user approves (Active) or rejects (Remove) a device waiting
        /// for it.
        /// </summary>
        private Reply Decide(Call call, MyDssKeyState state)
        {
            var caller = Caller(call, true).Key;
            if (caller.State != MyDssKeyState.Active)
                throw new ReplyException(400, "invalid_key_state", "The approving key is not active.");
            if (!keys.TryGetValue(call["kid"], out var key) || key.User != caller.User)
                throw new ReplyException(404, "key_not_found");
            if (key.State != MyDssKeyState.NotConfirmed)
                throw new ReplyException(400, "invalid_key_state", "The key is " + StateNames[key.State] + ".");
            key.State = state;
            return Json(new { });
        }

        private Reply Policy(Call call)
        {
            Caller(call, false);
            return Json(new MyDssPolicy
            {
                MyDssActivationRequirements = new MyDssActivationRequirements { ActivationRequired = false, AvailableDestinations = new List<MyDssActivationDestination>() },
                MyDssKeyProtectionFlags = MyDssKeyProtectionFlags.Pin,
                MyDssSelfRegEnabled = true,
                MyDssMultiusableKInit = false,
                MyDssActivationCodeLength = settings["ActivationCode"].Length
            });
        }

        #endregion

        #region Transactions app

        /// <summary>
        /// A kinit for the user (made when new): QRCodeData is the JSON of a QRCodeKInit whose
        /// key_content is the kinit key wrapped under the activation code and the kid.
        /// </summary>
        private Reply Kinit(Call call)
        {
            var user = FindOrCreateUser(call["username"]);
            var key = AddKey(new Key { Kid = NewId(), User = user, IsKinit = true, State = MyDssKeyState.RequiresConfirmation, InitKey = KeyCrypto.RandomBytes(32) });
            return Reply.QrCode(new QRCodeKInit
            {
                data = new QRCodeKInitData { kid = key.Kid, uid = user.Id, key_content = KeyCrypto.Wrap(key.InitKey, settings["ActivationCode"], key.Kid) }
            });
        }

        /// <summary>
        /// A one-time nonce that verifies the key's device.
        /// </summary>
        private Reply Nonce(Call call)
        {
            if (!keys.ContainsKey(call["kid"]))
                throw new ReplyException(404, "key_not_found");
            var nonce = KeyCrypto.RandomBytes(32);
            nonces[call["kid"]] = nonce;
            return Reply.QrCode(new QRCodeVerificaton { data = new QRCodeVerificatonData { kid = call["kid"], nonce = nonce } });
        }

        #endregion
    }
}
