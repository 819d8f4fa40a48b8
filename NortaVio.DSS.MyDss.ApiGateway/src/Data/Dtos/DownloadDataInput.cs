using System.Web;
using NortaVio.DSS.DocumentStore.WebApi.Documents.Infrastructure;
using NortaVio.DSS.MyDss.ApiGateway.Common.Dtos;

namespace NortaVio.DSS.MyDss.ApiGateway.Data.Dtos
{
    /// <summary>
    /// Входные данные для операции получения информации по документу.
    /// </summary>
    public class DownloadDataInput : MdagRequest
    {
        /// <summary>
        /// Taken from the route segment {DocId}.
        /// </summary>
        public string DocId { get; set; }
    }
}
