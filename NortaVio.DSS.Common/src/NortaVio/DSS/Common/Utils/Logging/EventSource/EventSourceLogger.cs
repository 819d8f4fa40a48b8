using System.Diagnostics.Tracing;

namespace NortaVio.DSS.Common.Utils.Logging.EventSource
{
    /// <summary>
    /// Протоколирующий объект, пишущий в EventSource от имени экземпляра и источника.
    /// </summary>
    public class EventSourceLogger<TEventSource> : ILogger where TEventSource : EventSourceBase
    {
        /// <summary>
        /// Протоколирующий объект EventSource.
        /// </summary>
        public TEventSource EventLog { get; internal set; }

        /// <summary>
        /// Уникальный идентификатор экземпляра, общий для фабрики.
        /// </summary>
        public string InstanceUniqueId { get; internal set; }

        /// <summary>
        /// Имя источника записей.
        /// </summary>
        public string Name { get; internal set; }

        public void WriteError(string message)
        {
            if (!EventLog.IsEnabled(EventLevel.Error, EventKeywords.All))
                return;
            EventLog.Error(InstanceUniqueId, Name, message);
        }
    }
}
