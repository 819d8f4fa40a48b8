/*
 * Adapts the authentication logging interface to MdagEventSource. Each method first asks the
 * inherited EventLog whether its event's level and channel are enabled. Only then does it format
 * the arguments and write the event, tagged with the inherited InstanceUniqueId and Name. A null
 * request context is recorded with a fixed placeholder id instead of failing.
 */
using NortaVio.DSS.Common.Utils.Logging.EventSource;
using NortaVio.DSS.Common.Utils.Middleware;
using NortaVio.DSS.MyDss.ApiGateway.Diagnostics.Interfaces;
using System;
using System.Linq;
using System.Security.Claims;
using System.Security.Principal;
using System.Text;

namespace NortaVio.DSS.MyDss.ApiGateway.Diagnostics.EventSource
{
    /// <summary>
    /// Реализация объекта протоколирования
    /// </summary>
    public class MdagEventSourceLogger : EventSourceLogger<MdagEventSource>,
            IMdagAuthenticationLogger
    {
        public void MdagAuthenticationStart(RequestContext contextId)
        {
            // The level and channel checked here match the Event attribute of
            // MdagAuthenticationStart, so when nothing listens the call returns before any
            // argument is built.
            if (!EventLog.IsEnabled(System.Diagnostics.Tracing.EventLevel.Informational, System.Diagnostics.Tracing.EventKeywords.All, System.Diagnostics.Tracing.EventChannel.Operational))
                return;
            EventLog.MdagAuthenticationStart(InstanceUniqueId, Name, contextId?.Id ?? "<unkonwn>");
        }

        public void MdagAuthenticationStop(RequestContext contextId, IPrincipal subject = null)
        {
            if (!EventLog.IsEnabled(System.Diagnostics.Tracing.EventLevel.Informational, System.Diagnostics.Tracing.EventKeywords.All, System.Diagnostics.Tracing.EventChannel.Operational))
                return;

            // ClaimToString runs only after the enabled check, so claim formatting is skipped when
            // the event is off.
            EventLog.MdagAuthenticationStop(InstanceUniqueId, Name, contextId?.Id ?? "<unkonwn>", ClaimToString(subject));
        }
        private string ClaimToString(IPrincipal subject)
        {
            // A null subject yields the marker followed by "null", and a principal that is not a
            // ClaimsPrincipal yields the marker followed by its runtime type name.
            if (subject == null || !(subject is ClaimsPrincipal))
                return "<Not ClaimsPrincical>. " + (subject?.GetType().Name ?? "null");

            ClaimsPrincipal p = subject as ClaimsPrincipal;
            // Aggregate puts each claim in front of the running result, so claims come out in
            // reverse order: A=1 then B=2 give "{Type: B, Value: 2};{Type: A, Value: 1};", and a
            // principal with no claims gives an empty string.
            return p?.Claims?.Aggregate(string.Empty, (res, c) => "{Type: " + c.Type + ", Value: " + c.Value + "};" + res) ?? "<unknown>";
        }
        public void MdagAuthenticationHeaderReceived(RequestContext contextId, string scheme, string value)
        {
            if (!EventLog.IsEnabled(System.Diagnostics.Tracing.EventLevel.Informational, System.Diagnostics.Tracing.EventKeywords.All, System.Diagnostics.Tracing.EventChannel.Operational))
                return;
            EventLog.MdagAuthenticationHeaderReceived(InstanceUniqueId, Name, contextId?.Id ?? "<unkonwn>", scheme, value);
        }

        public void MdagAuthenticationError(RequestContext contextId, string scheme, string keyId, string hmac, string error, string errorDescription)
        {
            // Errors are checked at Error level on the Admin channel, matching the attribute on
            // MdagEventSource.MdagAuthenticationError.
            if (!EventLog.IsEnabled(System.Diagnostics.Tracing.EventLevel.Error, System.Diagnostics.Tracing.EventKeywords.All, System.Diagnostics.Tracing.EventChannel.Admin))
                return;
            EventLog.MdagAuthenticationError(InstanceUniqueId, Name, contextId?.Id ?? "<unkonwn>", scheme, keyId, hmac, error, errorDescription);
        }

        /// <summary>
        /// Конвертирование исключения и его внутренних исключений в строку
        /// </summary>
        /// <param name="exc">Исключение для конвертирования</param>
        /// <returns>Строка комбинирующая сообщения исключения, его внутреннего исключения и т.д.</returns>
        private string ExpandException(Exception exc)
        {
            StringBuilder sb = new StringBuilder();
            // Walks the InnerException chain from outer to inner, one message per line; a null
            // exception gives an empty string.
            while (exc != null)
            {
                sb.AppendLine(exc.Message);
                exc = exc.InnerException;
            }
            return sb.ToString();
        }
    }
}
