/*
 * Calls the document store's REST endpoints through RestDssClient. Uploads go as multipart form
 * data, metadata comes back as JSON, and content and previews come back as raw streams. For
 * previews and page ranges, Header lifts one response header into StreamWithHash or
 * StreamWithPageCount next to the body stream.
 */
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using NortaVio.DSS.Common.Clients.Rest;
using NortaVio.DSS.Common.Utils.Middleware;
using NortaVio.DSS.DocumentStore.WebApi.Common;
using NortaVio.DSS.DocumentStore.WebApi.Documents.Models;

namespace NortaVio.DSS.DocumentStore.Client
{
    /// <summary>
    /// Поток с хэшем его содержимого (заголовок ответа X-Content-Hash).
    /// </summary>
    public class StreamWithHash
    {
        public Stream Stream { get; set; }

        public string Hash { get; set; }
    }

    /// <summary>
    /// Страницы преобразованного документа и их общее число (заголовок X-Page-Count).
    /// </summary>
    public class StreamWithPageCount
    {
        public Stream Stream { get; set; }

        public int PageCount { get; set; }
    }

    /// <summary>
    /// Клиент хранилища документов (базовый адрес - адрес хранилища).
    /// </summary>
    public class DocumentStoreClient : RestDssClient
    {
        public DocumentStoreClient(string apiBaseAddress, RequestContext contextId, string accessToken = null)
            : base(apiBaseAddress, contextId, accessToken)
        {
        }

        /// <summary>
        /// POST api/documents, multipart: часть "info" - JSON {Name, Temporary, ExternalId,
        /// SnippetTemplate, DocumentTemplate}, часть "content" - содержимое.
        /// </summary>
        public Task<PostDocumentResult> PostDocumentAsync(Stream content, string documentInfo, bool temporary, string externalId, AdditionalDocumentInfo additionalInfo)
        {
            // Anonymous-object property names become the JSON keys. The last two take their names,
            // SnippetTemplate and DocumentTemplate, from the member access. When additionalInfo is
            // null, both are serialized as null.
            var info = JsonConvert.SerializeObject(new
            {
                Name = documentInfo,
                Temporary = temporary,
                ExternalId = externalId,
                additionalInfo?.SnippetTemplate,
                additionalInfo?.DocumentTemplate
            });
            // The "content" part also gets the file name "content". StreamContent reads the
            // caller's stream only when the request body is sent, so the stream must stay open
            // until the returned task finishes.
            var form = new MultipartFormDataContent
            {
                { new StringContent(info), "info" },
                { new StreamContent(content), "content", "content" }
            };
            return ApiPostAsync<PostDocumentResult>("api/documents", form);
        }

        /// <summary>GET api/documents/{id}</summary>
        public Task<DocumentInfo> GetDocumentInfoAsync(string id)
            => ApiGetAsync<DocumentInfo>($"api/documents/{id}");

        /// <summary>GET api/documents/{id}/content: исходное содержимое.</summary>
        public async Task<Stream> GetDocumentContent(string id)
            => await (await ApiGetAsync($"api/documents/{id}/content")).Content.ReadAsStreamAsync();

        /// <summary>GET api/documents/{id}/preview/{format}: представление и его хэш.</summary>
        public async Task<StreamWithHash> GetDocumentPreviewAsync(string id, PreviewFormat format)
        {
            // The PreviewFormat value goes into the path by its enum name.
            var response = await ApiGetAsync($"api/documents/{id}/preview/{format}");
            return new StreamWithHash { Stream = await response.Content.ReadAsStreamAsync(), Hash = Header(response, "X-Content-Hash") };
        }

        /// <summary>GET api/documents/{id}/converted: преобразованное содержимое целиком.</summary>
        public async Task<Stream> GetConvertedDocumentContent(string id)
            => await (await ApiGetAsync($"api/documents/{id}/converted")).Content.ReadAsStreamAsync();

        /// <summary>GET api/documents/{id}/converted?first=&amp;count=: страницы с first (с 1).</summary>
        public async Task<StreamWithPageCount> GetConvertedDocumentPagesContent(string id, int first, int count)
        {
            var response = await ApiGetAsync($"api/documents/{id}/converted?first={first}&count={count}");
            // A missing X-Page-Count header gives 0, while a non-numeric one makes int.Parse throw
            // FormatException.
            return new StreamWithPageCount { Stream = await response.Content.ReadAsStreamAsync(), PageCount = int.Parse(Header(response, "X-Page-Count") ?? "0") };
        }

        /// <summary>
        /// Looks only at response headers, not content headers, and takes the first value when
        /// there are several. An absent header gives null.
        /// </summary>
        private static string Header(HttpResponseMessage response, string name)
            => response.Headers.TryGetValues(name, out var values) ? values.FirstOrDefault() : null;
    }
}
