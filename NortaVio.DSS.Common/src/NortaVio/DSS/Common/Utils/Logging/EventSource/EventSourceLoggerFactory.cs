/*
 * Hands every logger it creates the same event source and instance id, setting only the source
 * name on each call.
 */
using System;

namespace NortaVio.DSS.Common.Utils.Logging.EventSource
{
    /// <summary>
    /// Фабрика протоколирующих объектов TLogger над одним EventSource.
    /// </summary>
    public class EventSourceLoggerFactory<TLogger, TEventSource> : ILoggerFactory
        where TLogger : EventSourceLogger<TEventSource>, new()
        where TEventSource : EventSourceBase
    {
        private readonly TEventSource eventSource;
        private readonly string instanceUniqueId;

        public EventSourceLoggerFactory(TEventSource eventSource, string instanceUniqueId)
        {
            this.eventSource = eventSource ?? throw new ArgumentNullException(nameof(eventSource));
            this.instanceUniqueId = instanceUniqueId;
        }

        public TInterface CreateLogger<TInterface>(string name) where TInterface : class, ILogger
        {
            // The new() constraint and the internal setters let the factory fill the logger here.
            var logger = new TLogger { EventLog = eventSource, InstanceUniqueId = instanceUniqueId, Name = name };
            // Logger<T> asks for ILogger, which every TLogger implements; asking for an interface
            // that TLogger lacks throws instead of returning null.
            return logger as TInterface
                ?? throw new InvalidOperationException($"{typeof(TLogger).Name} не реализует {typeof(TInterface).Name}.");
        }
    }
}
