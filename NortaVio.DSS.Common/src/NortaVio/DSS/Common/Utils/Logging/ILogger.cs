namespace NortaVio.DSS.Common.Utils.Logging
{
    /// <summary>
    /// Протоколирующий объект.
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// Запись сообщения об ошибке.
        /// </summary>
        void WriteError(string message);
    }

    /// <summary>
    /// Протоколирующий объект, названный по типу T, из которого идёт запись.
    /// </summary>
    public interface ILogger<T> : ILogger
    {
    }
}
