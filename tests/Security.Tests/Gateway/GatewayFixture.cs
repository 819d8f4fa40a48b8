/*
 * Starts the whole system once per test collection. The static constructor points Mono's registry
 * and the IIS applicationHost file at a temp folder unique to this run. The instance constructor
 * then reads gateway settings, installs the instance if it is absent, builds the OWIN pipeline,
 * starts the services and the gateway on loopback ports, and copies the emulator with its
 * addresses rewritten. Tests reach the system through SendAsync (the pipeline in process),
 * Emulator (a mono child process), Client (MdagClient) and SignedAsync (hand-signed HTTP). Device
 * turns an emulator key file into an MdagClient device, and Dispose cancels the token both hosts
 * were started with.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Owin;
using Newtonsoft.Json;
using NortaVio.DSS.Common.Utils.Extensions;
using NortaVio.DSS.Tests.Rest.MDAG;
using Xunit;

namespace Security.Tests.Gateway
{
    /// <summary>
    /// The program as it is started: the instance installed into a registry and an IIS file of
    /// the test's own, the stand-in services and the gateway served on ports of their own, and a
    /// copy of the emulator configured for them.
    /// </summary>
    public class GatewayFixture : IDisposable
    {
        /// <summary>
        /// Computed once per process from a new GUID; registry, IIS configuration and emulator copy
        /// all live under it.
        /// </summary>
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "security-tests-" + Guid.NewGuid().ToString("N"));
        public const string ServicesUrl = "http://127.0.0.1:8091/";
        public const string GatewayUrl = "http://127.0.0.1:8081/";

        /// <summary>
        /// Given to both DssServices and MdagHost at start and cancelled in Dispose.
        /// </summary>
        private readonly CancellationTokenSource stop = new CancellationTokenSource();

        /// <summary>
        /// C# runs the Root initializer before this body, and runs the body before any instance is
        /// built. The registry and IIS paths are therefore set before IsInstalled, Install or any
        /// InstallerTests step touches them.
        /// </summary>
        static GatewayFixture()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
            Environment.SetEnvironmentVariable("MDAG_APPLICATIONHOST", Path.Combine(Root, "applicationHost.config"));
        }

        public GatewayFixture()
        {
            Settings = MdagHost.Program.ReadSettings(new[]
            {
                "--Site", "Default Web Site", "--App", "mydss", "--DisplayName", "MyDssApiGateway", "--Url", GatewayUrl,
                "--ClientId", "mdag", "--ClientSecret", "mdag-secret",
                "--IdpBaseAddress", ServicesUrl + "idp",
                "--SignServerBaseAddress", ServicesUrl + "signserver",
                "--DocumentStoreBaseAddress", ServicesUrl + "documentstore",
                "--AnalyticsBaseAddress", ServicesUrl + "analytics"
            });
            if (!MdagHost.Program.IsInstalled(Settings))
                MdagHost.Program.Install(Settings);
            // Build must follow Install: InstallerTests shows Build refusing an instance whose
            // configuration lacks service addresses.
            Pipeline = MdagHost.Program.Build(Settings);

            // The activation code is MdagClient's default, which SignedAsync also passes to
            // ComputeHmac. The time step of 180 matches the 180 given to MdagClient and
            // ComputeHmac, and DevicesTests toggles VerifyNonceRequired from this "true".
            Services = new DssServices.Settings(new[]
            {
                "--Url", ServicesUrl, "--ClientId", "mdag", "--ClientSecret", "mdag-secret",
                "--ActivationCode", MdagClient.DefaultActivationCode, "--VerifyNonceRequired", "true", "--MyDssTimeStep", "180", "--ConfirmationTimeoutSec", "600"
            });
            DssServices.Program.Start(Services, stop.Token);
            MdagHost.Program.Run(Settings, stop.Token);

            EmulatorFolder = Path.Combine(Root, "emulator");
            // The emulator's own build output, whose folder the build records in the test assembly.
            var source = Path.GetFullPath(typeof(GatewayFixture).Assembly.GetCustomAttributes(typeof(System.Reflection.AssemblyMetadataAttribute), false)
                .Cast<System.Reflection.AssemblyMetadataAttribute>().Single(a => a.Key == "EmulatorFolder").Value);
            // Keys and Logs are skipped so the copy starts with no saved devices or logs.
            // Substring(source.Length + 1) drops the source folder and its separator, so
            // source/x/y.dll becomes emulator/x/y.dll.
            foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories)
                .Where(f => !f.StartsWith(Path.Combine(source, "Keys")) && !f.StartsWith(Path.Combine(source, "Logs"))))
            {
                var target = Path.Combine(EmulatorFolder, file.Substring(source.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }
            // The emulator's configured addresses on ports 8080 and 8090 are rewritten to the
            // gateway and services ports used here.
            var config = Path.Combine(EmulatorFolder, "MyDssSdkClient.exe.config");
            File.WriteAllText(config, File.ReadAllText(config)
                .Replace("http://127.0.0.1:8080/", GatewayUrl).Replace("http://127.0.0.1:8090/", ServicesUrl));
        }

        public Dictionary<string, string> Settings { get; }

        public DssServices.Settings Services { get; }

        public OwinMiddleware Pipeline { get; }

        public string EmulatorFolder { get; }

        /// <summary>
        /// Invokes the built pipeline directly, so no listener on port 8080 is involved and only
        /// the method, path, headers and body matter. Each header becomes a one-element value
        /// array, a null body stays null, and the response body is a MemoryStream so callers can
        /// read it afterwards.
        /// </summary>
        public async Task<OwinResponse> SendAsync(string method, string path, IDictionary<string, string> headers = null, string body = null)
        {
            var request = new OwinRequest
            {
                Method = method,
                Uri = new Uri("http://127.0.0.1:8080/" + path),
                Body = body == null ? null : new MemoryStream(Encoding.UTF8.GetBytes(body))
            };
            foreach (var header in headers ?? new Dictionary<string, string>())
                request.Headers[header.Key] = new[] { header.Value };
            var response = new OwinResponse { Body = new MemoryStream() };
            await Pipeline.Invoke(new OwinContext(request, response));
            return response;
        }

        /// <summary>
        /// Runs the emulator as its users do; returns what it printed.
        /// </summary>
        public string Emulator(params string[] args)
        {
            // Each argument is wrapped in double quotes so a value containing spaces stays one
            // argument. The working directory is the emulator copy, where its Keys folder is.
            var start = new ProcessStartInfo("mono", "MyDssSdkClient.exe " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                WorkingDirectory = EmulatorFolder,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (var process = Process.Start(start))
            {
                // Stderr is drained asynchronously while stdout is read, so a full stderr pipe
                // cannot stall the child before stdout ends. The returned text is stdout followed
                // by stderr.
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output + error.Result;
            }
        }

        /// <summary>
        /// The active device of a new user, made by the emulator's getkey.
        /// </summary>
        public MdagClient.Device NewUser(string name, bool cert = false)
        {
            if (cert)
                Emulator("getkey", "--username", name, "--cert");
            else
                Emulator("getkey", "--username", name);
            // The trailing space after the name keeps "user" from matching the login "user2". If
            // several lines match, Regex.Match takes the first.
            return Device(System.Text.RegularExpressions.Regex.Match(Emulator("enumkey"), "kid:(\\w+) .*login:" + name + " ").Groups[1].Value);
        }

        /// <summary>
        /// A device the emulator saved.
        /// </summary>
        public MdagClient.Device Device(string kid)
            => JsonConvert.DeserializeObject<MdagClient.Device>(File.ReadAllText(Path.Combine(EmulatorFolder, "Keys", kid + ".txt")));

        /// <summary>
        /// Both forms use the v1.0/ base path and the same 180 time step the services were started
        /// with.
        /// </summary>
        public MdagClient Client(MdagClient.Device device = null)
            => device == null ? new MdagClient(GatewayUrl + "v1.0/", 180) : new MdagClient(GatewayUrl + "v1.0/", 180, device);

        /// <summary>
        /// A request signed as MdagClient signs it, for the routes MdagClient has no method for.
        /// </summary>
        public async Task<HttpResponseMessage> SignedAsync(HttpMethod method, string path, byte[] keyBlob, MdagClient.Device device, string body = null)
        {
            // Two GUIDs give a 32-byte nonce. The HMAC covers the key blob, activation code, kid,
            // fingerprint, body, nonce and current Unix time, and kid, HMAC and base64 nonce are
            // joined with ':' in the myDSS Authorization header.
            var nonce = Guid.NewGuid().ToByteArray().Concat(Guid.NewGuid().ToByteArray()).ToArray();
            var hmac = MdagTestUtils.ComputeHmac(keyBlob, MdagClient.DefaultActivationCode, device.Kid, device.DeviceFingerprint, body, nonce, DateTime.Now.ToUnixTime(), 180);
            using (var http = new HttpClient())
            {
                var request = new HttpRequestMessage(method, GatewayUrl + "v1.0/" + path);
                request.Headers.TryAddWithoutValidation("Authorization", $"myDSS {device.Kid}:{hmac}:{Convert.ToBase64String(nonce)}");
                // Content is attached only for a body; GET requests go without one.
                if (body != null)
                    request.Content = new StringContent(body, Encoding.UTF8, "application/json");
                return await http.SendAsync(request);
            }
        }

        public void Dispose()
        {
            // Only signals cancellation; nothing here waits for the hosts to stop.
            stop.Cancel();
        }
    }

    /// <summary>
    /// Every class marked [Collection("gateway")] shares one GatewayFixture, and xUnit does not run
    /// tests of one collection in parallel.
    /// </summary>
    [CollectionDefinition("gateway")]
    public class GatewayCollection : ICollectionFixture<GatewayFixture>
    {
    }
}
