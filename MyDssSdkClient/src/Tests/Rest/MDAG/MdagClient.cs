/*
 * REST client for the MDAG gateway in which each public method calls one endpoint, and its
 * MdagAuth attribute picks the key that signs the request. The GET and POST overrides call
 * Authenticate first. Authenticate finds that public caller on the call stack and takes the key
 * blob, key id and activation code from KInitDevice or UserDevice. It then computes an HMAC over
 * the body, a fresh nonce and the current time step, and writes the result into the shared
 * Authorization header. The registration methods create a native transport key pair, post its
 * public key and decrypt the returned key blobs into a Device. EnsureSuccessStatusCode turns
 * failed responses into exceptions.
 */
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading.Tasks;
using NortaVio.DSS.Common;
using NortaVio.DSS.Common.Clients.Rest;
using NortaVio.DSS.Common.Cryptography.Native;
using NortaVio.DSS.Common.UserManagementService;
using NortaVio.DSS.Common.Utils.Extensions;
using NortaVio.DSS.Common.Utils.Rest;
using NortaVio.DSS.Identity.Services.Authentication.MyDssAuth;
using NortaVio.DSS.MyDss.ApiGateway.Certificates.Dtos;
using NortaVio.DSS.MyDss.ApiGateway.Data.Dtos;
using NortaVio.DSS.MyDss.ApiGateway.Devices.Dtos;
using NortaVio.DSS.MyDss.ApiGateway.Operations.Dtos;
using NortaVio.DSS.MyDss.ApiGateway.Policy.Dtos;

namespace NortaVio.DSS.Tests.Rest.MDAG
{
    public sealed class MdagClient : RestDssClient
    {
        /// <summary>
        /// Key material for a device that has not been initialized yet. It holds the encrypted key
        /// info issued by the server plus the activation code, and requests marked KeyType.KInit
        /// are signed with it.
        /// </summary>
        public class KInit
        {
            public readonly MyDssCreatedKeyInfo Dto;
            public readonly string ActivationCode;

            /// <summary>
            /// The activation code defaults to DefaultActivationCode. Authenticate passes whatever
            /// is stored here to ComputeHmac, where its UTF-8 bytes become the key handed to the
            /// native key import.
            /// </summary>
            public KInit(MyDssCreatedKeyInfo dto, string activationCode = DefaultActivationCode)
            {
                this.Dto = dto;
                this.ActivationCode = activationCode;
            }

            /// <summary>
            /// The encrypted blob is kept as received and is handed to the native import on every
            /// signed request; it is never decrypted once and cached.
            /// </summary>
            public byte[] KeyBlob => this.Dto.EncryptedBlobs;

            public string Kid => this.Dto.Kid;
        }

        /// <summary>
        /// A registered device: the server DTO plus the client's transport public key and the two
        /// decrypted key blobs produced by the registration methods. Authenticate signs with
        /// AuthKeyBlob for KeyType.Kauth and with ConfirmKeyBlob for KeyType.Kconf, both under the
        /// DTO's Kid.
        /// </summary>
        public class Device
        {
            public readonly DeviceDto Dto;
            public readonly byte[] ClientPublicKey;
            public readonly byte[] AuthKeyBlob;
            public readonly byte[] ConfirmKeyBlob;
            /// <summary>
            /// Goes into every HMAC this device computes, right after the key id; a null or empty
            /// value contributes no bytes.
            /// </summary>
            public readonly string DeviceFingerprint;

            public Device(DeviceDto dto, byte[] clientPublicKey, byte[] authKeyBlob, byte[] confirmKeyBlob, string deviceFingerprint)
            {
                this.Dto = dto;
                this.ClientPublicKey = clientPublicKey;
                this.AuthKeyBlob = authKeyBlob;
                this.ConfirmKeyBlob = confirmKeyBlob;
                this.DeviceFingerprint = deviceFingerprint;
            }

            public string Uid => this.Dto.Uid;

            public string Kid => this.Dto.Kid;
        }

        /// <summary>
        /// Tells Authenticate which key signs the requests of a public API method. Authenticate
        /// reads it from the nearest public MdagClient frame on the call stack, and throws
        /// InvalidOperationException on every request if that method lacks it.
        /// </summary>
        private class MdagAuthAttribute : Attribute
        {
            public readonly KeyType KeyType;

            public MdagAuthAttribute(KeyType keyType)
            {
                this.KeyType = keyType;
            }
        }

        /// <summary>
        /// Used for all Kauth and Kconf signing, whatever the Device holds, and as the default code
        /// for a KInit.
        /// </summary>
        public const string DefaultActivationCode = "11111111";

