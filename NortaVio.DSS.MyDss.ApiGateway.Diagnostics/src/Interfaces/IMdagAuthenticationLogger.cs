using NortaVio.DSS.Common.Utils.Logging;
using NortaVio.DSS.Common.Utils.Middleware;
using System.Security.Principal;

namespace NortaVio.DSS.MyDss.ApiGateway.Diagnostics.Interfaces
{
    /// <summary>
    /// Интерфейс логгера ApiGateway связанного с аутентификацией
    /// </summary>
    public interface IMdagAuthenticationLogger : ILogger
    {
        /// <summary>
        /// Запуск процедуры аутентификации
        /// </summary>
        /// <param name="contextId">Идентификатор контекста</param>
        void MdagAuthenticationStart(RequestContext contextId);

        /// <summary>
        /// Успешное завершения процедуры аутентификации
        /// </summary>
        /// <param name="contextId">Идентификатор контекста</param>
        /// <param name="subject">Субъект связанный с аутентификацией</param>
        void MdagAuthenticationStop(RequestContext contextId, IPrincipal subject = null);

        /// <summary>
        /// Получен заголовок аутентификации
        /// </summary>
        /// <param name="contextId">Идентификатор контекста</param>
        /// <param name="scheme">Схема аутентификации</param>
        /// <param name="value">Вычиленное значение заголовка аутентификации для данного контекста</param>
        void MdagAuthenticationHeaderReceived(RequestContext contextId, string scheme, string value);

        /// <summary>
        /// Ошибка во время срабатывания процедуры аутентификации
        /// </summary>
        /// <param name="contextId">Идентификатор контекста</param>
        /// <param name="scheme">Схема аутентификации</param>
        /// <param name="keyId">Идентификатор в хранилище (HMAC)</param>
        /// <param name="hmac">Цифровая подпись полученная с контекстом (HMAC)</param>
        /// <param name="error">Краткое описание ошибки</param>
        /// <param name="errorDescription">Полное описание ошибки</param>
        void MdagAuthenticationError(RequestContext contextId, string scheme, string keyId, string hmac, string error, string errorDescription); 
    }

    /// <summary>
    /// Логгер аутентификации, названный по типу T, из которого идёт запись
    /// </summary>
    /// <typeparam name="T">Тип, из которого идёт запись</typeparam>
    public interface IMdagAuthenticationLogger<T> : IMdagAuthenticationLogger, ILogger<T>
    {
    }
}
