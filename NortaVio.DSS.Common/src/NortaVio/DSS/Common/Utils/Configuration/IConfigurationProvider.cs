namespace NortaVio.DSS.Common.Utils.Configuration
{
    /// <summary>
    /// Место хранения конфигурации экземпляра (реестр, сущность БД).
    /// </summary>
    public interface IConfigurationProvider
    {
        /// <summary>
        /// Читает сохранённую конфигурацию; null, если она ещё не сохранялась.
        /// </summary>
        ConfigurationInfo Read();

        /// <summary>
        /// Сохраняет данные конфигурации и их версию.
        /// </summary>
        void Write(ConfigurationInfo configuration);
    }
}
