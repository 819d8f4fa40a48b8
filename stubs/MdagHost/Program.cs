// Stand-in for IIS and its OWIN host. Commands:
//   install  adds the gateway instance (IIS application, registry entry, base configuration,
//            event source) and writes the client credentials and service addresses;
//   update   updates the instance; remove removes it;
//   run      installs the instance when it is missing, then serves Startup's pipeline.
// Settings come from App.config, each overridable as --Name value.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Remoting.Messaging;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Hosting;
using Microsoft.Owin;
using Microsoft.Web.Administration;
using NortaVio.DSS.MyDss.ApiGateway;
using NortaVio.DSS.MyDss.ApiGateway.Configuration;
using NortaVio.DSS.MyDss.ApiGateway.Managers;

namespace MdagHost
{
    /// <summary>
    /// Main reads the App.config settings with any --Name value overrides, then runs one command.
    /// Install adds the IIS application through MdagInstanceManager and fills the gateway's saved
    /// configuration. Run first installs when MdagRegistryManager cannot load the instance. Serving
    /// builds Startup's OWIN pipeline once and hands each HttpListener request to it on its own
    /// task, holding the answer in memory before copying it out. The exit code is 0 on success, 2
    /// for a missing or unknown command, and 1 on an exception or a manager error message.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: MdagHost install|update|remove|run [--Name value ...]");
                return 2;
            }

            var settings = ReadSettings(args.Skip(1).ToArray());
            try
            {
                switch (args[0])
                {
                    case "install":
                        Install(settings);
                        break;
                    case "update":
                        return Report(Manager(settings), m => m.UpdateInstance());
                    case "remove":
                        return Report(new MdagInstanceManager(SiteId(settings), settings["App"]), m => m.RemoveInstance());
                    case "run":
                        if (!IsInstalled(settings))
                            Install(settings);
                        Run(settings, CancellationToken.None).GetAwaiter().GetResult();
                        break;
                    default:
                        Console.Error.WriteLine("unknown command: " + args[0]);
                        return 2;
                }
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                return 1;
            }
        }

        public static Dictionary<string, string> ReadSettings(string[] args)
        {
            var settings = ConfigurationManager.AppSettings.AllKeys.ToDictionary(k => k, k => ConfigurationManager.AppSettings[k], StringComparer.OrdinalIgnoreCase);
            // Arguments go in name and value pairs: a trailing name without a value is ignored, a
            // later pair overrides an earlier one, and names match App.config keys without regard
            // to case.
            for (int i = 0; i + 1 < args.Length; i += 2)
                settings[args[i].TrimStart('-')] = args[i + 1];
            return settings;
        }

        public static bool IsInstalled(IDictionary<string, string> settings)
        {
            try
            {
                new MdagRegistryManager().Init(settings["DisplayName"]);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static void Install(IDictionary<string, string> settings)
        {
            Manager(settings).AddInstance();

            var cfg = new MdagConfigurationManager(settings["DisplayName"], true);
            if (!cfg.LoadConfiguration())
                throw new InvalidOperationException(cfg.AggregatedErrorMessage);
            cfg.ClientId = settings["ClientId"];
            cfg.ClientSecret = settings["ClientSecret"];
            cfg.IdpBaseAddress = settings["IdpBaseAddress"];
            cfg.SignServerBaseAddress = settings["SignServerBaseAddress"];
            cfg.DocumentStoreBaseAddress = settings["DocumentStoreBaseAddress"];
            cfg.AnalyticsBaseAddress = settings["AnalyticsBaseAddress"];
            if (!cfg.SaveConfiguration())
                throw new InvalidOperationException(cfg.AggregatedErrorMessage);
            Console.WriteLine($"installed: {settings["DisplayName"]} ({settings["Site"]}/{settings["App"]})");
        }

        private static MdagInstanceManager Manager(IDictionary<string, string> settings)
            => new MdagInstanceManager(settings["Site"], settings["App"], settings["DisplayName"]);

        private static int Report(MdagInstanceManager manager, Action<MdagInstanceManager> action)
        {
            action(manager);
            if (manager.ErrorMessage.Length == 0)
                return 0;
            Console.Error.WriteLine(manager.ErrorMessage);
            return 1;
        }

        /// <summary>
        /// Builds Startup's pipeline with host.AppName "/LM/W3SVC/{site id}/ROOT/{app}" and serves
        /// it on the Url setting until cancelled.
        /// </summary>
        public static async Task Run(IDictionary<string, string> settings, CancellationToken cancellation)
        {
            var pipeline = Build(settings);
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(settings["Url"]);
                listener.Start();
                Console.WriteLine("listening on " + settings["Url"]);
                using (cancellation.Register(listener.Stop))
                {
                    while (!cancellation.IsCancellationRequested)
                    {
                        HttpListenerContext context;
                        try
                        {
                            context = await listener.GetContextAsync();
                        }
                        catch (Exception) when (cancellation.IsCancellationRequested)
                        {
                            break;
                        }
                        _ = Task.Run(() => Serve(pipeline, context));
                    }
                }
            }
        }

        private static int SiteId(IDictionary<string, string> settings)
        {
            using (var srvMgr = new ServerManager())
                return (int)(srvMgr.Sites[settings["Site"]] ?? throw new InvalidOperationException("site not found: " + settings["Site"])).Id;
        }

        public static OwinMiddleware Build(IDictionary<string, string> settings)
        {
            var app = new AppBuilder();
            app.Properties["host.AppName"] = $"/LM/W3SVC/{SiteId(settings)}/ROOT/{settings["App"]}";
            new Startup().Configuration(app);
            return app.Build();
        }

        private static async Task Serve(OwinMiddleware pipeline, HttpListenerContext listenerContext)
        {
            var request = new OwinRequest
            {
                Method = listenerContext.Request.HttpMethod,
                Uri = listenerContext.Request.Url,
                Body = listenerContext.Request.HasEntityBody ? listenerContext.Request.InputStream : null
            };
            foreach (string name in listenerContext.Request.Headers)
                request.Headers[name] = listenerContext.Request.Headers.GetValues(name);
            var body = new MemoryStream();
            var response = new OwinResponse { Body = body };

            try
            {
                // HttpContext.Current reads the call context's "c" slot; set in the logical call
                // context, it flows across the request's awaits as under IIS.
                CallContext.LogicalSetData("c", new HttpContext(new HeaderWorkerRequest(listenerContext.Request)));
                await pipeline.Invoke(new OwinContext(request, response));
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                response.StatusCode = 500;
            }

            var output = listenerContext.Response;
            try
            {
                output.StatusCode = response.StatusCode;
                if (!string.IsNullOrEmpty(response.ReasonPhrase))
                    output.StatusDescription = response.ReasonPhrase;
                foreach (var header in response.Headers)
                {
                    // The pipeline's Content-Length is dropped because ContentLength64 is set
                    // below from the length of the buffered body.
                    if (string.Equals(header.Key, "Content-Length", StringComparison.OrdinalIgnoreCase))
                        continue;
                    foreach (var value in header.Value)
                        output.Headers.Add(header.Key, value);
                }
                output.ContentLength64 = body.Length;
                body.Position = 0;
                await body.CopyToAsync(output.OutputStream);
            }
            finally
            {
                output.Close();
            }
        }

        /// <summary>
        /// The request as ASP.NET sees it through HttpContext.Current: path, query and headers.
        /// </summary>
        private class HeaderWorkerRequest : SimpleWorkerRequest
        {
            private readonly HttpListenerRequest request;

            public HeaderWorkerRequest(HttpListenerRequest request)
                : base("/", AppDomain.CurrentDomain.BaseDirectory, request.Url.AbsolutePath.TrimStart('/'), request.Url.Query.TrimStart('?'), TextWriter.Null)
            {
                this.request = request;
            }

            public override string GetHttpVerbName() => request.HttpMethod;

            public override string GetKnownRequestHeader(int index) => request.Headers[GetKnownRequestHeaderName(index)];

            public override string GetUnknownRequestHeader(string name) => request.Headers[name];

            public override string[][] GetUnknownRequestHeaders()
                => request.Headers.AllKeys.Where(k => GetKnownRequestHeaderIndex(k) < 0).Select(k => new[] { k, request.Headers[k] }).ToArray();
        }
    }
}
