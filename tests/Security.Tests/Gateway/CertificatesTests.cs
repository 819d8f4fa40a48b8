/*
 * Drives certificate work end to end through the gateway. Tests read the sign server's CA policy
 * and issue through the emulator command-line client. They also install certificates and take one
 * certificate through naming, default, hold, unhold, revoke and delete. Each test creates its own
 * user under a distinct login, so it sees only its own certificates although the fixture is
 * shared. Some routes go through MdagClient; others go as raw signed posts that choose the
 * device's confirm key blob or its auth key blob.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using NortaVio.DSS.Common.Service;
using NortaVio.DSS.MyDss.ApiGateway.Certificates.Dtos;
using NortaVio.DSS.Tests.Rest.MDAG;
using Xunit;

namespace Security.Tests.Gateway
{
    /// <summary>
    /// Certificates through the started program: the sign server stand-in over EnrollManager.
    /// </summary>
    [Collection("gateway")]
    public class CertificatesTests
    {
        private readonly GatewayFixture gateway;

        public CertificatesTests(GatewayFixture gateway)
        {
            this.gateway = gateway;
        }


        [Fact]
        public async Task SignServerPolicyListsTheCaWithItsTemplates()
        {
            // Expects exactly one CA policy, of type NortaVioCA, whose first template entry lists
            // at least one template, and exactly one processing template.
            var policy = await gateway.Client(gateway.NewUser("policy-user")).GetSignServerPolicyAsync();

            var ca = Assert.Single(policy.CaPolicies);
            Assert.Equal(DSSCAType.NortaVioCA, ca.CAType);
            Assert.NotEmpty(ca.EKUTemplates.First().Value);
            Assert.Single(policy.ProcessingTemplates);
        }

        [Fact]
        public void GetkeyWithCertIssuesTheDefaultCertificate()
        {
            // The emulator prints the issued certificate id after "certID ". The kid is taken from
            // the enumkey line that mentions this user's login.
            var output = gateway.Emulator("getkey", "--username", "cert-user", "--cert");
            var certId = Regex.Match(output, "certID (\\d+)").Groups[1].Value;
            var kid = Regex.Match(gateway.Emulator("enumkey"), "kid:(\\w+) .*login:cert-user ").Groups[1].Value;

            // The certificate issued by CA 1 must be listed as the default.
            Assert.Contains($"certId:{certId} caId:1 Default:True", gateway.Emulator("enumcerts", "--kid", kid));

            var plain = gateway.NewUser("no-cert-user");
            // A user with no certificates gets "Certificates not found" back from enumcerts.
            Assert.Contains("Certificates not found", gateway.Emulator("enumcerts", "--kid", plain.Kid));
        }

        /// <summary>
        /// Self-signed, subject CN=Two Units, OU=Sales, OU=Support.
        /// </summary>
        private const string TwoUnitsCertificate = "MIIBxDCCAWmgAwIBAgIUFagibyGRwXUbQdorXWYwDKufuqMwCgYIKoZIzj0EAwIwNjESMBAGA1UEAwwJVHdvIFVuaXRzMQ4wDAYDVQQLDAVTYWxlczEQMA4GA1UECwwHU3VwcG9ydDAgFw0yNjEyMTQwNjU0MDhaGA8yMTI2MTEyMDA2NTQwOFowNjESMBAGA1UEAwwJVHdvIFVuaXRzMQ4wDAYDVQQLDAVTYWxlczEQMA4GA1UECwwHU3VwcG9ydDBZMBMGByqGSM49AgEGCCqGSM49AwEHA0IABE57G54jnrYHPd3j9CV/zA4AVFvDza9nmIzQetavShWKNGmVhH+f1VsP90/b2WctS/oQQqIxQRLrobQCQk++nKOjUzBRMB0GA1UdDgQWBBRUututUukayyoaWew9EGxGUO4XGTAfBgNVHSMEGDAWgBRUututUukayyoaWew9EGxGUO4XGTAPBgNVHRMBAf8EBTADAQH/MAoGCCqGSM49BAMCA0kAMEYCIQC84lT5FIj4BCfjbdE7qbyalXqlnM6qX7Bwj6z2WkNaMQIhAP66AFUe9PALGZsQd6pHtIviztkvBBDmD1qjGuX5//aj";

        [Fact]
        public async Task ListingKeepsEveryValueOfARepeatedNameAttribute()
        {
            var client = gateway.Client(gateway.NewUser("two-units-user"));
            await client.InstallCertificateAsync(TwoUnitsCertificate);

            var installed = Assert.Single((await client.GetCertificatesAsync()).Certificates);
            Assert.Equal("Sales, Support", installed.Dn["2.5.4.11"]);
        }

        /// <summary>
        /// Serializes the body as JSON and posts it to certificates/ plus the route. It is signed
        /// with the confirm key blob by default, or with the auth key blob when confirmKey is
        /// false. Only the status code is returned, so refused requests show up as a code and don't
        /// throw.
        /// </summary>
        private async Task<HttpStatusCode> Post(MdagClient.Device device, string route, object body, bool confirmKey = true)
        {
            var json = Newtonsoft.Json.JsonConvert.SerializeObject(body);
            var response = await gateway.SignedAsync(HttpMethod.Post, "certificates/" + route, confirmKey ? device.ConfirmKeyBlob : device.AuthKeyBlob, device, json);
            return response.StatusCode;
        }

        /// <summary>
        /// Returns the user's installed certificate entry (type Crt) with the given Cid, or null.
        /// SingleOrDefault throws if two entries match.
        /// </summary>
        private static async Task<CertificateOutput> Certificate(MdagClient client, string cid)
            => (await client.GetCertificatesAsync()).Certificates.SingleOrDefault(c => c.Type == PkiObjectType.Crt && c.Cid == cid);

        [Fact]
        public async Task CertificateRoutesChangeTheUsersCertificates()
        {
            var device = gateway.NewUser("routes-cert-user");
            var client = gateway.Client(device);
            var policy = (await client.GetSignServerPolicyAsync()).CaPolicies.Single();
            // Each call requests a new certificate from the single CA, with CN "Routes User" and
            // the first template of the first EKU entry.
            Func<Task<CertificateOutput>> create = () => client.CreateRequestAsync(new CertificateRequestInput
            {
                CaId = policy.ID,
                Dn = new System.Collections.Generic.Dictionary<string, string> { { "2.5.4.3", "Routes User" } },
                Tid = policy.EKUTemplates.First().Value[0]
            });

            var first = await create();
            Assert.Equal("active", (await Certificate(client, first.Cid)).State);
            Assert.Equal("Routes User", (await Certificate(client, first.Cid)).Dn["2.5.4.3"]);

            // The friendly-name post is signed with the auth key, unlike the hold, unhold, revoke
            // and delete posts.
            Assert.Equal(HttpStatusCode.OK, await Post(device, "friendlyname", new { Cid = first.Cid, FriendlyName = "mine" }, false));
            await client.SetDefaultCertificateAsync(first.Cid);
            var named = await Certificate(client, first.Cid);
            Assert.Equal("mine", named.FriendlyName);
            Assert.True(named.IsDefault);

            var second = await create();
            // Hold takes the unhold time in Unix seconds, one day ahead here.
            Assert.Equal(HttpStatusCode.OK, await Post(device, "hold", new { Cid = second.Cid, UnholdDate = DateTimeOffset.UtcNow.AddDays(1).ToUnixTimeSeconds() }));
            Assert.Equal("hold", (await Certificate(client, second.Cid)).State);
            Assert.Equal(HttpStatusCode.OK, await Post(device, "unhold", new { Cid = second.Cid }));
            Assert.Equal("active", (await Certificate(client, second.Cid)).State);

            Assert.Equal(HttpStatusCode.OK, await Post(device, "revoke", new { Cid = second.Cid, Reason = (int)CertRevokeReasonEnum.KeyCompromise }));
            Assert.Equal("revoked", (await Certificate(client, second.Cid)).State);
            // Holding a certificate that is already revoked is refused with 400.
            Assert.Equal(HttpStatusCode.BadRequest, await Post(device, "hold", new { Cid = second.Cid, UnholdDate = 0 }));

            // Installing the first certificate's content again adds a Crt entry. That makes three:
            // the two issued certificates, the revoked one included, plus the installed copy.
            var crt = Convert.ToBase64String((await Certificate(client, first.Cid)).Content);
            await client.InstallCertificateAsync(crt);
            Assert.Equal(3, (await client.GetCertificatesAsync()).Certificates.Count(c => c.Type == PkiObjectType.Crt));
            // A client made without a device installs the same content through the external route.
            await gateway.Client().InstallCertificateExternalAsync(crt);

            // Deleting by Cid removes the certificate entry, and deleting by Rid removes the
            // request entry of the first certificate. A second delete of the same Cid is refused
            // with 400.
            Assert.Equal(HttpStatusCode.OK, await Post(device, "delete", new { Cid = second.Cid }));
            Assert.Null(await Certificate(client, second.Cid));
            var rid = (await client.GetCertificatesAsync()).Certificates.Single(c => c.Type == PkiObjectType.Req && c.Cid == first.Cid).Rid;
            Assert.Equal(HttpStatusCode.OK, await Post(device, "delete", new { Rid = rid }));
            Assert.DoesNotContain((await client.GetCertificatesAsync()).Certificates, c => c.Type == PkiObjectType.Req && c.Rid == rid);
            Assert.Equal(HttpStatusCode.BadRequest, await Post(device, "delete", new { Cid = second.Cid }));
        }
    }
}
