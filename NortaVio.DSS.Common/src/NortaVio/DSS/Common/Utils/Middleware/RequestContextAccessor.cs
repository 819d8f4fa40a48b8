using System;

namespace NortaVio.DSS.Common.Utils.Middleware
{
    /// <summary>
    /// Доступ к контексту текущего запроса: делегат читается при каждом обращении.
    /// </summary>
    public class RequestContextAccessor
    {
        private readonly Func<RequestContext> current;

        public RequestContextAccessor(Func<RequestContext> current)
        {
            this.current = current ?? throw new ArgumentNullException(nameof(current));
        }

        public RequestContext Current => current();
    }
}
