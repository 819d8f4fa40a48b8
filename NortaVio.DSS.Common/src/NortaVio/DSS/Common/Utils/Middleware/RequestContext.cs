namespace NortaVio.DSS.Common.Utils.Middleware
{
    /// <summary>
    /// Контекст запроса: идентификатор, сквозной для вызовов одного запроса.
    /// </summary>
    public class RequestContext
    {
        public RequestContext(string id)
        {
            Id = id;
        }

        public string Id { get; }
    }
}
