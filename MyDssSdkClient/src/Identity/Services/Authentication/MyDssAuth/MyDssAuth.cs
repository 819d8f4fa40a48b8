namespace NortaVio.DSS.Identity.Services.Authentication.MyDssAuth
{
    /// <summary>
    /// модель для передачи подписанного документа в MyDss
    /// </summary>
    public class MyDssConfirmedDocument
    {
        /// <summary>
        /// идентификатор документа
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// hash документа
        /// </summary>
        public string Hash { get; set; }
        /// <summary>
        /// hash сниппета
        /// </summary>
        public string SnippetHash { get; set; }
    }

    /// <summary>
    /// модель для передачи отказа от документа в MyDss
    /// </summary>
    public class MyDssDeclinedDocument
    {
        /// <summary>
        /// идентификатор документа
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// hash документа
        /// </summary>
        public string Hash { get; set; }
        /// <summary>
        /// hash сниппета
        /// </summary>
        public string SnippetHash { get; set; }
        /// <summary>
        /// причина отказа от подписания/шифрования документа
        /// </summary>
        public string Reason { get; set; }
    }
}
