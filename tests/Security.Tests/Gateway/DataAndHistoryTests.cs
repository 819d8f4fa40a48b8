/*
 * Checks documents and history through the gateway. Documents are uploaded by the emulator and by
 * the client, and their content is read back. Their info, snippets, printable and raw previews,
 * and raw paging are checked, as is the user's paged event history. Direct reads are GETs signed
 * with the device's auth key blob; other calls go through MdagClient.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using NortaVio.DSS.Tests.Rest.MDAG;
using Xunit;

namespace Security.Tests.Gateway
{
    /// <summary>
    /// Documents and history through the started program: the document store and analytics
    /// stand-ins.
    /// </summary>
    [Collection("gateway")]
    public class DataAndHistoryTests
    {
        private readonly GatewayFixture gateway;

        public DataAndHistoryTests(GatewayFixture gateway)
        {
            this.gateway = gateway;
        }


        /// <summary>
        /// Returns the whole response so tests can check its body, status and headers.
        /// </summary>
        private Task<HttpResponseMessage> Get(MdagClient.Device device, string path)
            => gateway.SignedAsync(HttpMethod.Get, path, device.AuthKeyBlob, device);

        [Fact]
        public async Task LoaddocStoresTheFileWhoseContentComesBack()
        {
            var device = gateway.NewUser("loaddoc-user");
            // Uploads the emulator's own config file from its folder; the content route must
            // return exactly the same bytes.
            var path = System.IO.Path.Combine(gateway.EmulatorFolder, "MyDssSdkClient.exe.config");

            // loaddoc prints the new document id after "DocId:".
            var docId = Regex.Match(gateway.Emulator("loaddoc", "--kid", device.Kid, "--path", path), "DocId:(\\w+)").Groups[1].Value;

            var content = await Get(device, $"data/{docId}/content");
            Assert.Equal(System.IO.File.ReadAllBytes(path), await content.Content.ReadAsByteArrayAsync());
        }

        [Fact]
        public async Task DataRoutesServeInfoPreviewsAndPages()
        {
            var device = gateway.NewUser("data-user");
            var client = gateway.Client(device);
            var text = string.Join("\n", Enumerable.Range(1, 150).Select(i => "line " + i));
            var withTemplates = (await client.UploadDocumentAsync(Encoding.UTF8.GetBytes(text),
                new { DocumentInfo = "report.txt", SnippetTemplate = "<b>{name}</b>", PreviewTemplate = "<p>{name}, {size} bytes</p>" })).DocId;
            var bare = (await client.UploadDocumentAsync(Encoding.UTF8.GetBytes("plain"), new { DocumentInfo = "bare.txt" })).DocId;

            var info = await client.DownloadDocumentAsync(withTemplates);
            Assert.Equal("report.txt", info.DocumentInfo);
            Assert.Equal(text.Length, info.FileSize);
            Assert.Equal("<b>report.txt</b>", info.Snippet);
            Assert.NotNull(info.SnippetHash);
            var placeholder = await client.DownloadDocumentAsync(bare);
            // Without a snippet template, the snippet is the N/A div and no hash is given.
            Assert.Equal("<div>N/A</div>", placeholder.Snippet);
            Assert.Null(placeholder.SnippetHash);

            var printable = await Get(device, $"data/{withTemplates}/preview?Type=printable");
            Assert.Equal($"<p>report.txt, {text.Length} bytes</p>", await printable.Content.ReadAsStringAsync());
            var printableMissing = await Get(device, $"data/{bare}/preview?Type=printable");
            // A printable preview of a document with no preview template is still answered as
            // text/html.
            Assert.Equal("text/html", printableMissing.Content.Headers.ContentType.MediaType);

            var raw = await Get(device, $"data/{withTemplates}/preview?Type=raw");
            Assert.Equal(text, await raw.Content.ReadAsStringAsync());
            // An unpaged raw preview returns the whole text and no page count header.
            Assert.Null(PageCount(raw));
            var paged = await Get(device, $"data/{withTemplates}/preview?Type=raw&PageOffset=1&PageCount=1");
            Assert.Equal("3", PageCount(paged));
            Assert.StartsWith("line 61\n", await paged.Content.ReadAsStringAsync());

            // A preview request without Type is refused with 400.
            Assert.Equal(HttpStatusCode.BadRequest, (await Get(device, $"data/{withTemplates}/preview")).StatusCode);
        }

        /// <summary>
        /// Searches both the response headers and the content headers for the page count. Returns
        /// null when the header is absent and throws if it has more than one value.
        /// </summary>
        private static string PageCount(HttpResponseMessage response)
            => response.Headers.Concat(response.Content.Headers).Where(h => h.Key == "CPDSS-TotalPageCount").SelectMany(h => h.Value).SingleOrDefault();

        [Fact]
        public async Task HistoryListsTheUsersEventsNewestFirstInPages()
        {
            var device = gateway.NewUser("history-user");
            var client = gateway.Client(device);
            await client.UploadDocumentAsync(new byte[] { 1 }, new { DocumentInfo = "one.bin" });
            await client.UploadDocumentAsync(new byte[] { 2 }, new { DocumentInfo = "two.bin" });

            // A new user with two uploads has a TotalCount of 5. The newest record mentions
            // two.bin, and record ids run in descending order.
            var all = JObject.Parse(await (await Get(device, "history")).Content.ReadAsStringAsync());
            var records = all["Records"].ToArray();
            Assert.Equal(5, (int)all["TotalCount"]);
            Assert.Contains("two.bin", (string)records[0]["Text"]);
            Assert.Equal(records.Select(r => (int)r["Id"]).OrderByDescending(i => i), records.Select(r => (int)r["Id"]));

            var page = JObject.Parse(await (await Get(device, "history?Count=2")).Content.ReadAsStringAsync());
            Assert.Equal(2, page["Records"].Count());
            // The Bookmark from the first page of two is sent back to fetch the next two records,
            // which must be the third and fourth of the full list.
            var next = JObject.Parse(await (await Get(device, "history?Count=2&Bookmark=" + (int)page["Bookmark"])).Content.ReadAsStringAsync());
            Assert.Equal(records.Skip(2).Take(2).Select(r => (int)r["Id"]), next["Records"].Select(r => (int)r["Id"]));

            // Filtering by OperationCodes=20 cuts the TotalCount from 5 to 2.
            var uploads = JObject.Parse(await (await Get(device, "history?OperationCodes=20")).Content.ReadAsStringAsync());
            Assert.Equal(2, (int)uploads["TotalCount"]);
        }
    }
}
