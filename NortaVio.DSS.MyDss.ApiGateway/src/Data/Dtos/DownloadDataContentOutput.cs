/*
 * Holds the Document Store content stream that DataController returns as the response body.
 */
using System.IO;

namespace NortaVio.DSS.MyDss.ApiGateway.Data.Dtos
{
    public class DownloadDataContentOutput
    {
        public Stream ContentStream { get; set; }
    }
}
