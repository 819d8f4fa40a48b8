/*
 * Wraps two POST calls to a REST service; each reply is a MyDssKinit whose QRCodeData string holds
 * JSON, which the method parses into the QR-code model it returns.
 */
using NortaVio.DSS.Common.Clients.Rest;
using NortaVio.DSS.Common.UserManagementService.QRCode;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using TransactionsWebApp.Clients.Models.Ums;

namespace NortaVio.DSS.Test.MyDssSdkClient.Clients
{
    class TtsClient : RestDssClient
    {
        internal TtsClient(string serviceUrl) : base(serviceUrl)
        {
        }

        internal async Task<QRCodeKInit> GetKInit(string username, string phone)
        {
            // The query stays empty when phone is null or empty, so the URL then has no query
            // string at all; "+1" would be sent as "%2B1".
            string qs = "";
            if (!string.IsNullOrEmpty(phone))
            {
                // The phone number is escaped, so a plus sign is not read as a space.
                qs = "?phoneNumber=" + Uri.EscapeDataString(phone);
            }
            var kinit = await this.ApiPostAsync<MyDssKinit>("users/kinit/" + username + qs, null);
            return JsonConvert.DeserializeObject<QRCodeKInit>(kinit.QRCodeData);
        }

        internal async Task<QRCodeVerificaton> GetNonce(string kid)
        {
            // Same flow as GetKInit, but the path is keyed by kid, no body is sent, and the reply
            // is parsed as QRCodeVerificaton.
            var kinit = await this.ApiPostAsync<MyDssKinit>("users/nonce/" + kid, null);
            return JsonConvert.DeserializeObject<QRCodeVerificaton>(kinit.QRCodeData);
        }
    }
}
