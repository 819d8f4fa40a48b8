// Part of the DssServices stand-in: a small HTTP router over HttpListener with JSON bodies.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;

namespace DssServices
{
    /// <summary>
    /// A request as the services see it: Path is relative to the service's base.
    /// </summary>
    public class Call
    {
        public string Method;
        public string Path;
        public NameValueCollection Query;
        public NameValueCollection Headers;
        public byte[] Body;
        public Match Match;

        public string Text => Encoding.UTF8.GetString(Body ?? new byte[0]);

        public T Json<T>() => Body == null || Body.Length == 0 ? default(T) : JsonConvert.DeserializeObject<T>(Text);

        public NameValueCollection Form => HttpUtility.ParseQueryString(Text);

        public string this[string group] => Uri.UnescapeDataString(Match.Groups[group].Value);
    }

    public class Reply
    {
        public int Status = 200;
        public string ContentType = "application/json";
        public byte[] Body = new byte[0];
        public Dictionary<string, string> Headers = new Dictionary<string, string>();

        public static Reply Json(object value, int status = 200)
            => new Reply { Status = status, Body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value)) };

        public static Reply Bytes(byte[] body, string contentType = "application/octet-stream")
            => new Reply { Body = body, ContentType = contentType };

        /// <summary>
        /// A service error in the form the gateway reads: {"Error": code, "ErrorDescription": text}.
        /// </summary>
        /// <summary>
        /// A transactions-app QR code: the JSON of data, as it is (QRCodeData) and in Base64 (QRCode).
        /// </summary>
        public static Reply QrCode(object data)
        {
            var json = JsonConvert.SerializeObject(data);
            return Json(new { QRCode = Convert.ToBase64String(Encoding.UTF8.GetBytes(json)), QRCodeData = json });
        }

        public static Reply Error(int status, string error, string description = null)
            => Json(new { Error = error, ErrorDescription = description ?? error }, status);
    }

    /// <summary>
    /// Thrown by a handler to answer with a service error.
    /// </summary>
    public class ReplyException : Exception
    {
        public ReplyException(Reply reply) : base(Encoding.UTF8.GetString(reply.Body))
        {
            Reply = reply;
        }

        public ReplyException(int status, string error, string description = null) : this(Reply.Error(status, error, description))
        {
        }

        public Reply Reply { get; }
    }

    public class Router
    {
        private readonly List<Tuple<string, Regex, Func<Call, Reply>>> routes = new List<Tuple<string, Regex, Func<Call, Reply>>>();

        /// <summary>
        /// pattern is a regular expression over the path after the base, without a leading "/".
        /// </summary>
        public void Add(string method, string pattern, Func<Call, Reply> handler)
        {
            routes.Add(Tuple.Create(method, new Regex("^" + pattern + "$", RegexOptions.IgnoreCase), handler));
        }

        public Reply Dispatch(Call call)
        {
            foreach (var route in routes)
            {
                var match = route.Item2.Match(call.Path);
                if (match.Success && route.Item1 == call.Method)
                {
                    call.Match = match;
                    try
                    {
                        return route.Item3(call);
                    }
                    catch (ReplyException e)
                    {
                        return e.Reply;
                    }
                }
            }
            return Reply.Error(404, "not_found", call.Method + " " + call.Path);
        }

        /// <summary>
        /// Serves the routers, each under its own path base ("idp", "tts", ...), until cancelled.
        /// </summary>
        public static async Task Serve(string url, IDictionary<string, Router> services, CancellationToken cancellation)
        {
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(url);
                listener.Start();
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
                        _ = Task.Run(() => Handle(context, services));
                    }
                }
            }
        }

        private static void Handle(HttpListenerContext context, IDictionary<string, Router> services)
        {
            Reply reply;
            try
            {
                var path = context.Request.Url.AbsolutePath.TrimStart('/');
                var slash = path.IndexOf('/');
                var service = slash < 0 ? path : path.Substring(0, slash);
                var body = new MemoryStream();
                context.Request.InputStream.CopyTo(body);
                var call = new Call
                {
                    Method = context.Request.HttpMethod,
                    Path = slash < 0 ? string.Empty : path.Substring(slash + 1),
                    Query = context.Request.QueryString,
                    Headers = context.Request.Headers,
                    Body = body.ToArray()
                };
                lock (services)
                    reply = services.TryGetValue(service, out var router) ? router.Dispatch(call) : Reply.Error(404, "not_found", service);
            }
            catch (Exception ex)
            {
                reply = Reply.Error(500, "internal_error", ex.Message);
            }

            if (reply.Status >= 400)
                Console.Error.WriteLine($"{context.Request.HttpMethod} {context.Request.Url.AbsolutePath} -> {reply.Status} {Encoding.UTF8.GetString(reply.Body)}");

            var response = context.Response;
            response.StatusCode = reply.Status;
            response.ContentType = reply.ContentType;
            foreach (var header in reply.Headers)
                response.Headers[header.Key] = header.Value;
            response.ContentLength64 = reply.Body.Length;
            response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
            response.Close();
        }
    }
}