        /// <summary>
        /// Name of the header that carries the Base64 JSON document info. It is present on the
        /// shared default headers only for the duration of one UploadDocumentAsync call.
        /// </summary>
        private const string MdagUploadHeaderName = "MDAG-UPLOAD";
        /// <summary>
        /// None sends the request without writing an Authorization header. The other values select
        /// where Authenticate takes the key blob, key id, activation code and fingerprint from.
        /// </summary>
        private enum KeyType
        {
            None,
            KInit,
            Kauth,
            Kconf
        }
        /// <summary>
        /// Set only by the KInit constructor. Methods marked KeyType.KInit need it, otherwise
        /// Authenticate throws InvalidOperationException.
        /// </summary>
        public readonly KInit KInitDevice;
        /// <summary>
        /// Set only by the Device constructor. Kauth and Kconf methods need it, and
        /// ConfirmOperationsAsync(MyDssApprovedOperation) reads its members directly.
        /// </summary>
        public readonly Device UserDevice;

        /// <summary>
        /// Divisor that turns the Unix time into the time-step counter signed in the HMAC. With a
        /// time of 125 and a step of 60, the signed value is the text 2. A step of zero makes every
        /// timestamped HMAC throw DivideByZeroException.
        /// </summary>
        private int MyDssTimeStep { get; }

        /// <summary>
        /// With neither key source set, only methods marked KeyType.None can complete a request.
        /// </summary>
        public MdagClient(string apiBaseAddress, int myDssTimeStep)
            : base(apiBaseAddress)
        {
            this.MyDssTimeStep = myDssTimeStep;
        }
        /// <summary>
        /// For a device that still has to finish initialization with KInit-signed requests; Kauth
        /// and Kconf methods throw on this client.
        /// </summary>
        public MdagClient(string apiBaseAddress, int myDssTimeStep, KInit kInit)
            : base(apiBaseAddress)
        {
            this.MyDssTimeStep = myDssTimeStep;
            this.KInitDevice = kInit;
        }

        /// <summary>
        /// For a registered device; enables every Kauth and Kconf method, while KInit methods
        /// throw.
        /// </summary>
        public MdagClient(string apiBaseAddress, int myDssTimeStep, Device userDevice)
            : base(apiBaseAddress)
        {
            this.MyDssTimeStep = myDssTimeStep;
            this.UserDevice = userDevice;
        }

        /// <summary>
        /// Signs the pending request by setting the Authorization header on the shared HttpClient,
        /// so it has to run right before the base send. The content argument is the object about to
        /// be posted, or null for GET.
        /// </summary>
        private void Authenticate(object content)
        {
            var stackTrace = new StackTrace();

            MethodBase mb;
            // LINQ не позволяет использовать здесь StackTrace
            for (int i = 1; ; i++)
            {
                // Starts one frame above Authenticate and walks upward until it finds a method
                // declared on MdagClient that is public; protected overrides and private helpers
                // are passed over. The loop has no other exit, so every request must start from
                // such a public method.
                mb = stackTrace.GetFrame(i).GetMethod();
                if (mb.DeclaringType.Name == nameof(MdagClient) && mb.Attributes.HasFlag(MethodAttributes.Public))
                {
                    break;
                }
            }

            // When one public method calls another, as the MyDssApprovedOperation overload of
            // ConfirmOperationsAsync does, the called overload is nearer on the stack and its
            // attribute governs.
            var auth = mb.GetCustomAttributes().OfType<MdagAuthAttribute>().FirstOrDefault();
            if (auth == null)
            {
                throw new InvalidOperationException("Атрибут [MdagAuth] не найден.");
            }

            // For KeyType.None nothing is written, so the Authorization header keeps whatever an
            // earlier signed call on this client set.
            if (auth.KeyType != KeyType.None)
            {
                byte[] keyBlob;
                string keyId;
                string activationCode;
                string deviceFingerprint;

                switch (auth.KeyType)
                {
                    // KInit signing uses the activation code stored in the KInit and no device
                    // fingerprint.
                    case KeyType.KInit:
                        if (KInitDevice == null)
                        {
                            throw new InvalidOperationException("KInitDevice не задан.");
                        }
                        keyBlob = this.KInitDevice.KeyBlob;
                        keyId = this.KInitDevice.Kid;
                        activationCode = this.KInitDevice.ActivationCode;
                        deviceFingerprint = null;
                        break;

                    // Kauth and Kconf differ only in the key blob. Both use the device Kid, the
                    // fixed default activation code and the device fingerprint.
                    case KeyType.Kauth:
                        if (UserDevice == null)
                        {
                            throw new InvalidOperationException("UserDevice не задан.");
                        }
                        keyBlob = this.UserDevice.AuthKeyBlob;
                        keyId = this.UserDevice.Kid;
                        activationCode = DefaultActivationCode;
                        deviceFingerprint = this.UserDevice.DeviceFingerprint;
                        break;

                    case KeyType.Kconf:
                        if (UserDevice == null)
                        {
                            throw new InvalidOperationException("UserDevice не задан.");
                        }
                        keyBlob = this.UserDevice.ConfirmKeyBlob;
                        keyId = this.UserDevice.Kid;
                        activationCode = DefaultActivationCode;
                        deviceFingerprint = this.UserDevice.DeviceFingerprint;
                        break;

                    default:
                        throw new NotSupportedException($"Тип ключа [{auth.KeyType}] не поддерживается.");
                }

                // A fresh 32-byte nonce from the native library goes into the HMAC message and,
                // Base64-encoded, into the header, so two identical requests still get different
                // signatures.
                byte[] nonce = new byte[32];
                MyDssNativeMethods.genNonceWrapper(nonce);
                string nonceBase64 = Convert.ToBase64String(nonce);

                // HttpContent bodies, such as the document stream in UploadDocumentAsync, are left
                // out of the HMAC. Any other object is serialized with CreateHttpOrStringContent,
                // and that text is signed after a synchronous wait on the read.
                string strContent = content is null || content is HttpContent
                    ? null
                    : AsyncHelper.RunSync(() => this.CreateHttpOrStringContent(content).ReadAsStringAsync());

                // The timestamp comes from the local clock at the moment of signing; ComputeHmac
                // divides it by MyDssTimeStep, so only the step counter enters the message.
                string hmacBase64 = MdagTestUtils.ComputeHmac(keyBlob, activationCode, keyId, deviceFingerprint, strContent, nonce, DateTime.Now.ToUnixTime(), this.MyDssTimeStep);

                // The header value has the form myDSS kid:hmac:nonce. It lives in
                // DefaultRequestHeaders and so applies to every later request on this HttpClient
                // until it is replaced.
                this.HttpClient.DefaultRequestHeaders.Authorization = AuthenticationHeaderValue.Parse($"myDSS {keyId}:{hmacBase64}:{nonceBase64}");
            }
        }

