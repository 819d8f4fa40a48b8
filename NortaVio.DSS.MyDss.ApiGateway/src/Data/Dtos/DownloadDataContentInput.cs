/*
 * Request for a document's raw content. DocId is bound from the route URI.
 */
using NortaVio.DSS.DocumentStore.WebApi.Documents.Infrastructure;
using NortaVio.DSS.MyDss.ApiGateway.Common.Dtos;

namespace NortaVio.DSS.MyDss.ApiGateway.Data.Dtos
{
    public class DownloadDataContentInput : MdagRequest
    {
        public string DocId { get; set; }
    }
}
