/*
 * Sends unauthenticated and badly authenticated requests through the shared gateway fixture. Each
 * failure must be a 401 with a reason phrase and a single myDSS challenge. A request for an API
 * version no controller declares must find no route at all.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Xunit;

namespace Security.Tests.Gateway
{
    /// <summary>
    /// The "gateway" collection supplies the one GatewayFixture that all gateway test classes
    /// share, and xUnit doesn't run tests of one collection in parallel.
    /// </summary>
    [Collection("gateway")]
    public class AuthenticationTests
    {
        private readonly GatewayFixture gateway;

        public AuthenticationTests(GatewayFixture gateway)
        {
            this.gateway = gateway;
        }

        [Theory]
        [InlineData(null, "credentials_missing")]
        [InlineData("Basic Z3c6cw==", "invalid_authentication_scheme")]
        [InlineData("myDSS only-a-kid", "invalid_credentials")]
        [InlineData("myDSS kid:not*base64", "invalid_credentials")]
        public async Task FailuresAnswer401WithReasonAndChallenge(string authorization, string reason)
        {
            // A null case sends no Authorization header at all. The other cases cover a wrong
            // scheme, a value without the expected separator, and a value whose part after the
            // colon is not base64.
            var headers = authorization == null ? null : new Dictionary<string, string> { { "Authorization", authorization } };

            var response = await gateway.SendAsync("GET", "v1.0/devices", headers);

            Assert.Equal(401, response.StatusCode);
            Assert.Equal(reason, response.ReasonPhrase);
            Assert.Equal(new[] { "myDSS" }, response.Headers["WWW-Authenticate"]);
        }

        [Fact]
        public async Task UnknownApiVersionFindsNoRoute()
        {
            // Version 2.0 matches no route, so the answer is 404 rather than the 401 that a
            // missing Authorization header would otherwise bring.
            var response = await gateway.SendAsync("GET", "v2.0/devices");

            Assert.Equal(404, response.StatusCode);
        }
    }
}
