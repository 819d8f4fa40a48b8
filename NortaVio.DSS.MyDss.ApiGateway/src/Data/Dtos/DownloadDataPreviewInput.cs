/*
 * Preview request. Type must be exactly "printable" or "raw", and the paging fields are read only
 * for "raw".
 */
using NortaVio.DSS.DocumentStore.WebApi.Documents.Infrastructure;
using NortaVio.DSS.MyDss.ApiGateway.Common.Dtos;

namespace NortaVio.DSS.MyDss.ApiGateway.Data.Dtos
{
    public class DownloadDataPreviewInput : MdagRequest
    {
        public string DocId { get; set; }

        public string Type { get; set; }

        /// <summary>
        /// Zero requests the whole converted document.
        /// </summary>
        public int PageCount { get; set; }

        public int PageOffset { get; set; }
    }
}
