/*
 * Defines one named .NET EventSource that publishes the gateway's authentication events and the
 * generic logging levels inherited from EventSourceBase. Each public method is one event. Its
 * Event attribute fixes the event's id, level, channel and message template, and its body passes
 * the same arguments to WriteEvent under that same id. Callers reach it only through the static
 * Log property, because the constructor is private and a single instance is created in a static
 * field initializer. Authentication events take ids 101 to 104 from EventIds and the base
 * overrides take ids 1 to 10, so the two ranges do not overlap.
 */
using NortaVio.DSS.Common.Utils.Logging.EventSource;
using System;
using System.Diagnostics.Tracing;

namespace NortaVio.DSS.MyDss.ApiGateway.Diagnostics.EventSource
{
    /// <summary>
    /// Протоколирующий объект MyDssApiGateway
    /// </summary>
    [System.Diagnostics.Tracing.EventSource(Name = "NortaVio-DSS-MyDssApiGateway")]
    public sealed class MdagEventSource : EventSourceBase
    {
        /// <summary>
        /// Протоколирование ошибки аутентификации
        /// </summary>
        /// <param name="loggerName">Имя класса из которого идет отправка данных</param>
        [Event(EventIds.MdagAuthenticationError,
        Message = "Ошибка аутентификации.\nInstance: {0}\nSource: {1}\nContextId: {2}\nScheme: {3}\nkeyId: {4}\nHMAC: {5}\nError: {6}\nErrorDescription: {7}",
        Level = EventLevel.Error,
        Channel = EventChannel.Admin)]
        public void MdagAuthenticationError(String instanceId, String loggerName, string contextId, string scheme, string keyId, string hmac, string error, string errorDescription)
        {
            // The id passed here must equal the one in the Event attribute, and the arguments must
            // follow the method's parameter order, because EventSource builds its manifest from
            // the method signature and maps {0} to {7} in the message to these values by position;
            // with eight strings this call goes through the params object[] overload of
            // WriteEvent.
            WriteEvent(EventIds.MdagAuthenticationError, instanceId, loggerName, contextId, scheme, keyId, hmac, error, errorDescription);
        }

        /// <summary>
        /// Протоколирование полученного заголовка аутентификации
        /// </summary>
        /// <param name="loggerName">Имя класса из которого идет отправка данных</param>
        [Event(EventIds.MdagAuthenticationHeaderReceived,
        Message = "Заголовок аутентификации.\nInstance: {0}\nSource: {1}\nContextId: {2}\nScheme: {3}\nValue: {4}",
        Level = EventLevel.Informational,
        Channel = EventChannel.Operational)]
        public void MdagAuthenticationHeaderReceived(String instanceId, String loggerName, string contextId, string scheme, string value)
        {
            // Five strings are more than the typed WriteEvent overloads accept, so they are packed
            // into an object array; the header value the caller passes lands at {4}.
            WriteEvent(EventIds.MdagAuthenticationHeaderReceived, instanceId, loggerName, contextId, scheme, value);
        }

        /// <summary>
        /// Протоколирование успешного запуска аутентификации
        /// </summary>
        /// <param name="loggerName">Имя класса из которого идет отправка данных</param>
        [Event(EventIds.MdagAuthenticationStart,
        Message = "Аутентификация начата.\nInstance: {0}\nSource: {1}\nContextId: {2}",
        Level = EventLevel.Informational,
        Channel = EventChannel.Operational)]
        public void MdagAuthenticationStart(String instanceId, String loggerName, string contextId)
        {
            // Three strings match a typed WriteEvent overload, so no object array is allocated for
            // this event.
            WriteEvent(EventIds.MdagAuthenticationStart, instanceId, loggerName, contextId);
        }

