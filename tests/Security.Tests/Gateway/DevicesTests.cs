/*
 * Drives device registration, verification and refusal through the running gateway, mostly by
 * launching the emulator and reading what it prints. Some steps call MdagClient directly, using a
 * device read back from the emulator's saved key file. Kid pulls a key id out of emulator output,
 * and State looks up a device's state in an enumkey listing, so most assertions compare printed
 * text. All tests share one GatewayFixture through the "gateway" collection. Each test therefore
 * creates its own devices, and the one test that changes a service setting puts it back in a
 * finally block.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using NortaVio.DSS.MyDss.ApiGateway.Devices.Dtos;
using NortaVio.DSS.Tests.Rest.MDAG;
using Xunit;

namespace Security.Tests.Gateway
{
    /// <summary>
    /// Devices and policy through the started program: the emulator's commands and MdagClient.
    /// </summary>
    [Collection("gateway")]
    public class DevicesTests
    {
        /// <summary>
        /// Injected by xUnit from the "gateway" collection, so it is the same started system for
        /// every test class in that collection.
        /// </summary>
        private readonly GatewayFixture gateway;

        public DevicesTests(GatewayFixture gateway)
        {
            this.gateway = gateway;
        }

        /// <summary>
        /// Multiline lets ^ match at the start of any line, so the result is the first line-leading
        /// run of exactly 32 lowercase hex characters. It is an empty string when no line starts
        /// that way.
        /// </summary>
        private static string Kid(string output) => Regex.Match(output, "^[0-9a-f]{32}", RegexOptions.Multiline).Value;

        /// <summary>
        /// Runs enumkey and captures the word after "state:" on a line that contains the kid. '.'
        /// does not cross newlines, so kid and state must share a line. A line such as "&lt;kid&gt;
        /// ... state:Active" gives "Active"; an unlisted kid gives an empty string.
        /// </summary>
        private string State(string kid) => Regex.Match(gateway.Emulator("enumkey"), kid + ".* state:(\\w+)").Groups[1].Value;

        [Fact]
        public void GetkeyMakesAnActiveDeviceForTheUser()
        {
            gateway.Emulator("getkey", "--username", "getkey-user");

            // The listing must pair the login with the Active state, so getkey alone is expected
            // to leave an active device.
            Assert.Matches("login:getkey-user state:Active", gateway.Emulator("enumkey"));
        }

        [Fact]
        public async Task RegisteredDeviceIsConfirmedThenVerifiedWithANonce()
        {
            // A fresh GUID in the alias keeps this registration distinct from others made on the
            // shared fixture.
            var confirmed = gateway.Emulator("regdev", "--alias", "phone-" + Guid.NewGuid().ToString("N"));
            var kid = Kid(confirmed);
            // regdev confirms by default, yet the device stays NotVerified until verify runs. The
            // fixture starts the services with VerifyNonceRequired "true", which is why verify
            // reports "with Nonce".
            Assert.Contains("state:NotVerified", confirmed);

            Assert.Contains("with Nonce", gateway.Emulator("verify", "--kid", kid));
            Assert.Equal("Active", State(kid));
            // A second verify must report the device as already active rather than fail.
            Assert.Contains("Device already active.", gateway.Emulator("verify", "--kid", kid));

            // With --confirm false the emulator prints no state. The device is confirmed here
            // through MdagClient instead, and the reply still reports NotVerified.
            var unconfirmed = gateway.Emulator("regdev", "--confirm", "false");
            Assert.DoesNotContain("state:", unconfirmed);
            Assert.Equal("NotVerified", (await gateway.Client(gateway.Device(Kid(unconfirmed))).ConfirmDeviceAsync()).State);
        }

        [Fact]
        public void DeviceIsVerifiedWithoutANonceWhenTheServiceNeedsNone()
        {
            // The setting changes only around regdev and is restored in finally, even if regdev
            // throws, so the other tests keep the nonce requirement. Verify then runs after the
            // restore and still prints "without Nonce", so the test expects the choice to be fixed
            // when the device is registered.
            gateway.Services["VerifyNonceRequired"] = "false";
            string kid;
            try
            {
                kid = Kid(gateway.Emulator("regdev"));
            }
            finally
            {
                gateway.Services["VerifyNonceRequired"] = "true";
            }

            Assert.Contains("without Nonce", gateway.Emulator("verify", "--kid", kid));
            Assert.Equal("Active", State(kid));
        }

        [Fact]
        public void TamperedKeyFileIsRefused()
        {
            var kid = Kid(gateway.Emulator("regdev"));
            // The emulator keeps each device as JSON in Keys/<kid>.txt.
            var path = Path.Combine(gateway.EmulatorFolder, "Keys", kid + ".txt");
            var device = gateway.Device(kid);
            // ToArray copies the blob, so device.ConfirmKeyBlob keeps its original bytes and its
            // base64 text can still be found in the file and replaced. Flipping the low bit of
            // byte 40 needs a blob longer than 40 bytes.
            var blob = device.ConfirmKeyBlob.ToArray();
            blob[40] ^= 1;
            File.WriteAllText(path, File.ReadAllText(path).Replace(Convert.ToBase64String(device.ConfirmKeyBlob), Convert.ToBase64String(blob)));

            var output = gateway.Emulator("verify", "--kid", kid);

            // The changed key must make verify print an error and leave the device NotVerified.
            Assert.Contains("Error:", output);
            Assert.Equal("NotVerified", State(kid));
        }

        [Fact]
        public async Task PolicyIsReadWithServiceAuthentication()
        {
            // Client() builds MdagClient without a device, so the policy is fetched with no device
            // key.
            var policy = await gateway.Client().GetPolicyAsync();

            Assert.True(policy.SelfRegistrationEnabled);
            Assert.Equal(8, policy.ActivationCodeLength);
        }

        [Fact]
        public async Task DeviceRoutesListAddApproveRejectAndDelete()
        {
            var owner = gateway.NewUser("routes-user");
            var client = gateway.Client(owner);

            // No MdagClient method covers GET devices/{kid}, so the request is signed by hand with
            // the owner's auth key blob, and the reply must mention the kid.
            var byKid = await gateway.SignedAsync(HttpMethod.Get, "devices/" + owner.Kid, owner.AuthKeyBlob, owner);
            Assert.Contains(owner.Kid, await byKid.Content.ReadAsStringAsync());

            // A device added through a device-less client starts NotConfirmed and becomes Active
            // only after the owner approves it.
            var added = await gateway.Client().AddNewDeviceAsync(NewDevice(owner.Uid));
            Assert.Equal("NotConfirmed", (await gateway.Client(added).CheckNewDeviceStatusAsync()).State);
            await client.ApproveNewDeviceAsync(added.Kid);
            Assert.Equal("Active", (await gateway.Client(added).CheckNewDeviceStatusAsync()).State);

            var rejected = await gateway.Client().AddNewDeviceAsync(NewDevice(owner.Uid));
            await client.RejectNewDeviceAsync(rejected.Kid);
            // A rejected device is not dropped from the owner's list; it stays there in state
            // "Remove".
            Assert.Contains((await client.GetDevicesAsync()).Devices, d => d.Kid == rejected.Kid && d.State == "Remove");

            // Deletion is signed with the confirm key blob, not the auth blob used for the read.
            // The JSON body is built by hand around the kid, and afterwards the kid must be gone
            // from the list.
            var deleted = await gateway.SignedAsync(HttpMethod.Post, "devices/delete", owner.ConfirmKeyBlob, owner, "{\"Kid\":\"" + added.Kid + "\"}");
            Assert.Equal(HttpStatusCode.OK, deleted.StatusCode);
            Assert.DoesNotContain((await client.GetDevicesAsync()).Devices, d => d.Kid == added.Kid);
        }

        /// <summary>
        /// Each call draws a new GUID fingerprint, so two devices added for the same user differ.
        /// </summary>
        private static AddNewDeviceInput NewDevice(string uid) => new AddNewDeviceInput
        {
            Uid = uid,
            DeviceFingerprint = Guid.NewGuid().ToString(),
            DeviceName = "tablet",
            OsType = 1
        };

        [Fact]
        public async Task RefusalsCarryTheIdentityOrUmsError()
        {
            var kid = Kid(gateway.Emulator("regdev", "--confirm", "false"));
            var created = gateway.Device(kid);

            // A device that was registered but never confirmed cannot list devices; the refusal
            // must name invalid_key_state.
            var state = await Assert.ThrowsAnyAsync<Exception>(() => gateway.Client(created).GetDevicesAsync());
            Assert.Contains("invalid_key_state", state.Message);

            // The confirm key blob is passed in both key positions, so the confirm request is
            // signed with the wrong key and must be refused with invalid_hmac.
            var wrongKey = new MdagClient.Device(created.Dto, created.ClientPublicKey, created.ConfirmKeyBlob, created.ConfirmKeyBlob, created.DeviceFingerprint);
            var hmac = await Assert.ThrowsAnyAsync<Exception>(() => gateway.Client(wrongKey).ConfirmDeviceAsync());
            Assert.Contains("invalid_hmac", hmac.Message);

            await gateway.Client(created).ConfirmDeviceAsync();
            Assert.Contains("with Nonce", gateway.Emulator("verify", "--kid", kid));
            // After a real confirm and verify, a repeat confirm must fail as a typed
            // MdagClientException carrying 400 and key_already_confirmed, not only as a message.
            var again = await Assert.ThrowsAsync<MdagClientException>(() => gateway.Client(created).ConfirmDeviceAsync());
            Assert.Equal(HttpStatusCode.BadRequest, again.StatusCode);
            Assert.Equal("key_already_confirmed", again.ErrorCode);
        }
    }
}
