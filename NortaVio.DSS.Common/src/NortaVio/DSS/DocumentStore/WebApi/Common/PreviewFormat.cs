namespace NortaVio.DSS.DocumentStore.WebApi.Common
{
    /// <summary>
    /// Вид представления документа: краткое (сниппет) или для печати.
    /// </summary>
    public enum PreviewFormat
    {
        UserFriendly = 0,
        Printable = 1
    }
}