        /// <summary>
        /// Протоколирование успешного завершения аутентификации
        /// </summary>
        /// <param name="loggerName">Имя класса из которого идет отправка данных</param>
        [Event(EventIds.MdagAuthenticationStop,
        Message = "Аутентификация завершена.\nInstance: {0}\nSource: {1}\nContextId: {2}\nSubject:\n{3}",
        Level = EventLevel.Informational,
        Channel = EventChannel.Operational)]
        public void MdagAuthenticationStop(String instanceId, String loggerName, string contextId, string subject)
        {
            // The template puts {3} after a line break, so a subject description made of several
            // claims starts on its own line.
            WriteEvent(EventIds.MdagAuthenticationStop, instanceId, loggerName, contextId, subject);
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        private MdagEventSource() : base()
        {
        }

        /// <summary>
        /// Единственный экземпляр объекта EventSource
        /// </summary>
        private static readonly MdagEventSource LogInstance = new MdagEventSource();

        /// <summary>
        /// Единственный экземпляр объекта EventSource
        /// </summary>
        public new static MdagEventSource Log
        {
            // LogInstance is set by the static field initializer before first access, so every
            // caller gets the same object, and the private constructor keeps other code from
            // creating a second source under the same Name.
            get
            {
                return LogInstance;
            }
        }

        /// <summary>
        /// Ids 1 to 10 belong to the base-class overrides below: Verbose, TraceStart, TraceStop,
        /// Suspend, Resume and Transfer are Verbose on the Operational channel, Info is
        /// Informational there, and Warn, Error and Critical go to the Admin channel.
        /// </summary>
        [Event(1,
        Message = "Instance Unique Identifier: {0}]\nSource: {1}\nMessage: {2}.",
        Level = EventLevel.Verbose,
        Channel = EventChannel.Operational)]
        public override void Verbose(string instanceId, string loggerName, string message)
        {
            // Each override passes instance id, source name and message in that order, matching
            // {0}, {1} and {2} of the shared template.
            WriteEvent(1, instanceId, loggerName, message);
        }

        [Event(2,
        Message = "Instance Unique Identifier: {0}]\nSource: {1}\nMessage: {2}.",
        Level = EventLevel.Informational,
        Channel = EventChannel.Operational)]
        public override void Info(string instanceId, string loggerName, string message)
        {
            WriteEvent(2, instanceId, loggerName, message);
        }

        /// <summary>
        /// From here through Critical the events move to the Admin channel, so collectors that
        /// filter by channel see them apart from the Operational ones.
        /// </summary>
        [Event(3,
        Message = "Instance Unique Identifier: {0}]\nSource: {1}\nMessage: {2}.",
        Level = EventLevel.Warning,
        Channel = EventChannel.Admin)]
        public override void Warn(string instanceId, string loggerName, string message)
        {
            WriteEvent(3, instanceId, loggerName, message);
        }

        [Event(4,
        Message = "Instance Unique Identifier: {0}]\nSource: {1}\nMessage: {2}.",
        Level = EventLevel.Error,
        Channel = EventChannel.Admin)]
        public override void Error(string instanceId, string loggerName, string message)
        {
            WriteEvent(4, instanceId, loggerName, message);
        }

        [Event(5,
        Message = "Instance Unique Identifier: {0}]\nSource: {1}\nMessage: {2}.",
        Level = EventLevel.Critical,
        Channel = EventChannel.Admin)]
        public override void Critical(string instanceId, string loggerName, string message)
        {
            WriteEvent(5, instanceId, loggerName, message);
        }

        [Event(6,
        Message = "Instance Unique Identifier: {0}]\nSource: {1}\nMessage: {2}.",
        Level = EventLevel.Verbose,
        Channel = EventChannel.Operational)]
        public override void TraceStart(string instanceId, string loggerName, string message)
        {
            WriteEvent(6, instanceId, loggerName, message);
        }

        [Event(7,
        Message = "Instance Unique Identifier: {0}]\nSource: {1}\nMessage: {2}.",
        Level = EventLevel.Verbose,
        Channel = EventChannel.Operational)]
        public override void TraceStop(string instanceId, string loggerName, string message)
        {
            WriteEvent(7, instanceId, loggerName, message);
        }

        [Event(8,
        Message = "Instance Unique Identifier: {0}]\nSource: {1}\nMessage: {2}.",
        Level = EventLevel.Verbose,
        Channel = EventChannel.Operational)]
        public override void Suspend(string instanceId, string loggerName, string message)
        {
            WriteEvent(8, instanceId, loggerName, message);
        }

        [Event(9,
        Message = "Instance Unique Identifier: {0}]\nSource: {1}\nMessage: {2}.",
        Level = EventLevel.Verbose,
        Channel = EventChannel.Operational)]
        public override void Resume(string instanceId, string loggerName, string message)
        {
            WriteEvent(9, instanceId, loggerName, message);
        }

        [Event(10,
        Message = "Instance Unique Identifier: {0}]\nSource: {1}\nMessage: {2}.",
        Level = EventLevel.Verbose,
        Channel = EventChannel.Operational)]
        public override void Transfer(string instanceId, string loggerName, string message)
        {
            // A new event needs an id that is unused both here and in EventIds, since EventSource
            // rejects duplicate ids when it builds its manifest.
            WriteEvent(10, instanceId, loggerName, message);
        }
    }
}
