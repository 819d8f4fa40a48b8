namespace NortaVio.DSS.Common.Service
{
    /// <summary>
    /// Шаблон обработки документов сервера подписи.
    /// </summary>
    public class ProcessingTemplateInfo
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }
}
