using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using NortaVio.DSS.Common.Utils;
using NortaVio.DSS.DocumentStore.WebApi.Documents.Infrastructure;
using Newtonsoft.Json;

namespace NortaVio.DSS.MyDss.ApiGateway.Infrastructure
{
    /// <summary>
    /// Media type formatter that reads binary content with its parameters taken from a header.
    /// </summary>
    /// <seealso cref="System.Net.Http.Formatting.MediaTypeFormatter" />
    public class StreamContentMediaTypeFormatter : MediaTypeFormatter
    {
        /// <summary>
        /// Used both as the Content-Type parameter name and as the HTTP header name.
        /// </summary>
        private readonly string headerName;
        private readonly Type modelType;
        private HttpContext httpContext;

        private const string ApplicationOctetStringTypeString = "application/octet-stream";

        /// <summary>
        /// Заголовок параметров подписания
        /// </summary>
        public const string OperationParametersHeader = "CPDSS-OPERATION-PARAMS";

        /// <summary>
        /// Заголовок параметров транзакции
        /// </summary>
        public const string TransactionParametersHeader = "CPDSS-TRANSACTION-PARAMS";

        /// <summary>
        /// Initializes a new instance of the <see cref="StreamContentMediaTypeFormatter"/> class.
        /// </summary>
        /// <param name="headerName"></param>
        /// <param name="modelType"></param>
        public StreamContentMediaTypeFormatter(string headerName, Type modelType)
        {
            this.headerName = headerName;
            this.modelType = modelType;

            // Only application/octet-stream bodies select this formatter. Other media types go to
            // other formatters.
            SupportedMediaTypes.Add(new MediaTypeHeaderValue(ApplicationOctetStringTypeString));
        }

        /// <summary>
        /// Gets or sets the HTTP context.
        /// </summary>
        /// <value>
        /// The HTTP context.
        /// </value>
        public HttpContext HttpContext
        {
            // When nothing is assigned, this reads HttpContext.Current. That is set only under
            // System.Web hosting, and ReadBody's header fallback dereferences it.
            get => httpContext ?? HttpContext.Current;
            set => httpContext = value;
        }

        /// <summary>
        /// Определяет, можно ли читать объекты заданного типа.
        /// </summary>
        /// <param name="type">To.</param>
        /// <returns>true, если объект заданного типа можно читать, в противном случае false</returns>
        public override bool CanReadType(Type type)
        {
            // The direction is modelType-to-type. It is true for modelType and for any base type
            // or interface it has, so a parameter declared as IStreamedContent is readable too.
            return type.IsAssignableFrom(modelType);
        }

        /// <summary>
        /// Определяет, можно ли записывать объекты заданного типа.
        /// </summary>
        /// <param name="type">To.</param>
        /// <returns>true, если объект заданного типа можно записать, в противном случае false</returns>
        public override bool CanWriteType(Type type)
        {
            // Read-only formatter. Responses are never written through it.
            return false;
        }

        /// <summary>
        /// Читает асинхронно объект заданного типа из потока.
        /// </summary>
        /// <returns>
        /// Задача, которая представляет выполнение операции десериализации.
        /// </returns>
        /// <param name="type">Тип объекта, который подлежит чтению.</param>
        /// <param name="readStream">Поток, из которого читается объект.</param>
        /// <param name="content">Содержимое, для которого десериализуется содержимое.</param>
        /// <param name="formatterLogger">Ведение журнала ошибок.</param>
        public override Task<object> ReadFromStreamAsync(Type type, Stream readStream, HttpContent content, IFormatterLogger formatterLogger)
        {
            if (readStream == null)
            {
                throw new ArgumentNullException("readStream");
            }

            if (content == null)
            {
                throw new ArgumentNullException("content");
            }

            // The work is synchronous. The body stream is not consumed here but handed to the
            // model.
            return Task.FromResult(ReadModelContent(readStream, content, formatterLogger));
        }

