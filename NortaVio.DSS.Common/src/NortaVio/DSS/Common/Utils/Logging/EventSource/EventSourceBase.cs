/*
 * Declares the shared set of trace calls as abstract, so each concrete event source supplies them
 * as its own methods; every call carries the instance id, the logger name and the message.
 */
namespace NortaVio.DSS.Common.Utils.Logging.EventSource
{
    /// <summary>
    /// Базовый протоколирующий объект EventSource: общие события трассировки, которые
    /// производный источник объявляет со своими идентификаторами и каналами.
    /// </summary>
    public abstract class EventSourceBase : System.Diagnostics.Tracing.EventSource
    {
        protected EventSourceBase() : base()
        {
        }

        /// <summary>
        /// EventSourceLogger.WriteError reaches only Error, and only after checking IsEnabled for
        /// the error level.
        /// </summary>
        public abstract void Verbose(string instanceId, string loggerName, string message);

        public abstract void Info(string instanceId, string loggerName, string message);

        public abstract void Warn(string instanceId, string loggerName, string message);

        public abstract void Error(string instanceId, string loggerName, string message);

        public abstract void Critical(string instanceId, string loggerName, string message);

        /// <summary>
        /// TraceStart to Transfer take the same three arguments as the level methods above them.
        /// </summary>
        public abstract void TraceStart(string instanceId, string loggerName, string message);

        public abstract void TraceStop(string instanceId, string loggerName, string message);

        public abstract void Suspend(string instanceId, string loggerName, string message);

        public abstract void Resume(string instanceId, string loggerName, string message);

        public abstract void Transfer(string instanceId, string loggerName, string message);
    }
}
