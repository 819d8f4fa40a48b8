/*
 * Reads per-principal data from a claims identity: access tokens by resource, and the identity
 * name as a key id. Both return null when the principal is null or its identity is not a
 * ClaimsIdentity.
 */
using System.Security.Claims;
using System.Security.Principal;

namespace NortaVio.DSS.MyDss.ApiGateway.Extensions
{
    public static class PrincipalExtensions
    {
        public static string GetAccessTokenForResource(this IPrincipal principal, string resource)
        {
            var claimsIdentity = principal?.Identity as ClaimsIdentity;

            if (claimsIdentity == null)
                return null;

            var context = claimsIdentity.BootstrapContext;

            // Tokens are expected in BootstrapContext as a string dictionary keyed by resource
            // identifiers such as IdpResource; any other context type, or a missing key, gives
            // null.
            if (context is System.Collections.Generic.IDictionary<string, string> contextDictionary)
            {
                if (!contextDictionary.TryGetValue(resource, out var accessToken))
                {
                    return null;
                }
                else
                {
                    return accessToken;
                }
            }
            else
            {
                return null;
            }
        }

        public static string GetKeyId(this IPrincipal principal)
        {
            var claimsIdentity = principal?.Identity as ClaimsIdentity;

            if (claimsIdentity == null)
                return null;

            return claimsIdentity.Name;
        }
    }
}
