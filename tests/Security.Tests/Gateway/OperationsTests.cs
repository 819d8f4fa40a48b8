/*
 * Tests pending signing operations end to end. SignDocumentCall uploads a document as a device,
 * asks the services' tts route to sign it for a user, and reads the new operation id from the QR
 * code data the route returns. The tests then list, confirm, decline or refuse those operations,
 * either through the emulator's enumop and sign commands or through MdagClient. They finish by
 * checking what is still pending. Each test registers its own users with NewUser.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using NortaVio.DSS.Common.Utils.Extensions;
using NortaVio.DSS.Identity.Services.Authentication.MyDssAuth;
using NortaVio.DSS.MyDss.ApiGateway.Operations.Dtos;
using NortaVio.DSS.Tests.Rest.MDAG;
using Xunit;

namespace Security.Tests.Gateway
{
    /// <summary>
    /// Operations through the started program: the STS stand-in over OperationManager, the
    /// transactions app's sign-document call and the sign server's signing.
    /// </summary>
    [Collection("gateway")]
    public class OperationsTests
    {
        private readonly GatewayFixture gateway;

        public OperationsTests(GatewayFixture gateway)
        {
            this.gateway = gateway;
        }


        /// <summary>
        /// The POST body is empty; only the user and document ids in the path drive the call.
        /// </summary>
        private async Task<string> SignDocumentCall(string userName, MdagClient.Device device)
        {
            var docId = (await gateway.Client(device).UploadDocumentAsync(new byte[] { 1, 2, 3 }, new { DocumentInfo = "contract.pdf", SnippetTemplate = "<i>{name}</i>" })).DocId;
            using (var http = new HttpClient())
            {
                var response = await http.PostAsync($"{GatewayFixture.ServicesUrl}tts/users/{userName}/documents/{docId}/sign", new StringContent(""));
                // QRCodeData holds JSON text inside the JSON reply, so it is parsed twice. A body
                // like {"QRCodeData":"{\"data\":{\"opId\":\"7\"}}"} gives "7".
                return (string)JObject.Parse((string)JObject.Parse(await response.Content.ReadAsStringAsync())["QRCodeData"])["data"]["opId"];
            }
        }

        [Fact]
        public async Task EnumopListsAndSignConfirmsDeclinesOrIsRefused()
        {
            var device = gateway.NewUser("enumop-user");
            var first = await SignDocumentCall("enumop-user", device);
            var second = await SignDocumentCall("enumop-user", device);
            // Three operations are pending, so sign without --opid must list "3 found" and ask for
            // an id rather than choose one.
            var third = await SignDocumentCall("enumop-user", device);

            // -v adds per-document detail, which is why the DocumentHash key appears in the
            // listing.
            var listed = gateway.Emulator("enumop", "--kid", device.Kid, "-v");
            Assert.Contains("ID:" + first + " Doc Count:1", listed);
            Assert.Contains("\"DocumentHash\"", listed);
            Assert.Contains("ID:" + first, gateway.Emulator("enumop", "--kid", device.Kid, "--opid", first));
            Assert.Contains("3 found. Specify operation ID with --opid", gateway.Emulator("sign", "--kid", device.Kid));

            // --invalid is refused with invalid_confirmation and leaves the second operation
            // pending. The first is signed and the third declined, so only the second remains in
            // the next listing.
            Assert.Contains("invalid_confirmation", gateway.Emulator("sign", "--kid", device.Kid, "--opid", second, "--invalid"));
            gateway.Emulator("sign", "--kid", device.Kid, "--opid", first);
            gateway.Emulator("sign", "--kid", device.Kid, "--opid", third, "--decline");

            var waiting = gateway.Emulator("enumop", "--kid", device.Kid);
            Assert.DoesNotContain(first, waiting);
            Assert.DoesNotContain(third, waiting);
            Assert.Contains(second, waiting);

            // With exactly one operation left, sign without --opid takes that operation, and the
            // following enumop then finds none.
            gateway.Emulator("sign", "--kid", device.Kid);
            Assert.Contains("Operation not found", gateway.Emulator("enumop", "--kid", device.Kid));
        }

        [Fact]
        public async Task SignAsyncSignsAnUploadedDocumentWithTheDefaultCertificate()
        {
            // cert: true runs getkey with --cert, so the user has a default certificate for
            // SignAsync to use when CertId is absent.
            var device = gateway.NewUser("signasync-user", cert: true);
            var client = gateway.Client(device);
            var docId = (await client.UploadDocumentAsync(new byte[] { 7, 7, 7 }, new { DocumentInfo = "order.txt" })).DocId;

            var signed = await client.SignAsync(new SignRequestInput { DocId = docId });

            // The signed copy's DocumentInfo is the original name with ".sig" appended. The
            // operation is no longer pending, and an unknown CertId makes SignAsync throw.
            Assert.Equal("order.txt.sig", (await client.DownloadDocumentAsync(signed.SignedDocId)).DocumentInfo);
            Assert.Empty((await client.GetOperationsAsync(new GetOperationsInput { OpId = signed.OpId })).Operations);
            await Assert.ThrowsAnyAsync<Exception>(() => client.SignAsync(new SignRequestInput { DocId = docId, CertId = "999" }));
        }

        [Fact]
        public async Task ConfirmOperationsInBothFormsAndOtherUsersOperationsStayHidden()
        {
            var device = gateway.NewUser("confirm-user");
            var client = gateway.Client(device);
            var opId = await SignDocumentCall("confirm-user", device);
            var other = await SignDocumentCall("confirm-user", device);

            var intruder = gateway.NewUser("intruder-user");
            // Another user's operation id gives an empty list, not an error.
            Assert.Empty((await gateway.Client(intruder).GetOperationsAsync(new GetOperationsInput { OpId = opId })).Operations);

            // The approval copies every field from the listed operation: its id, type, caption,
            // and each document's id, hash and snippet hash, plus the current Unix time.
            var operation = (await client.GetOperationsAsync(new GetOperationsInput { OpId = opId })).Operations.Single();
            await client.ConfirmOperationsAsync(new MyDssApprovedOperation
            {
                Id = opId,
                TimeStamp = DateTime.Now.ToUnixTime(),
                Type = operation.Description.Type,
                Caption = operation.Description.Caption,
                ConfirmedDocuments = operation.Documents.Select(d => new MyDssConfirmedDocument { Id = d.Id, Hash = d.DocumentHash, SnippetHash = d.SnippetHash }).ToList()
            });
            Assert.Empty((await client.GetOperationsAsync(new GetOperationsInput { OpId = opId })).Operations);

            // Document ids and hashes that do not match the pending operation are refused with
            // invalid_confirmation.
            var changed = await Assert.ThrowsAsync<MdagClientException>(() => client.ConfirmOperationsAsync(new MyDssApprovedOperation
            {
                Id = other,
                ConfirmedDocuments = new List<MyDssConfirmedDocument> { new MyDssConfirmedDocument { Id = "x", Hash = "y" } }
            }));
            Assert.Equal("invalid_confirmation", changed.ErrorCode);

            // A raw approval with a hand-filled 32-byte Hmac is refused the same way, and the
            // operation stays pending, as the Single check shows.
            var refused = await Assert.ThrowsAsync<MdagClientException>(() => client.ConfirmOperationsAsync(new ApproveRequestInput { ApprovedOperation = "{\"Id\":\"" + other + "\"}", Hmac = new byte[32] }));
            Assert.Equal("invalid_confirmation", refused.ErrorCode);
            Assert.Single((await client.GetOperationsAsync(new GetOperationsInput { OpId = other })).Operations);
        }
    }
}
