// Stand-in for Microsoft.Owin (not served here): the request context and middleware base that the
// gateway's middleware and the stand-in host use.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Microsoft.Owin
{
    /// <summary>
    /// The request, response and context keep their values in plain properties instead of
    /// Microsoft.Owin's OWIN environment dictionary, and OwinContext is built from a request and
    /// response pair rather than from that dictionary.
    /// </summary>
    public interface IOwinRequest
    {
        string Method { get; }

        Uri Uri { get; }

        IDictionary<string, string[]> Headers { get; }

        Stream Body { get; }
    }

    public interface IOwinResponse
    {
        int StatusCode { get; set; }

        string ReasonPhrase { get; set; }

        IDictionary<string, string[]> Headers { get; }

        Stream Body { get; }
    }

    public interface IOwinContext
    {
        IOwinRequest Request { get; }

        IOwinResponse Response { get; }
    }

    /// <summary>
    /// A pipeline step; Next is the step after it (null for the last one).
    /// </summary>
    public abstract class OwinMiddleware
    {
        protected OwinMiddleware(OwinMiddleware next)
        {
            Next = next;
        }

        protected OwinMiddleware Next { get; }

        public abstract Task Invoke(IOwinContext context);
    }

    public class OwinRequest : IOwinRequest
    {
        public string Method { get; set; }

        public Uri Uri { get; set; }

        public IDictionary<string, string[]> Headers { get; } = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);

        public Stream Body { get; set; }
    }

    public class OwinResponse : IOwinResponse
    {
        public int StatusCode { get; set; } = 200;

        public string ReasonPhrase { get; set; }

        public IDictionary<string, string[]> Headers { get; } = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);

        public Stream Body { get; set; }
    }

    public class OwinContext : IOwinContext
    {
        public OwinContext(IOwinRequest request, IOwinResponse response)
        {
            Request = request;
            Response = response;
        }

        public IOwinRequest Request { get; }

        public IOwinResponse Response { get; }
    }

    /// <summary>
    /// The host's application builder: Build chains the middleware added through Use.
    /// </summary>
    public class AppBuilder : global::Owin.IAppBuilder
    {
        private readonly List<Tuple<Type, object[]>> middleware = new List<Tuple<Type, object[]>>();

        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();

        public global::Owin.IAppBuilder Use(object middleware, params object[] args)
        {
            var type = middleware as Type;
            if (type == null || !typeof(OwinMiddleware).IsAssignableFrom(type))
                throw new ArgumentException("Ожидается тип OwinMiddleware.", nameof(middleware));
            this.middleware.Add(Tuple.Create(type, args));
            return this;
        }

        public OwinMiddleware Build()
        {
            // An empty builder gives null, and the last middleware gets a null Next, where
            // Microsoft.Owin's builder ends the chain with a 404 answer.
            OwinMiddleware next = null;
            for (int i = middleware.Count - 1; i >= 0; i--)
            {
                var args = new List<object> { next };
                args.AddRange(middleware[i].Item2);
                next = (OwinMiddleware)Activator.CreateInstance(middleware[i].Item1,
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic,
                    null, args.ToArray(), null);
            }
            return next;
        }
    }
}
