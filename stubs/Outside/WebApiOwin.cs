// Stand-in for Microsoft.AspNet.WebApi.Owin (not served here): runs Web API as the last OWIN step.
using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using Microsoft.Owin;

namespace Owin
{
    public static class WebApiAppBuilderExtensions
    {
        public static IAppBuilder UseWebApi(this IAppBuilder app, HttpConfiguration configuration)
        {
            return app.Use(typeof(HttpMessageHandlerMiddleware), new HttpServer(configuration));
        }
    }

    /// <summary>
    /// Turns the OWIN request into an HttpRequestMessage, runs it through the handler and writes
    /// the answer back.
    /// </summary>
    internal class HttpMessageHandlerMiddleware : OwinMiddleware
    {
        private readonly HttpMessageInvoker invoker;

        public HttpMessageHandlerMiddleware(OwinMiddleware next, HttpMessageHandler handler) : base(next)
        {
            invoker = new HttpMessageInvoker(handler, false);
        }

        public override async Task Invoke(IOwinContext context)
        {
            // As under a real host, a request always has content, empty when it has no body.
            var request = new HttpRequestMessage(new HttpMethod(context.Request.Method), context.Request.Uri)
            {
                Content = new StreamContent(context.Request.Body ?? System.IO.Stream.Null)
            };
            foreach (var header in context.Request.Headers)
            {
                if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value))
                    request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }

            using (var response = await invoker.SendAsync(request, CancellationToken.None))
            {
                context.Response.StatusCode = (int)response.StatusCode;
                context.Response.ReasonPhrase = response.ReasonPhrase;
                foreach (var header in response.Headers)
                    context.Response.Headers[header.Key] = header.Value.ToArray();
                if (response.Content != null)
                {
                    foreach (var header in response.Content.Headers)
                        context.Response.Headers[header.Key] = header.Value.ToArray();
                    await response.Content.CopyToAsync(context.Response.Body);
                }
            }
        }
    }
}
