/*
 * Drives a test client that acts as a mobile signing device against a MyDss gateway and a TTS
 * service, both read from AppSettings. The command line is parsed into one of eight task types,
 * and each task runs a method that returns Success, NotFound or UnknownOption. Device state lives
 * as one JSON file per key in a Keys folder beside the assembly: registration and key-issue
 * commands write it through SaveDevice, and every other command reads it back through GetClient.
 * Verifying and signing decrypt the stored confirm-key blob with native calls and send the
 * resulting 32-byte HMAC to the gateway.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

using CommandLine;

using NortaVio.DSS.Common.Utils;
using NortaVio.DSS.Common.Utils.Extensions;
using NortaVio.DSS.Identity.Services.Authentication.MyDssAuth;

using NortaVio.DSS.Common.Cryptography.Native;

using NortaVio.DSS.MyDss.ApiGateway.Data.Dtos;
using NortaVio.DSS.MyDss.ApiGateway.Certificates.Dtos;
using NortaVio.DSS.MyDss.ApiGateway.Devices.Dtos;
using NortaVio.DSS.MyDss.ApiGateway.Operations.Dtos;
using NortaVio.DSS.MyDss.ApiGateway.Policy.Dtos;

using NortaVio.DSS.Common.UserManagementService;
using NortaVio.DSS.Common.UserManagementService.QRCode;
using NortaVio.DSS.Common.Service;

using NortaVio.DSS.Common.Clients.Rest;

using NortaVio.DSS.Tests.Rest.MDAG;

using NortaVio.DSS.Test.MyDssSdkClient.Tasks;
using NortaVio.DSS.Test.MyDssSdkClient.Clients;

namespace NortaVio.DSS.Test.MyDssSdkClient
{
    /// <summary>
    /// Mydss sdk emulator
    /// </summary>
    internal class MyDssSDKEmulator
    {
        /// <summary>
        /// Result codes returned by the task methods and checked in Run; any other value makes Run
        /// throw.
        /// </summary>
        const int UnknownOption = 0xFF;
        const int Success = 0;
        const int NotFound = -1;

        const string ttsUrlName = "TtsUrl";
        const string myDssUrlName = "MyDssUrl";
        /// <summary>
        /// Passed to every MdagClient as its time step.
        /// </summary>
        const int MyDssTimeStep = 180;

        const string keysFolderName = "Keys";
        const string logFolderName = "Logs";
        /// <summary>
        /// Extension used by SaveDevice; GetClient matches on a literal ".txt", so changing this
        /// alone would stop saved keys from being found.
        /// </summary>
        const string keyFileExt = "txt";

        private readonly Parser parser = null;
        private readonly string ttsUrl = null;
        private readonly string myDssUrl = null;

        private readonly string keysFolder = null;
        private readonly string logFolder = null;
        private readonly string logFile = null;

        /// <exception cref="ArgumentException">In case of bad configuration</exception>
        internal MyDssSDKEmulator()
        {
            // SetParserOptions makes option names and enum values case-insensitive for this parser
            // instance.
            parser = new Parser(SetParserOptions);
            ttsUrl = ConfigurationManager.AppSettings[ttsUrlName];
            if (string.IsNullOrEmpty(ttsUrl)) {
                throw new ArgumentException("Configuraton parameter TtsUrl is empty. See AppSettings");
            }
            myDssUrl = ConfigurationManager.AppSettings[myDssUrlName];
            if (string.IsNullOrEmpty(myDssUrl)) {
                throw new ArgumentException("Configuraton parameter MyDssUrl is empty. See AppSettings");
            }
            var workingFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            keysFolder = Path.Combine(workingFolder,keysFolderName);
            logFolder = Path.Combine(workingFolder, logFolderName);
            if (!Directory.Exists(logFolder)) {
                Directory.CreateDirectory(logFolder);
            }
            logFile = Path.Combine(logFolder, "log.txt");
        }

        /// <summary>
        /// Main worker
        /// </summary>
        public void Run(string[] args)
        {
            var result = Parser.Default.ParseArguments<
                                GetKeyTask,
                                GetOperationsTask,
                                SignTask,
                                EnumKeysTask,
                                GetCertsTask,
                                RegDeviceTask,
                                VerifyDeviceTask,
                                LoadDocumentTask>(args);

            // Each verb maps to its handler, and parse errors or a help request map to
            // UnknownOption.
            var ret = result.MapResult(
                (GetKeyTask opts) => RunGetKey(opts),
                (GetOperationsTask opts) => RunGetOperations(opts),
                (SignTask opts) => RunSign(opts),
                (EnumKeysTask opts) => EnumKeys(opts),
                (GetCertsTask opts) => GetCerts(opts),
                (RegDeviceTask opts) => RunRegDeviceTask(opts),
                (VerifyDeviceTask opts) => RunVerifyDeviceTask(opts),
                (LoadDocumentTask opts) => RunLoadDocumentTask(opts),
                errs => UnknownOption);
            // Commands return Success, UnknownOption for parse errors or help, or NotFound for
            // missing keys or certificates, which the command has already reported.
            switch (ret)
            {
                case Success:
                    break;
                case UnknownOption:
                    break;
                case NotFound:
                    break;
                default:
                    throw new InvalidOperationException(string.Format("Unknown result: {0}", ret));
            }
        }

        private int RunLoadDocumentTask(LoadDocumentTask opts)
        {
            // GetClient runs before the file check, so a missing or ambiguous key fails first even
            // when the path is also wrong.
            var mdagClient = GetClient(opts.Kid);

            if (!File.Exists(opts.Path)) {
                throw new InvalidOperationException("Файл ["+opts.Path+"] не найден");
            }
            // The upload is always labelled with this fixed name, whatever file is read from Path.
            var fileName = "testDoc.txt";
            var ret = mdagClient.UploadDocumentAsync(File.ReadAllBytes(opts.Path), new UploadDataInput { DocumentInfo = fileName }).GetAwaiter().GetResult();
            Console.WriteLine("DocId:" + ret.DocId);
            return Success;
        }

        private int RunVerifyDeviceTask(VerifyDeviceTask opts)
        {
            var mdagClient = GetClient(opts.Kid);
            // The server's device list is looked up by the kid held in the locally stored device,
            // not by the raw --kid option, which may be empty when only one key exists.
            var devices = mdagClient.GetDevicesAsync().GetAwaiter().GetResult();
            // FirstOrDefault returns null when the stored kid is absent from the server list.
            var device = devices.Devices.FirstOrDefault(x => x.Kid == mdagClient.UserDevice.Kid);
            if (device == null)
            {
                Console.WriteLine("Device not found. Kid: " + mdagClient.UserDevice.Kid);
                return Success;
            }
            // Device validation
            if (device.State.Equals("Active", StringComparison.InvariantCultureIgnoreCase))
            {
                Console.WriteLine("Device already active.");
                return Success;
            }
            if (device.State.Equals("Created", StringComparison.InvariantCultureIgnoreCase))
            {
                Console.WriteLine("Key installation not comfirmed.");
                return Success;
            }
            if (!device.State.Equals("NotVerified", StringComparison.InvariantCultureIgnoreCase))
            {
                Console.WriteLine("Required device state:NotVerified. Current state: " + device.State);
                Console.WriteLine("Create user account and attach device.");
                return Success;
            }
            // The kid bytes and the default activation code as PIN let the native wrapper decrypt
            // the stored confirm-key blob into a key handle; a nonzero return is a Win32 error
            // code.
            var kid = Encoding.UTF8.GetBytes(device.Kid);
            var pin = Encoding.UTF8.GetBytes(MdagClient.DefaultActivationCode);
            var outparams = new byte[4];
            var profile = Encoding.UTF8.GetBytes(device.Profile);
            SafeCryptKeyHandle hCryptKey;
            int ret = MyDssNativeMethods.importEncryptedKeyWrapper(kid, kid.Length,
                mdagClient.UserDevice.ConfirmKeyBlob, pin, pin.Length,
                out hCryptKey, outparams);
            if (ret != 0){
                throw new Win32Exception(ret, "Не удалось расшифровать ключевой блоб");
            }
            // The HMAC of the server-supplied device profile is written into this 32-byte buffer
            // and sent base64-encoded as ProfileHmac.
            var mac = new byte[32];
            // The key handle is disposed as soon as the MAC is produced, because nothing after
            // this block needs the key.
            using (hCryptKey)
            {
                ret = MyDssNativeMethods.generateHMACWrapper(hCryptKey, profile, profile.Length, 0, mac);
                if (ret != 0)
                {
                    throw new Win32Exception(ret);
                }
            }
            // When the server asks for a nonce, it is fetched from TTS for the same kid and sent
            // with the MAC; otherwise only the MAC is sent.
            if (device.NonceRequired)
            {
                TtsClient ttsClient = new TtsClient(ttsUrl);
                QRCodeVerificaton result = ttsClient.GetNonce(mdagClient.UserDevice.Kid).GetAwaiter().GetResult();
                Console.WriteLine("Nonce for kid:" + opts.Kid + " acquired");
                Console.WriteLine("Verify kid:" + opts.Kid + " with Nonce");
                mdagClient.VerifyAsync(new VerifyDeviceInput()
                {
                    Nonce = Convert.ToBase64String(result.data.nonce),
                    ProfileHmac = Convert.ToBase64String(mac)
                }).GetAwaiter().GetResult();
            }
            else
            {
                Console.WriteLine("Verify kid:" + opts.Kid + " without Nonce");
                mdagClient.VerifyAsync(new VerifyDeviceInput()
                {
                    ProfileHmac = Convert.ToBase64String(mac)
                }).GetAwaiter().GetResult();
            }
            return Success;
        }

        private int RunRegDeviceTask(RegDeviceTask opts)
        {
            // Random user data is generated, and the alias falls back to the generated user name
            // when none is given.
            var info = GenerateUserInfo(opts.Alias);
            // No stored device is passed to this client, because the online registration itself
            // returns the new device record.
            var myDssClient = new MdagClient(myDssUrl, MyDssTimeStep);
            var dto = myDssClient.RegisterUserOnlineAsync(info).GetAwaiter().GetResult();
            Console.WriteLine(dto.Kid ?? "");
            // The record must be saved before the confirm step, since GetClient reloads the device
            // from the Keys folder by its kid.
            SaveDevice(dto);
            if (opts.Confirm == true)
            {
                var mdagClient = GetClient(dto.Kid);
                var ret = mdagClient.ConfirmDeviceAsync().GetAwaiter().GetResult();
                Console.WriteLine("state:"+ret.State);
            }
            return Success;
        }

        private int GetCerts(GetCertsTask opts)
        {
            var mdagClient = GetClient(opts.Kid);
            var certs = mdagClient.GetCertificatesAsync().GetAwaiter().GetResult();
            // No certificates returns NotFound after the message.
            if (certs == null || certs.Certificates == null || certs.Certificates.Length == 0)
            {
                Console.WriteLine("Certificates not found for kid:" + mdagClient.UserDevice.Kid + ". ");
                return NotFound;
            }
            else
            {
                // Each certificate is printed with its ID, CA ID and default flag.
                foreach(var certInfo in certs.Certificates)
                {
                    Console.WriteLine(string.Format("certId:{0} caId:{1} Default:{2}", certInfo.Cid, certInfo.CaId, certInfo.IsDefault));
                }
            }
            return Success;
        }

        /// <summary>
        /// Returns false and leaves paths null when the Keys folder is missing or empty; every file
        /// in the folder counts, whatever its extension.
        /// </summary>
        private bool EnsureKeysExist(out string[] paths)
        {
            paths = null;
            if (!Directory.Exists(keysFolder))
            {
                Console.WriteLine("Keys not found in directory " + keysFolder);
                return false;
            }
            paths = Directory.GetFiles(keysFolder);
            if (paths == null || paths.Length == 0)
            {
                Console.WriteLine("Keys not found in directory " + keysFolder);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Lists each stored key file, and with UpdateState also asks the gateway for that device's
        /// current state.
        /// </summary>
        private int EnumKeys(EnumKeysTask opts)
        {
            string[] paths;
            if (!EnsureKeysExist(out paths))
            {
                return NotFound;
            }
            // A file that can't be read or deserialized prints a Broken file line and the loop
            // moves on to the next file.
            foreach (var path in paths)
            {
                try
                {
                    var jsonString = File.ReadAllText(path);
                    var device = JsonConvert.DeserializeObject<MdagClient.Device>(jsonString);
                    // KID:UID State
                    Console.Write("kid:" + device.Kid + "  uid:" + device.Uid + " login:"+device.Dto?.UserName);
                    if (opts.UpdateState == true)
                    {
                        try
                        {
                            // Any failure in the state lookup prints ERROR, including First
                            // throwing when the server list lacks this kid.
                            var mdagClient = GetClient(device.Kid);
                            GetDevicesOutput states = mdagClient.GetDevicesAsync().GetAwaiter().GetResult();
                            Console.WriteLine(" state:" + states.Devices.First(x => x.Kid == device.Kid).State);
                        }
                        catch
                        {
                            Console.WriteLine(" state:ERROR");
                        }
                    }
                    else
                    {
                        Console.WriteLine();
                    }
                }
                catch
                {
                    Console.WriteLine("Broken file: " + path);
                }
            }
            return Success;
        }

        private void SetParserOptions(ParserSettings options)
        {
            options.CaseSensitive = false;
            options.CaseInsensitiveEnumValues = true;
        }

        /// <summary>
        /// Picks the key file for a kid, or the only stored file when no kid is given, and builds a
        /// gateway client from its JSON with the log file attached.
        /// </summary>
        private MdagClient GetClient(string kid)
        {
            // Check has keys
            string[] paths;
            if (!EnsureKeysExist(out paths))
            {
                throw new InvalidOperationException("Key not exist. Run MyDssSdkClient.exe getkey --username <user_name>");
            }
            // More than one key?
            if (paths.Length > 1 && string.IsNullOrEmpty(kid))
            {
                throw new InvalidOperationException("More than one key found. Please specify --kid");
            }
            string keyPath = null;
            if (!string.IsNullOrEmpty(kid))
            {
                // Matching is by file-name suffix, so a kid "abc" selects a path ending in
                // "abc.txt".
                keyPath = paths.Where(x=>x.EndsWith(kid+".txt")).FirstOrDefault();
                if (string.IsNullOrEmpty(keyPath))
                {
                    throw new ArgumentException("Key with id:" + kid + " not found");
                }
            }
            else
            {
                keyPath = paths[0];
            }
            string jsonString = File.ReadAllText(keyPath);
            var device = JsonConvert.DeserializeObject<MdagClient.Device>(jsonString);
            MdagClient mdagClient = new MdagClient(myDssUrl, MyDssTimeStep, device);
            mdagClient.LogFile = logFile;
            return mdagClient;
        }

        /// <summary>
        /// Issues a new key end to end: TTS issues the encrypted key, the gateway completes
        /// initialization, and the device is then confirmed, verified and optionally given a
        /// certificate.
        /// </summary>
        private int RunGetKey(GetKeyTask opts)
        {
            TtsClient ttsClient = new TtsClient(ttsUrl);
            var ttsResult = ttsClient.GetKInit(opts.UserName, opts.PhoneNumber).GetAwaiter().GetResult();
            
            // The TTS response supplies the encrypted key blobs, kid and uid that seed device
            // initialization.
            MyDssCreatedKeyInfo myDssCreatedKeyInfo = new MyDssCreatedKeyInfo()
            {
                EncryptedBlobs = ttsResult.data.key_content,
                Kid = ttsResult.data.kid,
                Uid = ttsResult.data.uid,
            };

            // This first client is built from the issued key and the default activation code; its
            // only job is CompleteDeviceInitializationAsync, which returns the stored-device
            // record.
            MdagClient mdagClient = new MdagClient(myDssUrl, MyDssTimeStep, new MdagClient.KInit(myDssCreatedKeyInfo, MdagClient.DefaultActivationCode));
            var dto = mdagClient.CompleteDeviceInitializationAsync(GenerateUserInfo()).GetAwaiter().GetResult();
            // A second client is built on that record so that the confirm, list, verify and enroll
            // calls run as the initialized device.
            mdagClient = new MdagClient(myDssUrl, MyDssTimeStep, dto);
            mdagClient.ConfirmDeviceAsync().GetAwaiter().GetResult();
            var devices = mdagClient.GetDevicesAsync().GetAwaiter().GetResult();
            // The device just created is found by its kid; its kid and profile feed the
            // verification MAC.
            var device = devices.Devices.First(x => x.Kid == mdagClient.UserDevice.Kid);
            var kidBytes = Encoding.UTF8.GetBytes(device.Kid);
            var pin = Encoding.UTF8.GetBytes(MdagClient.DefaultActivationCode);
            var outparams = new byte[4];
            var profile = Encoding.UTF8.GetBytes(device.Profile);
            SafeCryptKeyHandle hCryptKey;
            // The same decrypt-then-HMAC steps as device verification: kid and default PIN unlock
            // the confirm-key blob, and the device profile is MACed into 32 bytes.
            int ret = MyDssNativeMethods.importEncryptedKeyWrapper(kidBytes, kidBytes.Length,
                                                                   mdagClient.UserDevice.ConfirmKeyBlob, pin, pin.Length,
                                                                   out hCryptKey, outparams);
            if (ret != 0)
            {
                throw new Win32Exception(ret, "Не удалось расшифровать ключевой блоб");
            }
            var mac = new byte[32];
            using (hCryptKey)
            {
                ret = MyDssNativeMethods.generateHMACWrapper(hCryptKey, profile, profile.Length, 0, mac);
                if (ret != 0)
                {
                    throw new Win32Exception(ret);
                }
            }
            // Verification here sends no nonce, unlike the verify command, which asks TTS for one
            // when the device requires it.
            mdagClient.VerifyAsync(new VerifyDeviceInput()
            {
                ProfileHmac = Convert.ToBase64String(mac)
            }).GetAwaiter().GetResult();
            // Only the first policy of CA type NortaVioCA is used; the loop breaks after one
            // request whether or not a certificate ID came back.
            if (opts.EnrollCertificate)
            {
                // Get policy and create certificate based on first 
                var policy = mdagClient.GetSignServerPolicyAsync().GetAwaiter().GetResult();
                foreach (var caPolicy in policy.CaPolicies)
                {
                    if (caPolicy.CAType != DSSCAType.NortaVioCA)
                    {
                        continue;
                    }
                    // The request puts the user name into the distinguished name under the given
                    // attribute key, and the template ID is the first entry of the policy's first
                    // EKU template.
                    var newCert = mdagClient.CreateRequestAsync(new CertificateRequestInput()
                    {
                        CaId = caPolicy.ID,
                        Dn = new Dictionary<string, string> { { "2.5.4.3", opts.UserName } },
                        Tid = caPolicy.EKUTemplates.First().Value[0]
                    }).GetAwaiter().GetResult();
                    if (!string.IsNullOrEmpty(newCert.Cid))
                    {
                        Console.WriteLine("certID " + newCert.Cid);
                        // A returned certificate ID is printed and made the device's default
                        // certificate.
                        mdagClient.SetDefaultCertificateAsync(newCert.Cid).GetAwaiter().GetResult();
                    }
                    break;
                }
            }
            // The device is saved only after every step succeeds, so a failure anywhere above
            // leaves no key file behind.
            SaveDevice(dto);
            return Success;
        }
        /// <summary>
        /// Writes the device as JSON to Keys/&lt;kid&gt;.txt, creating the folder if needed; an
        /// existing file for the same kid is replaced.
        /// </summary>
        private void SaveDevice(MdagClient.Device device)
        {
            if (!Directory.Exists(keysFolder))
            {
                Directory.CreateDirectory(keysFolder);
            }
            File.WriteAllText(Path.Combine(keysFolder, device.Kid + "." + keyFileExt), JsonConvert.SerializeObject(device));
        }

        private int RunGetOperations(GetOperationsTask opts)
        {
            var mdagClient = GetClient(opts.Kid);
            GetOperationOutput operation = null;
            // A given OpID restricts the query to that operation; a null input asks for all of
            // them.
            if (!string.IsNullOrEmpty(opts.OpID))
            {
                operation = mdagClient.GetOperationsAsync(new GetOperationsInput { OpId = opts.OpID }).GetAwaiter().GetResult();
            }
            else
            {
                operation = mdagClient.GetOperationsAsync(null).GetAwaiter().GetResult();
            }
            if (operation == null || operation.Operations == null || operation.Operations.Count == 0)
            {
                Console.WriteLine("Operation not found for kid:" + mdagClient.UserDevice.Kid + ". ");
                return Success;
            }
            else
            {
                foreach (var op in operation.Operations)
                {
                    // ExpiresAt is a Unix timestamp, and only its time of day is printed.
                    Console.WriteLine(string.Format("ID:{0} Doc Count:{1} Expires:{2}",
                        op.TransactionId, op.DocumentCount, Utils.UnixTimeStampToDateTime(op.ExpiresAt).ToLongTimeString()));
                    if (opts.Verbose)
                    {
                        Console.WriteLine(JsonConvert.SerializeObject(op, Formatting.Indented));
                    }
                }
            }
            return Success;
        }

        /// <summary>
        /// Builds an approval or decline for one pending operation, MACs it with the device key and
        /// sends it to the gateway.
        /// </summary>
        private int RunSign(SignTask opts)
        {
            var mdagClient = GetClient(opts.Kid);
            GetOperationOutput operation = null;
            if (!string.IsNullOrEmpty(opts.OpId))
            {
                operation = mdagClient.GetOperationsAsync(new GetOperationsInput { OpId = opts.OpId }).GetAwaiter().GetResult();
            }
            else
            {
                operation = mdagClient.GetOperationsAsync(null).GetAwaiter().GetResult();
            }
            if (operation == null || operation.Operations == null || operation.Operations.Count == 0)
            {
                Console.WriteLine("Operation not found for kid:" + mdagClient.UserDevice.Kid + ". ");
                return Success;
            }
            // Several pending operations with no OpId stop here with a count message; when OpId is
            // given, the first returned operation is used.
            if (operation.Operations.Count > 1 && string.IsNullOrEmpty(opts.OpId))
            {
                Console.WriteLine(string.Format("{0} found. Specify operation ID with --opid", operation.Operations.Count));
                return Success;
            }
            var op = operation.Operations[0];
            if (opts.Verbose)
            {
                Console.WriteLine("Operation:");
                Console.WriteLine(JsonConvert.SerializeObject(op, Formatting.Indented));
            }
            // The approval carries the operation's ID, type and caption, stamped with the current
            // Unix time.
            var approved = new MyDssApprovedOperation()
            {
                Id = op.TransactionId,
                TimeStamp = DateTime.Now.ToUnixTime(),
                Type = op.Description.Type,
                Caption = op.Description.Caption
            };
            // Exactly one document list is created, depending on Decline, and the other stays
            // null.
            if (opts.Decline)
            {
                approved.DeclinedDocuments = new List<MyDssDeclinedDocument>();
            }
            else
            {
                approved.ConfirmedDocuments = new List<MyDssConfirmedDocument>();
            }
            foreach (var doc in op.Documents)
            {
                if (opts.Decline)
                {
                    approved.DeclinedDocuments.Add(new MyDssDeclinedDocument
                    {
                        Id = doc.Id,
                        Hash = doc.DocumentHash,
                        SnippetHash = doc.SnippetHash
                    });
                }
                else
                {
                    approved.ConfirmedDocuments.Add(new MyDssConfirmedDocument
                    {
                        Id = doc.Id,
                        Hash = doc.DocumentHash,
                        SnippetHash = doc.SnippetHash
                    });
                }
            }
            // This exact serialized string is both MACed and sent as ApprovedOperation, so it must
            // not be serialized again between the two uses.
            var body = JsonConvert.SerializeObject(approved);
            var kid = Encoding.UTF8.GetBytes(mdagClient.UserDevice.Kid);
            var pin = Encoding.UTF8.GetBytes(MdagClient.DefaultActivationCode);
            var outparams = new byte[4];
            var fingerprint = Encoding.UTF8.GetBytes(mdagClient.UserDevice.DeviceFingerprint);
            var data = Encoding.UTF8.GetBytes(body);
            // The MAC input is kid bytes, then device fingerprint bytes, then the body bytes,
            // joined in that order.
            var profile = kid.Concat(fingerprint.Concat(data)).ToArray();
            SafeCryptKeyHandle hCryptKey;
            int ret = MyDssNativeMethods.importEncryptedKeyWrapper(kid, kid.Length,
                                                                   mdagClient.UserDevice.ConfirmKeyBlob, pin, pin.Length,
                                                                   out hCryptKey, outparams);
            if (ret != 0)
            {
                throw new Win32Exception(ret);
            }
            var mac = new byte[32];
            using (hCryptKey)
            {
                ret = MyDssNativeMethods.generateHMACWrapper(hCryptKey, profile, profile.Length, 0, mac);
                if (ret != 0)
                {
                    throw new Win32Exception(ret);
                }
            }
            // With Invalid set, a fixed 32-byte pattern is sent in place of the computed MAC.
            var verify = opts.Invalid ? new byte[] { 1, 2, 3, 4, 5, 6, 7, 8,
                                                     1, 2, 3, 4, 5, 6, 7, 8,
                                                     1, 2, 3, 4, 5, 6, 7, 8,
                                                     1, 2, 3, 4, 5, 6, 7, 8 } : mac;
            ApproveRequestInput input = new ApproveRequestInput
            {
                ApprovedOperation = body,
                Hmac = verify
            };
            // A fresh client is built from the same key file before the confirmation is sent.
            mdagClient = GetClient(opts.Kid);
            mdagClient.ConfirmOperationsAsync(input).GetAwaiter().GetResult();
            return Success;
        }

        /// <summary>
        /// Produces randomized device registration data; the alias defaults to the generated user
        /// name.
        /// </summary>
        private InitDeviceInput GenerateUserInfo(string alias=null)
        {
            // The generator is seeded from the current Unix time, so two calls within the same
            // second give the same user-name suffix and OS type.
            var rnd = new Random((int)DateTime.Now.ToUnixTime());
            InitDeviceInput info = new InitDeviceInput()
            {
                UserName = "MdagTestUser-" + rnd.NextHex(4),
                DeviceFingerprint = Guid.NewGuid().ToString(),
                PushAddress = "push-address",
                OsType = 1 + rnd.Next() % 2,
                OsVersion = "4.0.0",
                DeviceModel = "AppleIPhoneA",
                DeviceName = "MyApple",
                Locale = "ru-RU",
                TimeZoneUtcOffset = 3,
                AppVersion = "1.0"
            };
            info.Alias = alias ?? info.UserName;
            return info;
        }
    }
}
