/*
 * Base class for DSS REST clients. Each verb helper builds the absolute address and sends through
 * one shared HttpClient, which carries the optional Bearer and context-id headers. The response
 * then goes to EnsureSuccessStatusCode, which logs it first and then turns any failure status into
 * a client exception. The typed GET and POST overloads reuse these helpers and deserialize the
 * body from JSON. Subclasses may override the verb helpers or the error mapping.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using NortaVio.DSS.Common.Utils.Middleware;

namespace NortaVio.DSS.Common.Clients.Rest
{
    /// <summary>
    /// Базовый REST-клиент сервисов DSS: адрес запроса - базовый адрес и локальный путь, соединённые
    /// текстом через один "/"; тело - JSON; маркер доступа - Bearer. Каждый ответ проходит через
    /// EnsureSuccessStatusCode.
    /// </summary>
    public class RestDssClient : IDisposable
    {
        private readonly string apiBaseAddress;

        public RestDssClient(string apiBaseAddress, RequestContext contextId = null, string accessToken = null)
        {
            // The base address is required; a null throws at construction rather than at the first
            // request.
            this.apiBaseAddress = apiBaseAddress ?? throw new ArgumentNullException(nameof(apiBaseAddress));
            HttpClient = new HttpClient();
            // These headers go on DefaultRequestHeaders, so every request from this instance sends
            // them.
            if (!string.IsNullOrEmpty(accessToken))
                HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            if (contextId != null)
                HttpClient.DefaultRequestHeaders.Add("CPDSS-CONTEXTID", contextId.Id);
        }

        protected HttpClient HttpClient { get; }

        /// <summary>
        /// Файл, в который дописываются ответы сервиса; без него ответы не пишутся.
        /// </summary>
        public string LogFile { get; set; }

        protected string GetUri(string localUri)
        {
            // The join always has exactly one slash: base "a/api/" with "/users" gives
            // "a/api/users", and a null local path gives "a/api/".
            return apiBaseAddress.TrimEnd('/') + "/" + (localUri ?? string.Empty).TrimStart('/');
        }

        protected virtual async Task<HttpResponseMessage> ApiGetAsync(string localUri)
        {
            var response = await HttpClient.GetAsync(GetUri(localUri));
            EnsureSuccessStatusCode(response, localUri);
            return response;
        }

        protected virtual async Task<HttpResponseMessage> ApiPostAsync(string localUri, object postContent)
        {
            var response = await HttpClient.PostAsync(GetUri(localUri), CreateHttpOrStringContent(postContent));
            EnsureSuccessStatusCode(response, localUri);
            return response;
        }

        protected virtual async Task<HttpResponseMessage> ApiPatchAsync(string localUri, object patchContent)
        {
            // No PATCH shortcut is used, so the request is built by hand with the PATCH method and
            // sent through SendAsync.
            var request = new HttpRequestMessage(new HttpMethod("PATCH"), GetUri(localUri)) { Content = CreateHttpOrStringContent(patchContent) };
            var response = await HttpClient.SendAsync(request);
            EnsureSuccessStatusCode(response, localUri);
            return response;
        }

        protected virtual async Task<HttpResponseMessage> ApiDeleteAsync(string localUri)
        {
            var response = await HttpClient.DeleteAsync(GetUri(localUri));
            EnsureSuccessStatusCode(response, localUri);
            return response;
        }

        protected async Task<T> ApiGetAsync<T>(string localUri)
        {
            // An empty response body yields default(T), which is null for reference types, instead
            // of a JSON error.
            return await ReadAsAsync<T>(await ApiGetAsync(localUri));
        }

        protected async Task<T> ApiPostAsync<T>(string localUri, object postContent)
        {
            return await ReadAsAsync<T>(await ApiPostAsync(localUri, postContent));
        }

        /// <summary>
        /// Тело запроса: HttpContent передаётся как есть, null - пустое тело, остальное - JSON.
        /// </summary>
        protected HttpContent CreateHttpOrStringContent(object content)
        {
            if (content is HttpContent httpContent)
                return httpContent;
            // A null content still sends a body: an empty string typed as application/json.
            return new StringContent(content == null ? string.Empty : JsonConvert.SerializeObject(content), Encoding.UTF8, "application/json");
        }

        /// <summary>
        /// Бросает исключение клиента для неуспешного ответа: 404 - DssClientNotFoundException,
        /// 400 - DssClientBadRequestException, иначе DssClientException.
        /// </summary>
        protected virtual void EnsureSuccessStatusCode(HttpResponseMessage response, string localUri)
        {
            // Logging happens before the status check, so failed responses are written to the log
            // file too.
            LogResponse(response);
            if (response.IsSuccessStatusCode)
                return;

            // The body is read synchronously. A non-empty body becomes the exception message;
            // otherwise the message is built from the status, the reason and the local path, e.g.
            // "500 Internal Server Error: /users".
            string message = response.Content?.ReadAsStringAsync().GetAwaiter().GetResult();
            if (string.IsNullOrEmpty(message))
                message = $"{(int)response.StatusCode} {response.ReasonPhrase}: {localUri}";
            // Callers can catch the 404 and 400 exceptions separately; all other failure codes
            // throw DssClientException.
            switch (response.StatusCode)
            {
                case System.Net.HttpStatusCode.NotFound:
                    throw new DssClientNotFoundException(message);
                case System.Net.HttpStatusCode.BadRequest:
                    throw new DssClientBadRequestException(message);
                default:
                    throw new DssClientException(message);
            }
        }

        protected void LogResponse(HttpResponseMessage response)
        {
            // Nothing is written while LogFile is null or empty.
            if (string.IsNullOrEmpty(LogFile) || response == null)
                return;

            // Each response gets one header line (local time in round-trip format, method, URI and
            // status), followed by the body text when there is content.
            var text = new StringBuilder()
                .AppendLine($"{DateTime.Now:O} {response.RequestMessage?.Method} {response.RequestMessage?.RequestUri} -> {(int)response.StatusCode} {response.ReasonPhrase}");
            if (response.Content != null)
                text.AppendLine(response.Content.ReadAsStringAsync().GetAwaiter().GetResult());
            // AppendAllText creates the file if it is absent. I/O errors are not caught here, so
            // they reach the caller of the request.
            File.AppendAllText(LogFile, text.ToString());
        }

        private static async Task<T> ReadAsAsync<T>(HttpResponseMessage response)
        {
            var text = await response.Content.ReadAsStringAsync();
            return string.IsNullOrEmpty(text) ? default(T) : JsonConvert.DeserializeObject<T>(text);
        }

        public void Dispose()
        {
            HttpClient.Dispose();
        }
    }
}
