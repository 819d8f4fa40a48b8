namespace NortaVio.DSS.MyDss.ApiGateway.Data.Dtos
{
    /// <summary>
    /// Выходные данные для операции загрузки документа.
    /// </summary>
    public class UploadDataOutput
    {
        /// <summary>
        /// Идентификатор документа.
        /// </summary>
        public string DocId { get; set; }
    }
}
