// Stand-in for the DSS servers that the gateway calls, in one process on one address, each
// service under its own path base: /idp (identity: OAuth token, user self-service, policy),
// /tts (the transactions app), /signserver (CA policy, requests and certificates),
// /documentstore (documents and their previews) and /analytics (audit records). Settings come from App.config, each overridable as --Name value.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace DssServices
{
    public class Settings : Dictionary<string, string>
    {
        public Settings(string[] args) : base(StringComparer.OrdinalIgnoreCase)
        {
            foreach (var key in ConfigurationManager.AppSettings.AllKeys)
                this[key] = ConfigurationManager.AppSettings[key];
            for (int i = 0; i + 1 < args.Length; i += 2)
                this[args[i].TrimStart('-')] = args[i + 1];
        }

        public int Int(string name) => int.Parse(this[name]);

        public bool Bool(string name) => bool.Parse(this[name]);
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            var settings = new Settings(args);
            Console.WriteLine("DSS services on " + settings["Url"]);
            Start(settings, CancellationToken.None).GetAwaiter().GetResult();
            return 0;
        }

        /// <summary>
        /// Serves every service until cancelled.
        /// </summary>
        public static Task Start(Settings settings, CancellationToken cancellation)
        {
            var identity = new Identity(settings);
            var analytics = new Analytics(identity);
            identity.Analytics = analytics;
            var signServer = new SignServer(identity, analytics);
            var documentStore = new DocumentStore(identity, analytics);
            var sts = new Sts(settings, identity, documentStore, analytics);
            signServer.Sign(documentStore, sts);
            var services = new Dictionary<string, Router>(StringComparer.OrdinalIgnoreCase)
            {
                { "idp", identity.Idp },
                { "tts", identity.Tts },
                { "signserver", signServer.Router },
                { "documentstore", documentStore.Router },
                { "analytics", analytics.Router }
            };
            return Router.Serve(settings["Url"], services, cancellation);
        }
    }
}