        /// <summary>
        /// GET requests are signed with no body text in the HMAC.
        /// </summary>
        protected override Task<HttpResponseMessage> ApiGetAsync(string localUri)
        {
            this.Authenticate(null);
            return base.ApiGetAsync(localUri);
        }

        /// <summary>
        /// The posted object is signed first, then base.ApiPostAsync sends it.
        /// </summary>
        protected override Task<HttpResponseMessage> ApiPostAsync(string localUri, object postContent)
        {
            this.Authenticate(postContent);
            return base.ApiPostAsync(localUri, postContent);
        }

        /// <summary>
        /// Only GET and POST carry MDAG authentication; PATCH and DELETE are refused with
        /// NotSupportedException.
        /// </summary>
        protected override Task<HttpResponseMessage> ApiPatchAsync(string localUri, object patchContent)
        {
            throw new NotSupportedException();
        }

        protected override Task<HttpResponseMessage> ApiDeleteAsync(string localUri)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Turns a failed response into an exception. In order of preference: MdagClientException
        /// for a JSON body with an Error field, a plain Exception built from known error fields or
        /// the reason phrase, and HttpRequestException from the response itself.
        /// </summary>
        protected override void EnsureSuccessStatusCode(HttpResponseMessage response, string localUri)
        {
            // Every response is logged, whether it succeeded or not.
            this.LogResponse(response);

            if (response.IsSuccessStatusCode)
            {
                return;
            }

            string text = string.Empty;

            try
            {
                // Reads the body synchronously. Any failure here or in the parsing below, other
                // than MdagClientException, falls to the generic catch.
                string resContent = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                // With an empty body the reason phrase becomes the message. If it is also empty,
                // EnsureSuccessStatusCode below throws.
                if (string.IsNullOrEmpty(resContent))
                {
                    text = response.ReasonPhrase;
                }
                else
                {
                    // A body that is not a JSON object, for example plain text or a JSON array,
                    // throws here and ends up as HttpRequestException.
                    var jResponseBody = JObject.Parse(resContent);

                    // OAuth error: https://tools.ietf.org/html/rfc6749#section-5.2
                    if (jResponseBody.ContainsKey("Error"))
                    {
                        // The key check is case-sensitive. Only a capitalized Error field takes
                        // this branch, while a lowercase error field falls through to the message
                        // list below.
                        string errorCode = jResponseBody["Error"].Value<string>();
                        string errorDescription = jResponseBody.ContainsKey("ErrorDescription") ? jResponseBody["ErrorDescription"].Value<string>() : null;

                        // The exception message is the description when present, otherwise the
                        // error code.
                        throw new MdagClientException(response.StatusCode, errorCode, errorDescription);
                    }

                    var errorMessages = new List<string>();
                    // Fields are collected in this fixed order, one entry per field present. For
                    // example, a body with Message x and ExceptionType y gives the text Message:
                    // x, a blank line, ExceptionType: y.
                    foreach (string key in new string[] { "error", "error_description", "Message", "MessageDetail", "Error", "ErrorDescription", "ExceptionMessage", "ExceptionType", "StackTrace" })
                    {
                        if (jResponseBody.ContainsKey(key))
                        {
                            errorMessages.Add(key + ": " + jResponseBody[key].Value<string>());
                        }
                    }

                    text = string.Join("\n\n", errorMessages);
                }
            }
            catch (MdagClientException)
            {
                // Rethrown here so that the generic catch below does not replace it with
                // HttpRequestException.
                throw;
            }
            catch
            {
                // https://aka.ms/httprequestexception
                response.EnsureSuccessStatusCode();
            }

            // Text from the reason phrase or from the collected fields becomes the message of a
            // plain Exception; the status code is not included.
            if (!string.IsNullOrEmpty(text))
            {
                throw new Exception(text);
            }

            // A body with none of the fields above still fails.
            response.EnsureSuccessStatusCode();
        }

