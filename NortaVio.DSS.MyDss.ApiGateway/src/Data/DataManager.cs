/*
 * Turns gateway requests into Document Store client calls and wraps each outcome in an MdagResult,
 * which DataController checks through Succeeded before it returns Value or a fault response. Each
 * public method gets a client for the request from GetDocumentStoreClient, makes one or two calls,
 * and maps the reply into an output DTO. An MdagResultException is re-typed with OfType to the
 * method's result type, and any other exception becomes InternalError carrying its message.
 * Content streams from DownloadContentAsync and DownloadPdf are returned unread; the controller
 * hands them on as the response body.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using NortaVio.DSS.DocumentStore.WebApi.Documents.Models;
using NortaVio.DSS.DocumentStore.Client;
using NortaVio.DSS.DocumentStore.WebApi.Common;
using NortaVio.DSS.MyDss.ApiGateway.Common;
using NortaVio.DSS.MyDss.ApiGateway.Configuration;
using NortaVio.DSS.MyDss.ApiGateway.Data.Dtos;

namespace NortaVio.DSS.MyDss.ApiGateway.Data
{
    /// <summary>
    /// Менеджер для выполнения операций с документами.
    /// </summary>
    public class DataManager : MdagManager
    {
        public DataManager(MdagConfigurationManager configurationManager) : base(configurationManager)
        {
        }

        /// <summary>
        /// Загрузка документа.
        /// </summary>
        /// <param name="input">Входные данные.</param>
        public async Task<MdagResult<UploadDataOutput>> UploadAsync(UploadDataInput input)
        {
            try
            {
                var client = GetDocumentStoreClient(input);

                // Stays null when neither template is given, so the store then gets no additional
                // info. One template is enough to send both, with the other as null.
                AdditionalDocumentInfo additionalInfo = null;

                if (input.SnippetTemplate != null || input.PreviewTemplate != null)
                    additionalInfo = new AdditionalDocumentInfo()
                    {
                        SnippetTemplate = input.SnippetTemplate,
                        DocumentTemplate = input.PreviewTemplate
                    };

                var result = await client.PostDocumentAsync(input.ContentStream, input.DocumentInfo, false, null, additionalInfo);

                // Only the new document's identifier goes back to the caller.
                return Succeeded(new UploadDataOutput() { DocId = result.DocumentId });
            }
            catch (MdagResultException e)
            {
                // A failure result raised lower down keeps its code and message and is only
                // re-typed to this method's output.
                return e.MdagResult.OfType<UploadDataOutput>();
            }
            catch (Exception e)
            {
                // Any other exception becomes InternalError with the exception message. The same
                // two catches close every method here.
                return new MdagResult<UploadDataOutput>(MdagErrorCodes.InternalError, e.Message);
            }

        }

        /// <summary>
        /// Получение информации по документу.
        /// </summary>
        /// <param name="input">Входные данные.</param>
        public async Task<MdagResult<DownloadDataOutput>> DownloadInfoAsync(DownloadDataInput input)
        {
            try
            {
                var client = GetDocumentStoreClient(input);
                // A failure here reaches the outer catches and fails the whole request, unlike the
                // preview fetch below.
                var docInfo = await client.GetDocumentInfoAsync(input.DocId);

                string snippetHtml;
                string snippetHash;

                // The preview is optional. Any exception while fetching or decoding it is
                // swallowed, so the info response still succeeds.
                try
                {
                    // Asks by the Id in the store's reply, not by the raw input DocId.
                    var streamWithHash = await client.GetDocumentPreviewAsync(docInfo.Id, PreviewFormat.UserFriendly);
                    using (var snippet = streamWithHash.Stream)
                    using (var temp = new MemoryStream())
                    {
                        // The whole preview is buffered in memory and decoded as UTF-8 text. Both
                        // streams are disposed when the using blocks end.
                        await snippet.CopyToAsync(temp);
                        snippetHtml = Encoding.UTF8.GetString(temp.ToArray());
                    }
                    snippetHash = streamWithHash.Hash;
                }
                catch
                {
                    // Placeholder markup with a null hash marks the preview as unavailable.
                    snippetHtml = "<div>N/A</div>";
                    snippetHash = null;
                }

                // Id echoes the requested DocId, and DocumentInfo takes the document's Name.
                return Succeeded(new DownloadDataOutput()
                {
                    Id = input.DocId,
                    DocumentInfo = docInfo.Name,
                    FileSize = docInfo.FileSize,
                    DocumentHash = docInfo.Hash,
                    Snippet = snippetHtml,
                    SnippetHash = snippetHash
                });
            }
            catch (MdagResultException e)
            {
                return e.MdagResult.OfType<DownloadDataOutput>();
            }
            catch (Exception e)
            {
                return new MdagResult<DownloadDataOutput>(MdagErrorCodes.InternalError, e.Message);
            }
        }
        
        /// <summary>
        /// Получение данных документа.
        /// </summary>
        /// <param name="input">Входные данные.</param>
        public async Task<MdagResult<DownloadDataContentOutput>> DownloadContentAsync(DownloadDataContentInput input)
        {
            try
            {
                var client = GetDocumentStoreClient(input);
                // The stream is returned unread. DataController wraps it in StreamContent, so the
                // HTTP response reads it.
                var content = await client.GetDocumentContent(input.DocId);

                return Succeeded(new DownloadDataContentOutput()
                {
                    ContentStream = content
                });
            }
            catch (MdagResultException e)
            {
                return e.MdagResult.OfType<DownloadDataContentOutput>();
            }
            catch (Exception e)
            {
                return new MdagResult<DownloadDataContentOutput>(MdagErrorCodes.InternalError, e.Message);
            }
        }

        /// <summary>
        /// Получение данных документа в формате PDF.
        /// </summary>
        /// <param name="input">Входные данные.</param>
        public async Task<MdagResult<DownloadDataPreviewOutput>> DownloadPdf(DownloadDataPreviewInput input)
        {
            try
            {
                // The comparison is case-sensitive: only exactly "printable" or "raw" pass. Null,
                // "" or "Raw" get IvalidInput before any client is created.
                if (input.Type == null || (input.Type != "printable" && input.Type != "raw"))
                {
                    return NotValid<DownloadDataPreviewOutput>(MdagErrorCodes.IvalidInput,
                        "Параметр [Type] не задан.");
                }

                var client = GetDocumentStoreClient(input);
                if (input.Type == "printable")
                {
                    try
                    {
                        // The printable path fetches a preview in the Printable format, not the
                        // converted document, and never sets a page count.
                        var streamWithHash = await client.GetDocumentPreviewAsync(input.DocId, PreviewFormat.Printable);

                        return Succeeded(new DownloadDataPreviewOutput()
                        {
                            ContentStream = streamWithHash.Stream,
                            MediaType = "application/octet-stream"
                        });
                    }
                    catch
                    {
                        // On any failure above, a success with an HTML placeholder is built
                        // instead. Flush moves the writer's buffered UTF-8 bytes into the
                        // MemoryStream, and Position = 0 rewinds it; without the rewind the
                        // response would read from the end and send an empty body.
                        var temp = new MemoryStream();
                        var writer = new StreamWriter(temp, Encoding.UTF8);
                        writer.Write("<div>N/A</div>");
                        writer.Flush();
                        temp.Position = 0;

                        // text/html tells this placeholder apart from real printable content,
                        // which is sent as application/octet-stream.
                        return Succeeded(new DownloadDataPreviewOutput()
                        {
                            ContentStream = temp,
                            MediaType = "text/html"
                        });
                    }
                }

                // Stays null unless a page range is requested. The controller adds the
                // CPDSS-TotalPageCount header only when it has a value.
                int? pageCount = null;
                Stream docStream;
                // Any non-zero PageCount, negative ones included, selects the page-range call.
                // Zero fetches the whole converted document.
                if (input.PageCount != 0)
                {
                    // PageOffset is raised by one before the call, so offset 0 is sent as 1 and
                    // offset 4 as 5.
                    var result = await client.GetConvertedDocumentPagesContent(input.DocId, input.PageOffset + 1, input.PageCount);
                    docStream = result.Stream;
                    // The count in the store's reply, not the requested PageCount, is what reaches
                    // the response header.
                    pageCount = result.PageCount;
                }
                else
                {
                    docStream = await client.GetConvertedDocumentContent(input.DocId);
                }

                return Succeeded(new DownloadDataPreviewOutput()
                {
                    ContentStream = docStream,
                    MediaType = "application/octet-stream",
                    PageCount = pageCount
                });
            }
            catch (MdagResultException e)
            {
                return e.MdagResult.OfType<DownloadDataPreviewOutput>();
            }
            catch (Exception e)
            {
                return new MdagResult<DownloadDataPreviewOutput>(MdagErrorCodes.InternalError, e.Message);
            }
        }
    }
}
