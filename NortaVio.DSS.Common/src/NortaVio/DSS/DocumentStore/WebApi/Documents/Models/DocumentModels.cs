namespace NortaVio.DSS.DocumentStore.WebApi.Documents.Models
{
    /// <summary>
    /// Сведения о документе; Hash - хэш содержимого (Base64).
    /// </summary>
    public class DocumentInfo
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public long FileSize { get; set; }

        public string Hash { get; set; }
    }

    /// <summary>
    /// Шаблоны представлений документа, заданные при загрузке.
    /// </summary>
    public class AdditionalDocumentInfo
    {
        public string SnippetTemplate { get; set; }

        public string DocumentTemplate { get; set; }
    }

    /// <summary>
    /// Результат загрузки документа.
    /// </summary>
    public class PostDocumentResult
    {
        public string DocumentId { get; set; }
    }
}