        /// <summary>
        /// Сервер PolicyManager.
        /// Получение списка поддерживаемых серверами алгоритмов.
        /// </summary>
        /// <returns></returns>
        [MdagAuth(KeyType.None)]
        public async Task<GetPolicyOutput> GetPolicyAsync()
        {
            // Marked KeyType.None, so it works even on a client built with the first constructor.
            return await this.ApiGetAsync<GetPolicyOutput>("policy");
        }

        /// <summary>
        /// Сервер PolicyManager.
        /// Получение списка поддерживаемых серверами подписи алгоритмов.
        /// </summary>
        /// <returns></returns>
        [MdagAuth(KeyType.Kauth)]
        public async Task<GetSignServerPolicyOutput> GetSignServerPolicyAsync()
        {
            // Signed with the device's auth key, so it needs UserDevice.
            return await this.ApiGetAsync<GetSignServerPolicyOutput>("policy/signserver");
        }

        /// <summary>
        /// Сервер IdentityManager.
        /// Регистрация пользователя (метод сервера уже устарел, не рекомендуется для использования).
        /// </summary>
        /// <param name="regInfo">Информация о регистрируемом пользователе</param>
        /// <returns></returns>
        [MdagAuth(KeyType.None)]
        public async Task<Device> RegisterUserOnlineAsync(InitDeviceInput regInfo)
        {
            // Captured up front and stored in the returned Device, so later Kauth and Kconf
            // requests include it in their HMAC.
            string deviceFingerprint = regInfo.DeviceFingerprint;

            // The handle starts invalid and the native call fills it with a new transport key
            // pair; each non-success code from the native calls becomes a Win32Exception carrying
            // that code.
            SafeCryptKeyHandle hClientKey = SafeCryptKeyHandle.InvalidHandle;
            // Генерация ключевой пары пользователя
            int dwRes = MyDssNativeMethods.getTransportKeyWrapper(ref hClientKey);
            if (dwRes != NativeConstants.ERROR_SUCCESS)
            {
                throw new Win32Exception(dwRes);
            }

            using (hClientKey)
            {
                // Two-call pattern: passing a null buffer only reports the size, and the second
                // call fills a buffer of that size.
                int dataSize = 0;

                // Предварительное получение размера данных открытого ключа
                dwRes = MyDssNativeMethods.getPublicKeyInfoWrapper(hClientKey, null, ref dataSize);
                if (dwRes != NativeConstants.ERROR_SUCCESS)
                {
                    throw new Win32Exception(dwRes);
                }

                byte[] clientPubKeyBlob = new byte[dataSize];

                // Получение открытого ключа пользователя
                dwRes = MyDssNativeMethods.getPublicKeyInfoWrapper(hClientKey, clientPubKeyBlob, ref dataSize);
                if (dwRes != NativeConstants.ERROR_SUCCESS)
                {
                    throw new Win32Exception(dwRes);
                }

                // Подготовка открытого ключа пользователя для передачи серверу
                regInfo.PublicKey = clientPubKeyBlob;

                // From here on the caller's regInfo carries the new public key. The response
                // supplies the Kid, the server public key and the encrypted key blobs used below.
                DeviceDto deviceDto = await this.ApiPostAsync<DeviceDto>("devices", regInfo);

                using (hClientKey)
                {
                    // Decryption combines the client private key in the handle with the server
                    // public key, again querying the size first with null outputs.
                    dataSize = 0;

                    // Предварительное получение размера данных расшифрованного ключа
                    dwRes = MyDssNativeMethods.decryptEncryptedKeyWrapper(
                        hClientKey, deviceDto.PublicKey, deviceDto.PublicKey.Length,
                        deviceDto.EncryptedBlobs, deviceDto.EncryptedBlobs.Length,
                        null, null, ref dataSize);
                    if (dwRes != NativeConstants.ERROR_SUCCESS)
                    {
                        throw new Win32Exception(dwRes);
                    }

                    // Both output blobs are allocated at the one size that the query reports.
                    byte[] authDecryptedBlob = new byte[dataSize];
                    byte[] confDecryptedBlob = new byte[dataSize];

                    // Расшифрование полученного от сервера ключа
                    dwRes = MyDssNativeMethods.decryptEncryptedKeyWrapper(
                        hClientKey, deviceDto.PublicKey, deviceDto.PublicKey.Length,
                        deviceDto.EncryptedBlobs, deviceDto.EncryptedBlobs.Length,
                        authDecryptedBlob, confDecryptedBlob, ref dataSize);
                    if (dwRes != NativeConstants.ERROR_SUCCESS)
                    {
                        throw new Win32Exception(dwRes);
                    }

                    // The result holds everything the Device constructor needs for Kauth and Kconf
                    // requests.
                    return new Device(deviceDto, clientPubKeyBlob, authDecryptedBlob, confDecryptedBlob, deviceFingerprint);
                }
            }
        }

