namespace NortaVio.DSS.Common.Utils.Logging
{
    /// <summary>
    /// Логгер типа T: запись идёт через объект TLogger, созданный фабрикой под именем типа T.
    /// </summary>
    public class Logger<T, TLogger> : ILogger<T> where TLogger : class, ILogger
    {
        public Logger(ILoggerFactory factory)
        {
            LoggerInstance = factory.CreateLogger<TLogger>(typeof(T).FullName);
        }

        /// <summary>
        /// Протоколирующий объект фабрики.
        /// </summary>
        protected TLogger LoggerInstance { get; }

        public void WriteError(string message)
        {
            LoggerInstance.WriteError(message);
        }
    }

    /// <summary>
    /// Логгер типа T с общим интерфейсом записи.
    /// </summary>
    public class Logger<T> : Logger<T, ILogger>
    {
        public Logger(ILoggerFactory factory) : base(factory)
        {
        }
    }
}
