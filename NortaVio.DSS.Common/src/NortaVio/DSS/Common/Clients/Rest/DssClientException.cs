/*
 * Exceptions for DSS service errors: a base type with a default message and two derived types, so
 * a catch of DssClientException also catches the not-found and bad-request cases.
 */
using System;

namespace NortaVio.DSS.Common.Clients.Rest
{
    /// <summary>
    /// Сервис DSS ответил ошибкой.
    /// </summary>
    public class DssClientException : Exception
    {
        /// <summary>
        /// Without an argument, the message is the generic service-error text.
        /// </summary>
        public DssClientException() : base("Сервис DSS ответил ошибкой.")
        {
        }

        public DssClientException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Сервис DSS не нашёл объект (404).
    /// </summary>
    public class DssClientNotFoundException : DssClientException
    {
        /// <summary>
        /// Each derived type has its own default text and passes any given message unchanged to the
        /// base.
        /// </summary>
        public DssClientNotFoundException() : base("Объект не найден.")
        {
        }

        public DssClientNotFoundException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Сервис DSS отклонил запрос (400).
    /// </summary>
    public class DssClientBadRequestException : DssClientException
    {
        public DssClientBadRequestException() : base("Неверный запрос.")
        {
        }

        public DssClientBadRequestException(string message) : base(message)
        {
        }
    }
}