        /// <summary>
        /// Сервер IdentityManager.
        /// Инициализация собственного устройства.
        /// </summary>
        /// <param name="regInfo">Информация о новом устройстве</param>
        /// <returns></returns>
        [MdagAuth(KeyType.KInit)]
        public async Task<Device> CompleteDeviceInitializationAsync(InitDeviceInput regInfo)
        {
            // Same key-pair, post and decryption flow as RegisterUserOnlineAsync. It posts to
            // devices/kinit and is signed with the KInit key, so the client must have been built
            // with a KInit.
            string deviceFingerprint = regInfo.DeviceFingerprint;

            SafeCryptKeyHandle hClientKey = SafeCryptKeyHandle.InvalidHandle;
            // Генерация ключевой пары пользователя
            int dwRes = MyDssNativeMethods.getTransportKeyWrapper(ref hClientKey);
            if (dwRes != NativeConstants.ERROR_SUCCESS)
            {
                throw new Win32Exception(dwRes);
            }

            using (hClientKey)
            {
                int dataSize = 0;

                // Предварительное получение размера данных открытого ключа
                dwRes = MyDssNativeMethods.getPublicKeyInfoWrapper(hClientKey, null, ref dataSize);
                if (dwRes != NativeConstants.ERROR_SUCCESS)
                {
                    throw new Win32Exception(dwRes);
                }
                byte[] clientPubKeyBlob = new byte[dataSize];

                // Получение открытого ключа пользователя
                dwRes = MyDssNativeMethods.getPublicKeyInfoWrapper(hClientKey, clientPubKeyBlob, ref dataSize);
                if (dwRes != NativeConstants.ERROR_SUCCESS)
                {
                    throw new Win32Exception(dwRes);
                }

                // Подготовка открытого ключа пользователя для передачи серверу
                regInfo.PublicKey = clientPubKeyBlob;

                // Only the endpoint and the signing key differ from registration; the response is
                // decrypted in exactly the same way.
                DeviceDto deviceDto = await this.ApiPostAsync<DeviceDto>("devices/kinit", regInfo);

                using (hClientKey)
                {
                    dataSize = 0;

                    // Предварительное получение размера данных расшифрованного ключа
                    dwRes = MyDssNativeMethods.decryptEncryptedKeyWrapper(
                        hClientKey, deviceDto.PublicKey, deviceDto.PublicKey.Length,
                        deviceDto.EncryptedBlobs, deviceDto.EncryptedBlobs.Length,
                        null, null, ref dataSize);
                    if (dwRes != NativeConstants.ERROR_SUCCESS)
                    {
                        throw new Win32Exception(dwRes);
                    }
                    byte[] authDecryptedBlob = new byte[dataSize];
                    byte[] confDecryptedBlob = new byte[dataSize];

                    // Расшифрование полученного от сервера ключа
                    dwRes = MyDssNativeMethods.decryptEncryptedKeyWrapper(
                        hClientKey, deviceDto.PublicKey, deviceDto.PublicKey.Length,
                        deviceDto.EncryptedBlobs, deviceDto.EncryptedBlobs.Length,
                        authDecryptedBlob, confDecryptedBlob, ref dataSize);
                    if (dwRes != NativeConstants.ERROR_SUCCESS)
                    {
                        throw new Win32Exception(dwRes);
                    }

                    return new Device(deviceDto, clientPubKeyBlob, authDecryptedBlob, confDecryptedBlob, deviceFingerprint);
                }
            }
        }

