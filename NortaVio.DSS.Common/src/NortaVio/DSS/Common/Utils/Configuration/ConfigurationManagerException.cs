using System;

namespace NortaVio.DSS.Common.Utils.Configuration
{
    /// <summary>
    /// Ошибка работы с конфигурацией экземпляра.
    /// </summary>
    public class ConfigurationManagerException : Exception
    {
        /// <param name="details">Подробности (например, AggregatedErrorMessage менеджера).</param>
        /// <param name="message">Описание операции, которая не удалась.</param>
        public ConfigurationManagerException(string details, string message)
            : base(string.IsNullOrEmpty(details) ? message : message + " " + details)
        {
            Details = details;
        }

        public string Details { get; }
    }
}
