using NortaVio.DSS.Common.Utils.Logging.EventSource;
using NortaVio.DSS.MyDss.ApiGateway.Diagnostics.EventSource;
using NortaVio.DSS.MyDss.ApiGateway.Diagnostics.Interfaces;

namespace NortaVio.DSS.MyDss.ApiGateway.Diagnostics
{
    /// <summary>
    /// Binds the shared factory base to this gateway's event source and logger types; the
    /// factory-wide instance id is passed through unchanged to the base constructor.
    /// </summary>
    public class MdagEventSourceLoggerFactory : EventSourceLoggerFactory<MdagEventSourceLogger, MdagEventSource>
    {
        /// <summary>
        /// Конструктор фабрики
        /// </summary>
        /// <param name="eventSource">Протоколирующий объект <see cref="MdagEventSource"/></param>
        /// <param name="instanceUniqueId">Уникальный идентификатор всей фабрики</param>
        public MdagEventSourceLoggerFactory(MdagEventSource eventSource, string instanceUniqueId) : base(eventSource, instanceUniqueId)
        {
        }
    }
}
