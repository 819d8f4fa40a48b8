namespace NortaVio.DSS.MyDss.ApiGateway.Diagnostics
{
    /// <summary>
    /// Идентификаторы событий журнала
    /// </summary>
    internal static class EventIds
    {
        /// <summary>
        /// Смещение идентификаторов событий аутентификации
        /// </summary>
        private const int AuthenticationEventIdBase = 100;

        /// <summary>
        /// Ошибка аутентификации
        /// </summary>
        public const int MdagAuthenticationError = AuthenticationEventIdBase + 1;

        /// <summary>
        /// Получен заголовок аутентификации
        /// </summary>
        public const int MdagAuthenticationHeaderReceived = AuthenticationEventIdBase + 2;

        /// <summary>
        /// Аутентификация начата
        /// </summary>
        public const int MdagAuthenticationStart = AuthenticationEventIdBase + 3;

        /// <summary>
        /// Аутентификация завершена
        /// </summary>
        public const int MdagAuthenticationStop = AuthenticationEventIdBase + 4;
    }
}
