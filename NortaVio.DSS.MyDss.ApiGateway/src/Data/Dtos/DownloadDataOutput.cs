namespace NortaVio.DSS.MyDss.ApiGateway.Data.Dtos
{
    /// <summary>
    /// Выходные данные для операции получения информации по документу.
    /// </summary>
    public class DownloadDataOutput
    {
        /// <summary>
        /// Идентификатор документа.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Holds the document name as reported by the store.
        /// </summary>
        public string DocumentInfo { get; set; }

        public string DocumentHash { get; set; }

        /// <summary>
        /// The snippet HTML, or the placeholder div when the preview could not be fetched.
        /// </summary>
        public string Snippet { get; set; }

        /// <summary>
        /// Null when Snippet holds the placeholder.
        /// </summary>
        public string SnippetHash { get; set; }

        public long FileSize { get; set; }

        /// <summary>
        /// DownloadInfoAsync never sets this, so it stays 0.
        /// </summary>
        public int PageCount { get; set; }
    }
}
