using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web.Http;
using NortaVio.DSS.MyDss.ApiGateway.Authentication;
using NortaVio.DSS.MyDss.ApiGateway.Common;
using NortaVio.DSS.MyDss.ApiGateway.Data.Dtos;
using NortaVio.DSS.MyDss.ApiGateway.Infrastructure;
using Microsoft.Web.Http;

namespace NortaVio.DSS.MyDss.ApiGateway.Data
{
    /// <summary>
    /// Контроллер доступа к API Document Store сервиса.
    /// </summary>
    [ApiVersion("1.0")]
    [ValidateModel]
    [StreamContentWithHeader("MDAG-UPLOAD", typeof(UploadDataInput))]
    public class DataController : MdagApiController
    {
        private readonly DataManager dataManager;

        public DataController(DataManager dataManager)
        {
            this.dataManager = dataManager;
        }

        /// <summary>
        /// Загрузка документа.
        /// </summary>
        /// <remarks>
        /// Запрос размещения документа в хранилище.
        /// После успешной отработки вернёт уникальный идентификатор записи. В случае ошибки, вернет код и сообщение ошибки.
        /// </remarks>
        /// <response code="500">InternalError || InvalidInput</response>
        [HttpPost]
        [Route("v{version:apiVersion}/data", Name = "v1-data-upload")]
        [MdagAuthenticate(MyDssResources.DocumentStore, KeyType = MyDssKeyTypes.Kauth, NoBody = true)]
        [MdagRequest]
        public async Task<IHttpActionResult> Upload(UploadDataInput input)
        {
            // The manager catches its own exceptions and reports failure through Succeeded, so no
            // exception handling is needed here.
            var result = await dataManager.UploadAsync(input);

            if (!result.Succeeded)
            {
                return CreateFaultResponse(result);
            }

            return Ok(result.Value);
        }



        /// <summary>
        /// Получение информации по документу.
        /// </summary>
        /// <remarks>
        /// Запрос на получение информации по документу.
        /// После успешной отработки вернёт информацию по документу. В случае ошибки, вернет код и сообщение ошибки.
        /// </remarks>
        /// <response code="500">InternalError || InvalidInput</response>
        [HttpGet]
        [Route("v{version:apiVersion}/data/{DocId}", Name = "v1-data-download")]
        [MdagAuthenticate(MyDssResources.DocumentStore, KeyType = MyDssKeyTypes.Kauth, NoBody = true)]
        [MdagRequest]
        public async Task<IHttpActionResult> Download([FromUri] DownloadDataInput input)
        {
            var result = await dataManager.DownloadInfoAsync(input);

            if (!result.Succeeded)
            {
                return CreateFaultResponse(result);
            }

            return Ok(result.Value);
        }

        /// <summary>
        /// Получение данных документа.
        /// </summary>
        /// <remarks>
        /// Запрос на получение данных из сервиса Document Store.
        /// После успешной отработки вернёт содержимое документа. В случае ошибки, вернет код и сообщение ошибки.
        /// </remarks>
        /// <response code="500">InternalError || InvalidInput</response>
        [HttpGet]
        [Route("v{version:apiVersion}/data/{DocId}/content", Name = "v1-data-content-download")]
        [MdagAuthenticate(MyDssResources.DocumentStore, KeyType = MyDssKeyTypes.Kauth, NoBody = true)]
        [MdagRequest]
        public async Task<HttpResponseMessage> Download([FromUri] DownloadDataContentInput input)
        {
            var result = await dataManager.DownloadContentAsync(input);

            if (!result.Succeeded)
            {
                // ExecuteAsync turns the fault result into a raw HttpResponseMessage, because this
                // action returns HttpResponseMessage rather than IHttpActionResult.
                return await CreateFaultResponse(result).ExecuteAsync(System.Threading.CancellationToken.None);
            }

            var response = new HttpResponseMessage(HttpStatusCode.OK);

            // The stream goes to StreamContent unread, so the body is copied to the client only
            // when the response is written.
            response.Content = new StreamContent(result.Value.ContentStream);
            // The content type is fixed to application/octet-stream here, whatever the stored
            // document's type is.
            response.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            return response;
        }

        /// <summary>
        /// Получение данных документа.
        /// </summary>
        /// <remarks>
        /// Запрос на получение данных из сервиса Document Store.
        /// После успешной отработки вернёт представление документа. В случае ошибки, вернет код и сообщение ошибки.
        /// </remarks>
        /// <response code="500">InternalError || InvalidInput</response>
        [HttpGet]
        [Route("v{version:apiVersion}/data/{DocId}/preview", Name = "v1-data-preview-download")]
        [MdagAuthenticate(MyDssResources.DocumentStore, KeyType = MyDssKeyTypes.Kauth, NoBody = true)]
        [MdagRequest]
        public async Task<HttpResponseMessage> DownloadPdf([FromUri] DownloadDataPreviewInput input)
        {
            var result = await dataManager.DownloadPdf(input);

            if (!result.Succeeded)
            {
                // Same conversion as in the raw content download, since this action also returns
                // HttpResponseMessage.
                return await CreateFaultResponse(result).ExecuteAsync(System.Threading.CancellationToken.None);
            }

            var response = new HttpResponseMessage(HttpStatusCode.OK);

            response.Content = new StreamContent(result.Value.ContentStream);
            // MediaType comes from the manager and is text/html when the printable preview could
            // not be fetched, so it cannot be hard-coded.
            response.Content.Headers.ContentType = new MediaTypeHeaderValue(result.Value.MediaType);

            // The page count header is set only for paged requests, since only they set PageCount.
            if (result.Value.PageCount.HasValue)
            {
                response.Content.Headers.Add("CPDSS-TotalPageCount", result.Value.PageCount.ToString());
            }

            return response;
        }
    }
}