        /// <summary>
        /// Extension point for transforming the formatter instance (typically the <see cref="T:System.Net.Http.Formatting.MediaTypeFormatter"/> instance per se) in a request specific manner. This can be useful
        ///             if the formatter instance itself provides state that needs to be request specific or if the type has subtypes that are determined by the headers in the request. If an instance is returned
        ///             by this method, then that instance is invoked instead of the original <see cref="T:System.Net.Http.Formatting.MediaTypeFormatter"/> instance for the request.
        /// </summary>
        /// <returns>
        /// The <see cref="T:System.Net.Http.Formatting.MediaTypeFormatter"/> instance to use for the request since the request specific state may have changed.
        /// </returns>
        /// <param name="type">Тип объекта для чтения.</param>
        /// <param name="request">Сообщение запроса для которого это форматирование обслуживает.</param>
        /// <param name="mediaType">
        /// Тип медиа выбран для текущего запроса. Это полезно в случае, когда тип класса может обрабатывать несколько типов носителей.
        /// </param>
        public override MediaTypeFormatter GetPerRequestFormatterInstance(Type type, HttpRequestMessage request, MediaTypeHeaderValue mediaType)
        {
            // Returns this shared instance, so any state set on it, such as HttpContext, is seen
            // by every request.
            return base.GetPerRequestFormatterInstance(type, request, mediaType);
        }

        /// <summary>
        /// Чтение контента
        /// </summary>
        /// <param name="readStream">Поток контента</param>
        /// <param name="content">Объект контент</param>
        /// <param name="logger">Логгер</param>
        protected virtual object ReadModelContent(Stream readStream, HttpContent content, IFormatterLogger logger)
        {
            // Null means no parameters were found or they did not deserialize to IStreamedContent.
            // The model is then null and the error is recorded under the key "document".
            var streamedContent = ReadBody(content, headerName, modelType);
            if (streamedContent == null)
            {
                logger.LogError("document", $"HTTP header {headerName} NOT FOUND OR MALFORMED");
                return null;
            }

            // Attached unread. The action has to consume it while the request is still alive.
            streamedContent.ContentStream = readStream;
            return streamedContent;
        }

        /// <summary>
        /// Чтение клиентсикх параметров из тела запроса
        /// </summary>
        /// <param name="content"></param>
        /// <param name="headerName"></param>
        /// <param name="modelType"></param>
        protected IStreamedContent ReadBody(HttpContent content, string headerName, Type modelType)
        {
            if (content == null)
            {
                return null;
            }

            string headerValue = null;
            // The Content-Type parameter wins over the header. For example,
            // "application/octet-stream; CPDSS-OPERATION-PARAMS=<value>" is used even if the
            // header is also sent.
            var contentType = content.Headers.ContentType;
            if (contentType != null)
            {
                // The parameter name is matched case-sensitively against the configured header
                // name.
                var headerValueNode = contentType.Parameters
                    ?.FirstOrDefault(hv => hv.Name == this.headerName);
                headerValue = headerValueNode?.Value;
            }

            // если нет типа параметра, берем из HttpContext
            if (headerValue == null)
            {
                // Returns null when the header is absent. When the header repeats, the values come
                // back joined by commas.
                headerValue = HttpContext.Request.Headers.Get(this.headerName);
            }

            // если тип параметра в теле и в заголовке отсутствует, возвращаем null
            if (headerValue == null)
            {
                return null;
            }

            // The value is base64url-encoded UTF-8 JSON. Invalid base64url or JSON gives null, as
            // a missing header does.
            try
            {
                var decodedJsonString = Encoding.UTF8.GetString(Base64Url.Decode(headerValue));
                // Yields null if the JSON is the literal null or the type does not implement
                // IStreamedContent.
                return JsonConvert.DeserializeObject(decodedJsonString, modelType) as IStreamedContent;
            }
            catch (Exception e) when (e is FormatException || e is JsonException)
            {
                return null;
            }
        }
    }
}
