using NortaVio.DSS.Common.Utils.Logging;
using NortaVio.DSS.Common.Utils.Middleware;
using NortaVio.DSS.MyDss.ApiGateway.Diagnostics.Interfaces;
using System.Security.Principal;

namespace NortaVio.DSS.MyDss.ApiGateway.Diagnostics.Loggers
{
    /// <summary>
    /// Реализация логгера аутентификации, использующая протоколирующий объект <see cref="IMdagAuthenticationLogger"/>
    /// </summary>
    /// <typeparam name="T">Тип протоколирующего объекта <see cref="ILogger{T}"/></typeparam>
    public class MdagAuthenticationLogger<T> : Logger<T, IMdagAuthenticationLogger>, IMdagAuthenticationLogger<T>
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="factory">Фабрика протоколирующего объекта <see cref="ILoggerFactory"/></param>
        public MdagAuthenticationLogger(ILoggerFactory factory) : base(factory)
        {
        }
        /// <summary>
        /// Запуск процедуры аутентификации
        /// </summary>
        /// <param name="contextId">Требующий идентификации контекст</param>
        public void MdagAuthenticationStart(RequestContext contextId)
        {
            // Forwards to the underlying EventSource logger, which adds the instance id and logger
            // name and checks whether the event is enabled.
            LoggerInstance.MdagAuthenticationStart(contextId);
        }
        /// <summary>
        /// Пользователь прошел аутентификацию успешно
        /// </summary>
        /// <param name="contextId">Требующий идентификации контекст</param>
        /// <param name="subject">Пользователь</param>
        public void MdagAuthenticationStop(RequestContext contextId, IPrincipal subject = null)
        {
            // A null subject is allowed; it is logged as a non-claims principal with type "null".
            LoggerInstance.MdagAuthenticationStop(contextId, subject);
        }
        /// <summary>
        /// Получен заголовок аутентификации
        /// </summary>
        /// <param name="contextId">Требующий идентификации контекст</param>
        /// <param name="scheme">Схема аутентификации</param>
        /// <param name="value">Значение заголовка аутентификации</param>
        public void MdagAuthenticationHeaderReceived(RequestContext contextId, string scheme, string value)
        {
            // The header value is logged as given to the Operational channel.
            LoggerInstance.MdagAuthenticationHeaderReceived(contextId, scheme, value);
        }
        /// <summary>
        /// Пользователь не прошел аутентификацию
        /// </summary>
        /// <param name="contextId">Требующий идентификации контекст</param>
        /// <param name="scheme">Схема аутентификации</param>
        /// <param name="keyId">Идентификатор в хранилище (HMAC)</param>
        /// <param name="hmac">Цифровая подпись полученная с контекстом (HMAC)</param>
        /// <param name="error">Краткое описание ошибки</param>
        /// <param name="errorDescription">Полное описание ошибки</param>
        public void MdagAuthenticationError(RequestContext contextId, string scheme, string keyId, string hmac, string error, string errorDescription)
        {
            // The key id and HMAC are written as given into an Admin-channel event, so whatever
            // the caller passes appears in the event log.
            LoggerInstance.MdagAuthenticationError(contextId, scheme, keyId, hmac, error, errorDescription);
        }
    }
}
