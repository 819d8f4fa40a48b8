using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Owin;
using Xunit;

namespace Security.Tests.Gateway
{
    /// <summary>
    /// The gateway as MdagHost serves it: an instance installed into a registry and an IIS file of
    /// the test's own, and Startup's pipeline; requests go straight into the pipeline.
    /// </summary>
    public class GatewayFixture
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "security-tests-" + Guid.NewGuid().ToString("N"));

        static GatewayFixture()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
            Environment.SetEnvironmentVariable("MDAG_APPLICATIONHOST", Path.Combine(Root, "applicationHost.config"));
        }

        public GatewayFixture()
        {
            Settings = MdagHost.Program.ReadSettings(new[]
            {
                "--Site", "Default Web Site", "--App", "mydss", "--DisplayName", "MyDssApiGateway",
                "--ClientId", "mdag", "--ClientSecret", "mdag-secret",
                "--IdpBaseAddress", ServicesBaseAddress + "idp",
                "--SignServerBaseAddress", ServicesBaseAddress + "signserver",
                "--DocumentStoreBaseAddress", ServicesBaseAddress + "documentstore",
                "--AnalyticsBaseAddress", ServicesBaseAddress + "analytics"
            });
            if (!MdagHost.Program.IsInstalled(Settings))
                MdagHost.Program.Install(Settings);
            Pipeline = MdagHost.Program.Build(Settings);
        }

        /// <summary>
        /// Where the stand-in services answer in tests that start them.
        /// </summary>
        public static string ServicesBaseAddress => "http://127.0.0.1:8091/";

        public Dictionary<string, string> Settings { get; }

        public OwinMiddleware Pipeline { get; }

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
    }

    [CollectionDefinition("gateway")]
    public class GatewayCollection : ICollectionFixture<GatewayFixture>
    {
    }
}
