/*
 * Upload request whose body arrives as ContentStream, together with the document metadata and
 * optional templates.
 */
using System.IO;
using System.Web;
using NortaVio.DSS.DocumentStore.WebApi.Documents.Infrastructure;
using NortaVio.DSS.MyDss.ApiGateway.Common.Dtos;

namespace NortaVio.DSS.MyDss.ApiGateway.Data.Dtos
{
    /// <summary>
    /// Входные данные для операции загрузки документа.
    /// </summary>
    public class UploadDataInput : MdagRequest, IStreamedContent
    {
        public string DocumentInfo { get; set; }

        /// <summary>
        /// If either template is set, DataManager forwards both to Document Store as additional
        /// info.
        /// </summary>
        public string SnippetTemplate { get; set; }
        public string PreviewTemplate { get; set; }

        public Stream ContentStream { get; set; }
    }
}
