namespace NortaVio.DSS.Common.Utils.Logging
{
    /// <summary>
    /// Фабрика протоколирующих объектов.
    /// </summary>
    public interface ILoggerFactory
    {
        /// <summary>
        /// Создаёт протоколирующий объект с интерфейсом TLogger и именем источника name.
        /// </summary>
        TLogger CreateLogger<TLogger>(string name) where TLogger : class, ILogger;
    }
}
