/*
 * A preview stream plus the Content-Type and optional page count that the controller puts on the
 * response.
 */
using System.IO;

namespace NortaVio.DSS.MyDss.ApiGateway.Data.Dtos
{
    public class DownloadDataPreviewOutput
    {
        public Stream ContentStream { get; set; }

        public string MediaType { get; set; }

        public int? PageCount { get; set; }
    }
}