        /// <summary>
        /// Сервер IdentityManager.
        /// Подтверждение собственного устройства.
        /// </summary>
        /// <returns></returns>
        [MdagAuth(KeyType.Kauth)]
        public async Task<DeviceInfoDto> ConfirmDeviceAsync()
        {
            // Posts no body, so the HMAC covers only key id, fingerprint, nonce and time step.
            return await this.ApiPostAsync<DeviceInfoDto>("devices/confirm", null);
        }

        /// <summary>
        /// Сервер IdentityManager.
        /// Запрос списка доверенных устройств пользователя.
        /// </summary>
        /// <returns></returns>
        [MdagAuth(KeyType.Kauth)]
        public async Task<GetDevicesOutput> GetDevicesAsync()
        {
            // A plain signed GET with no query string.
            return await this.ApiGetAsync<GetDevicesOutput>("devices");
        }

        /// <summary>
        /// Сервер IdentityManager.
        /// Подтверждение устройств, ожидающих голосования приложения.
        /// </summary>
        /// <param name="request">Запрос</param>
        /// <returns></returns>
        [MdagAuth(KeyType.Kauth)]
        public async Task<DeviceInfoDto> VerifyAsync(VerifyDeviceInput request)
        {
            // Signed with the auth key of the device doing the verifying.
            return await this.ApiPostAsync<DeviceInfoDto>("devices/verify", request);
        }

        /// <summary>
        /// Сервер IdentityManager.
        /// Добавление нового устройства.
        /// </summary>
        /// <param name="regInfo">Информация о новом устройстве</param>
        /// <returns></returns>
        [MdagAuth(KeyType.None)]
        public async Task<Device> AddNewDeviceAsync(AddNewDeviceInput regInfo)
        {
            // Same key-pair and decryption flow as RegisterUserOnlineAsync, posted without a new
            // Authorization header to devices/add with an AddNewDeviceInput.
            string deviceFingerprint = regInfo.DeviceFingerprint;

            SafeCryptKeyHandle hClientKey = SafeCryptKeyHandle.InvalidHandle;
            // Генерация ключевой пары пользователя
            int dwRes = MyDssNativeMethods.getTransportKeyWrapper(ref hClientKey);
            if (dwRes != NativeConstants.ERROR_SUCCESS)
            {
                throw new Win32Exception(dwRes);
            }

            using (hClientKey)
            {
                int dataSize = 0;

                // Предварительное получение размера данных открытого ключа
                dwRes = MyDssNativeMethods.getPublicKeyInfoWrapper(hClientKey, null, ref dataSize);
                if (dwRes != NativeConstants.ERROR_SUCCESS)
                {
                    throw new Win32Exception(dwRes);
                }

                byte[] clientPubKeyBlob = new byte[dataSize];

                // Получение открытого ключа пользователя
                dwRes = MyDssNativeMethods.getPublicKeyInfoWrapper(hClientKey, clientPubKeyBlob, ref dataSize);
                if (dwRes != NativeConstants.ERROR_SUCCESS)
                {
                    throw new Win32Exception(dwRes);
                }

                // Подготовка открытого ключа пользователя для передачи серверу
                regInfo.PublicKey = clientPubKeyBlob;

                // The Device returned from this response can then sign Kauth requests such as
                // CheckNewDeviceStatusAsync.
                DeviceDto deviceDto = await this.ApiPostAsync<DeviceDto>("devices/add", regInfo);

                using (hClientKey)
                {
                    dataSize = 0;

                    // Предварительное получение размера данных расшифрованного ключа
                    dwRes = MyDssNativeMethods.decryptEncryptedKeyWrapper(
                        hClientKey, deviceDto.PublicKey, deviceDto.PublicKey.Length,
                        deviceDto.EncryptedBlobs, deviceDto.EncryptedBlobs.Length,
                        null, null, ref dataSize);
                    if (dwRes != NativeConstants.ERROR_SUCCESS)
                    {
                        throw new Win32Exception(dwRes);
                    }

                    byte[] authDecryptedBlob = new byte[dataSize];
                    byte[] confDecryptedBlob = new byte[dataSize];

                    // Расшифрование полученного от сервера ключа
                    dwRes = MyDssNativeMethods.decryptEncryptedKeyWrapper(
                        hClientKey, deviceDto.PublicKey, deviceDto.PublicKey.Length,
                        deviceDto.EncryptedBlobs, deviceDto.EncryptedBlobs.Length,
                        authDecryptedBlob, confDecryptedBlob, ref dataSize);
                    if (dwRes != NativeConstants.ERROR_SUCCESS)
                    {
                        throw new Win32Exception(dwRes);
                    }

                    return new Device(deviceDto, clientPubKeyBlob, authDecryptedBlob, confDecryptedBlob, deviceFingerprint);
                }
            }
        }

