/*
 * Authenticates a Web API action as a service by requesting an OAuth client-credentials token from
 * the identity provider and wrapping it in a ClaimsPrincipal. AuthenticateAsync first clears the
 * principal, then posts the token request with Basic client credentials cached on the attribute
 * instance. On failure it sets ErrorResult with an error code taken from the JSON body when there
 * is one. On success GetResources picks the resource server URNs, each mapped to the same token in
 * the identity's BootstrapContext. ConfigurationManager, Context and Logger are dereferenced
 * without checks, so they must be set before AuthenticateAsync runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http.Filters;
using NortaVio.DSS.Common.Utils.Middleware;
using NortaVio.DSS.MyDss.ApiGateway.Authentication;
using NortaVio.DSS.MyDss.ApiGateway.Configuration;
using NortaVio.DSS.MyDss.ApiGateway.Diagnostics.Interfaces;
using NortaVio.DSS.MyDss.ApiGateway.Properties;
using Newtonsoft.Json.Linq;

namespace NortaVio.DSS.MyDss.ApiGateway.Infrastructure
{
    /// <summary>
    /// Applies to action methods only; the resources passed here decide which resource servers
    /// receive the token.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class MdagServiceAuthenticateAttribute : Attribute, IAuthenticationFilter
    {
        /// <summary>
        /// Lower-cased enum names, so a member named Sign becomes "sign"; empty when the attribute
        /// is given no arguments.
        /// </summary>
        private readonly IList<string> resources;

        /// <summary>
        /// Built on the first AuthenticateAsync call and reused by every later call on this
        /// instance, so ClientId or ClientSecret changes after that call are not picked up.
        /// </summary>
        private string clientCredentials = null;

        public bool AllowMultiple { get; } = false;

        public MdagServiceAuthenticateAttribute(params MyDssResources[] resources)
        {
            this.resources = resources?.Select(r => r.ToString().ToLowerInvariant()).ToList() ?? new List<string>();
        }

        public MdagConfigurationManager ConfigurationManager { get; set; }

        public RequestContextAccessor Context { get; set; }

        public IMdagAuthenticationLogger<MdagServiceAuthenticateAttribute> Logger { get; set; }

        public async Task AuthenticateAsync(HttpAuthenticationContext context,
            CancellationToken cancellationToken)
        {
            Logger.MdagAuthenticationStart(Context.Current);

            // Cleared up front so every failure path returns with no principal, leaving only
            // ErrorResult set.
            context.Principal = null;

            if (clientCredentials == null)
            {
                // Joined as "id:secret" and Base64-encoded below, which is the credential format
                // of the HTTP Basic scheme.
                string clientCredentialsParam = $"{ConfigurationManager.ClientId}:{ConfigurationManager.ClientSecret}";
                clientCredentials =
                    Convert.ToBase64String(Encoding.UTF8.GetBytes(clientCredentialsParam));
            }

            var ctx = new Dictionary<string, string>();

            var requiredResources = GetResources();

            // A new client is created per call and disposed when the token exchange finishes.
            using (var httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Authorization =
                    new AuthenticationHeaderValue("Basic", clientCredentials);
                // Form-encoded body for the client-credentials grant, naming the configured
                // resource the token is requested for.
                var req =
                    new FormUrlEncodedContent(
                        new List<KeyValuePair<string, string>>
                        {
                            new KeyValuePair<string, string>(
                                "grant_type",
                                "client_credentials"),
                            new KeyValuePair<string, string>(
                                "resource",
                                ConfigurationManager.MdagResource)
                        });


                var res = await httpClient.PostAsync(
                    ConfigurationManager.IdpBaseAddress + "/oauth/token", req, cancellationToken);

                if (!res.IsSuccessStatusCode)
                {
                    string error = string.Empty;
                    // The body is read only for a 400 with a JSON media type; any other failure
                    // leaves error empty, so the code below falls back to "authentication_failed".
                    if (res.StatusCode == HttpStatusCode.BadRequest &&
                        res.Content?.Headers?.ContentType?.MediaType == "application/json")
                    {
                        error = await res.Content.ReadAsStringAsync();
                    }

                    Logger.MdagAuthenticationError(
                        Context.Current,
                        "AnonymousMyDSS",
                        "Service",
                        string.Empty,
                        "authentication_failed",
                        string.Format(
                            Properties.Resources.MdagAuthenticationTokenRequestFailedFrmt,
                            res.StatusCode,
                            res.ReasonPhrase,
                            error));

                    string errorCode = null;

                    // Pulls the OAuth "error" member out of the body, for example
                    // "invalid_client", so the client gets the identity provider's own code
                    // instead of the generic one.
                    if (!string.IsNullOrEmpty(error))
                    {
                        JObject errorObj = JObject.Parse(error);

                        if (errorObj.ContainsKey("error"))
                        {
                            errorCode = errorObj.GetValue("error").Value<string>();
                        }
                    }

                    context.ErrorResult = new AuthenticationFailureResult(
                        context.Request,
                        errorCode ?? "authentication_failed");

                    // Stop is logged with a null principal on both failure paths and with the new
                    // principal on success.
                    Logger.MdagAuthenticationStop(Context.Current, null);
                    return;
                }

                string resp = await res.Content.ReadAsStringAsync();
                JObject respObj = JObject.Parse(resp);

                string accessToken = respObj["access_token"].Value<string>();

                // A success status without a token is still treated as a failure, and the raw
                // response is logged in place of an error body.
                if (accessToken == null)
                {
                    Logger.MdagAuthenticationError(
                        Context.Current,
                        "AnonymousMyDSS",
                        "Service",
                        string.Empty,
                        "authentication_failed",
                        string.Format(
                            Properties.Resources.MdagAuthenticationTokenRequestFailedFrmt,
                            res.StatusCode,
                            res.ReasonPhrase,
                            resp));

                    context.ErrorResult = new AuthenticationFailureResult(
                        context.Request,
                        "authentication_failed");

                    Logger.MdagAuthenticationStop(Context.Current, null);
                    return;
                }

                // Every selected resource server URN maps to the one token, so downstream code can
                // look the token up by server.
                foreach (string resource in requiredResources)
                {
                    ctx.Add(resource, accessToken);
                }

                // No claims are added; the token map travels in BootstrapContext under the
                // authentication type shared with MdagAuthenticateAttribute.
                ClaimsIdentity identity = new ClaimsIdentity(
                    new List<Claim>(),
                    MdagAuthenticateAttribute.MdagAuthenticationType)
                {
                    BootstrapContext = ctx
                };

                context.Principal = new ClaimsPrincipal(identity);

                Logger.MdagAuthenticationStop(Context.Current, context.Principal);
            }
        }

        public Task ChallengeAsync(HttpAuthenticationChallengeContext context, CancellationToken cancellationToken)
        {
            var challenge = new AuthenticationHeaderValue(MdagAuthenticateAttribute.MyDssAuthenticationScheme);
            // Wraps whatever result the pipeline already produced, passing it the scheme-only
            // challenge header.
            context.Result = new AddChallengeOnUnauthorizedResult(challenge, context.Result);

            // No asynchronous work is needed, so an already completed task is returned.
            return Task.FromResult(0);
        }

        /// <summary>
        /// Turns the attribute's resource names into configured resource server URNs by
        /// case-insensitive prefix match.
        /// </summary>
        private IEnumerable<string> GetResources()
        {
            List<string> result = new List<string>();

            foreach (string s in resources)
            {
                // Prefix match: for resource "sign" the first server whose URN starts with
                // "urn:nortavio:dss:sign" wins, so it would also match
                // "urn:nortavio:dss:signature". Resources with no match are skipped.
                string resource = ConfigurationManager.AvailableResourceServers.FirstOrDefault(
                    r => r.StartsWith($"urn:nortavio:dss:{s}", StringComparison.OrdinalIgnoreCase));
                if (resource != null)
                {
                    result.Add(resource);
                }
            }

            // Fallback: when nothing matched, including an attribute with no arguments, the token
            // is mapped to all available resource servers.
            if (!result.Any())
            {
                result.AddRange(ConfigurationManager.AvailableResourceServers);
            }

            return result;
        }
    }
}
