/*
 * OWIN middleware that gives each request a RequestContext, which other code reads through the
 * static CurrentRequest.
 */
using Microsoft.Owin;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace NortaVio.DSS.Common.Utils.Middleware
{
    internal class RequestContextMiddleware : OwinMiddleware
    {
        /// <summary>
        /// AsyncLocal keeps one value per async flow, so concurrent requests see separate contexts;
        /// outside such a flow CurrentRequest is null.
        /// </summary>
        private static readonly AsyncLocal<RequestContext> RequestContextStorage = new AsyncLocal<RequestContext>();

        public RequestContextMiddleware(OwinMiddleware next)
            : base(next) 
        { }

        public static RequestContext CurrentRequest
        {
            get
            {
                return RequestContextStorage.Value;
            }
        }

        public override async Task Invoke(IOwinContext context)
        {
            string[] headerVal;
            // The id comes from the CPDSS-CONTEXTID header, using only its first value, or else
            // from a new GUID string.
            if (!context.Request.Headers.TryGetValue("CPDSS-CONTEXTID", out headerVal))
            { 
                RequestContextStorage.Value = new RequestContext(Guid.NewGuid().ToString());
            }
            else
            {
                RequestContextStorage.Value = new RequestContext(headerVal[0]);
            }

            // The context is set before Next runs, so later middleware and controllers see it.
            await Next.Invoke(context);
        }
    }
}