        /// <summary>
        /// Сервер IdentityManager.
        /// Проверка состояния нового устройства.
        /// </summary>
        /// <returns></returns>
        [MdagAuth(KeyType.Kauth)]
        public async Task<DeviceInfoDto> CheckNewDeviceStatusAsync()
        {
            // Like ConfirmDeviceAsync, an empty POST signed with the auth key.
            return await this.ApiPostAsync<DeviceInfoDto>("devices/check", null);
        }

        /// <summary>
        /// Сервер IdentityManager.
        /// Подтверждение нового устройства.
        /// </summary>
        /// <param name="kid">Идентификатор подтверждающего ключа</param>
        /// <returns></returns>
        [MdagAuth(KeyType.Kconf)]
        public async Task ApproveNewDeviceAsync(string kid)
        {
            // Signed with the confirmation key of this client's device. The kid argument is sent
            // in the body and is separate from the signing device's own Kid.
            var approveDeviceRequest = new ApproveDeviceInput
            {
                Kid = kid
            };
            await this.ApiPostAsync("devices/approve", approveDeviceRequest);
        }

        /// <summary>
        /// Сервер IdentityManager.
        /// Отклонение нового устройства.
        /// </summary>
        /// <param name="kid">Идентификатор аутентификационного ключа</param>
        /// <returns></returns>
        [MdagAuth(KeyType.Kconf)]
        public async Task RejectNewDeviceAsync(string kid)
        {
            // Mirrors ApproveNewDeviceAsync but posts to devices/reject; it is also Kconf-signed.
            var rejectDeviceRequest = new RejectDeviceInput()
            {
                Kid = kid
            };
            await this.ApiPostAsync("devices/reject", rejectDeviceRequest);
        }

        /// <summary>
        /// Сервер CertificateManager.
        /// Возвращает список сертификатов пользователя.
        /// </summary>
        /// <returns></returns>
        [MdagAuth(KeyType.Kauth)]
        public async Task<GetCertificatesOutput> GetCertificatesAsync()
        {
            // Uses POST with an empty body rather than GET, so the signature again covers no
            // content.
            return await this.ApiPostAsync<GetCertificatesOutput>("/certificates/get", null);
        }

        /// <summary>
        /// Сервер CertificateManager.
        /// Создаётся запрос на генерацию сертификата ключа проверки электронной подписи.
        /// </summary>
        /// <param name="request">Запрос</param>
        /// <returns></returns>
        [MdagAuth(KeyType.Kconf)]
        public async Task<CertificateOutput> CreateRequestAsync(CertificateRequestInput request)
        {
            // Signed with the confirmation key, unlike the read-only certificate calls.
            return await this.ApiPostAsync<CertificateOutput>("certificates/create", request);
        }

        /// <summary>
        /// Сервер CertificateManager.
        /// Сертификат.
        /// </summary>
        /// <param name="crtBase64">Сертификат ключа подписи в base64</param>
        /// <returns></returns>
        [MdagAuth(KeyType.Kconf)]
        public async Task InstallCertificateAsync(string crtBase64)
        {
            // The Base64 certificate string is wrapped in the request body, and that serialized
            // body is what the confirmation-key HMAC covers.
            var request = new InstallCertificateInput
            {
                Crt = crtBase64
            };
            await this.ApiPostAsync("certificates/install", request);
        }

        /// <summary>
        /// Сервер CertificateManager.
        /// Сертификат.
        /// </summary>
        /// <param name="crtBase64">Сертификат ключа подписи в base64</param>
        /// <returns></returns>
        [MdagAuth(KeyType.None)]
        public async Task InstallCertificateExternalAsync(string crtBase64)
        {
            // Same body as InstallCertificateAsync, but sent to certificates/installex without
            // writing a new Authorization header.
            var request = new InstallCertificateInput
            {
                Crt = crtBase64
            };
            await this.ApiPostAsync("certificates/installex", request);
        }

        /// <summary>
        /// Сервер CertificateManager.
        /// Назначение сертификата в качестве профильного.
        /// </summary>
        /// <param name="certId">Идентификатор сертификата</param>
        /// <returns></returns>
        [MdagAuth(KeyType.Kauth)]
        public async Task SetDefaultCertificateAsync(string certId)
        {
            // Always sets IsDefault to true; this method cannot clear the flag.
            var request = new SetDefaultInput
            {
                Cid = certId,
                IsDefault = true
            };
            await this.ApiPostAsync("certificates/default", request);
        }

