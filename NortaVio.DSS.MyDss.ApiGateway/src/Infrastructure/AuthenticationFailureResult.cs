/*
 * Builds the 401 Unauthorized response that MdagAuthenticateAttribute sets as its error result.
 * The response is linked to the failing request and carries an error code as its reason phrase.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;

namespace NortaVio.DSS.MyDss.ApiGateway.Infrastructure
{
    /// <summary>
    /// Analog "response" object from middleware authentication
    /// </summary>
    public class AuthenticationFailureResult : IHttpActionResult 
    {
        public AuthenticationFailureResult(HttpRequestMessage request, string reasonPhrase = null)
        {
            // A null request throws here, so Execute can rely on Request being set. A null reason
            // phrase is kept as it is.
            Request = request ?? throw new ArgumentNullException("request");
            ReasonPhrase = reasonPhrase;
        }

        public string ReasonPhrase { get; }

        public HttpRequestMessage Request { get; }

        public Task<HttpResponseMessage> ExecuteAsync(CancellationToken cancellationToken)
        {
            // The response is built synchronously and returned as an already completed task. The
            // cancellation token is not checked.
            return Task.FromResult(Execute());
        }

        private HttpResponseMessage Execute()
        {
            HttpResponseMessage response = new HttpResponseMessage(HttpStatusCode.Unauthorized)
            {
                RequestMessage = Request,
                ReasonPhrase = ReasonPhrase
            };
            return response;
        }
    }
}
