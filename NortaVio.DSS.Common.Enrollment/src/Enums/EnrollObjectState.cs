namespace NortaVio.DSS.Common.Enrollment.Enums
{
    /// <summary>
    /// Starts at 1, so the default 0 is no named state, and GetPolicy throws on it.
    /// </summary>
    public enum EnrollObjectState
    {
        /// <summary>
        /// УЦ настроен и работает
        /// </summary>
        Active = 0x01,
        /// <summary>
        /// УЦ найден в описании, но не инициализирован. Не работает для администратора и для пользователя
        /// </summary>
        OutOfOrder = 0x02,
        /// <summary>
        /// УЦ не доступен для выпуска, но доступен для получения статуса
        /// </summary>
        StatusCheck = 0x03,
    }
}