        /// <summary>
        /// Сервер DataStorage.
        /// Загрузка документа.
        /// </summary>
        /// <param name="document">Документ</param>
        /// <param name="docInfoObj">Информация о документе</param>
        /// <returns></returns>
        [MdagAuth(KeyType.Kauth)]
        public async Task<UploadDataOutput> UploadDocumentAsync(byte[] document, object docInfoObj)
        {
            // The document info travels as a header value, the Base64 of its JSON. The document
            // bytes go as a stream body, which Authenticate leaves out of the HMAC.
            this.HttpClient.DefaultRequestHeaders.Add(MdagUploadHeaderName, MdagTestUtils.ComputeMdagUpload(docInfoObj));
            var documentContent = new StreamContent(new System.IO.MemoryStream(document));

            try
            {
                return await this.ApiPostAsync<UploadDataOutput>("data", documentContent);
            }
            finally
            {
                // Removed whether or not the POST throws, so later requests do not carry it.
                this.HttpClient.DefaultRequestHeaders.Remove(MdagUploadHeaderName);
            }
        }

        /// <summary>
        /// Сервер DataStorage.
        /// Скачивание документа.
        /// </summary>
        /// <param name="docId">Идентификатор документа</param>
        /// <returns></returns>
        [MdagAuth(KeyType.Kauth)]
        public async Task<DownloadDataOutput> DownloadDocumentAsync(string docId)
        {
            // docId is appended to the path as given.
            return await this.ApiGetAsync<DownloadDataOutput>("data/" + docId);
        }

        /// <summary>
        /// Сервер OperationManager.
        /// Получение списка операций.
        /// </summary>
        /// <param name="input">Запрос</param>
        /// <returns></returns>
        [MdagAuth(KeyType.Kauth)]
        public async Task<GetOperationOutput> GetOperationsAsync(GetOperationsInput input)
        {
            // The path becomes operations/ or, with a non-empty OpId, operations/?OpId= followed
            // by the value; a null input is allowed. For OpId 42 the requested path is
            // operations/?OpId=42.
            var qs = "/";
            if (!string.IsNullOrEmpty(input?.OpId))
            {
                qs += "?OpId=" + input.OpId;
            }
            return await this.ApiGetAsync<GetOperationOutput>("operations" + qs);
        }

        /// <summary>
        /// Сервер OperationManager.
        /// Подтверждение операции подписания.
        /// </summary>
        /// <param name="input">Запрос</param>
        /// <returns></returns>
        [MdagAuth(KeyType.Kauth)]
        public async Task ConfirmOperationsAsync(MyDssApprovedOperation input)
        {
            // Serializes the operation with the same helper Authenticate uses; this exact string
            // is both signed and sent as ApprovedOperation.
            string approvedOperationJson = AsyncHelper.RunSync(() => CreateHttpOrStringContent(input).ReadAsStringAsync());

            // Needs UserDevice. The operation text is signed with the confirmation key, while the
            // outer request is signed later with the auth key through the overload's Kauth
            // attribute.
            byte[] key = this.UserDevice.ConfirmKeyBlob;
            string kid = this.UserDevice.Kid;
            string activationCode = DefaultActivationCode;
            string deviceFingerprint = this.UserDevice.DeviceFingerprint;

            // This HMAC uses an empty nonce and no timestamp, so MyDssTimeStep plays no part, and
            // the same operation JSON and key always give the same value.
            string hmacBase64 = MdagTestUtils.ComputeHmac(key, activationCode, kid, deviceFingerprint, approvedOperationJson, new byte[0], null, MyDssTimeStep);

            // The Base64 result is decoded back to raw bytes for the Hmac field.
            await ConfirmOperationsAsync(new ApproveRequestInput()
            {
                ApprovedOperation = approvedOperationJson,
                Hmac = Convert.FromBase64String(hmacBase64)
            });
        }

        /// <summary>
        /// Сервер OperationManager.
        /// Подтверждение операции подписания.
        /// </summary>
        /// <param name="input">Запрос</param>
        /// <returns></returns>
        [MdagAuth(KeyType.Kauth)]
        public async Task ConfirmOperationsAsync(ApproveRequestInput input)
        {
            // This is the nearest public frame for both overloads, so its Kauth attribute decides
            // how operations/confirm is signed.
            await this.ApiPostAsync("operations/confirm", input);
        }

        /// <summary>
        /// Сервер OperationManager.
        /// Создание операции подписания и подписание одного документа (Ведомость 2.0.1).
        /// </summary>
        /// <param name="input">Запрос</param>
        /// <returns></returns>
        [MdagAuth(KeyType.Kauth)]
        public async Task<SignRequestOutput> SignAsync(SignRequestInput input)
        {
            // Signed with the auth key like the other operation calls.
            return await this.ApiPostAsync<SignRequestOutput>("operations/sign", input);
        }
    }
}
