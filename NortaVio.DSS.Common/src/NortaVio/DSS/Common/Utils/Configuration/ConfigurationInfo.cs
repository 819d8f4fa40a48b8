namespace NortaVio.DSS.Common.Utils.Configuration
{
    /// <summary>
    /// Сохранённая конфигурация: сериализованные данные и версия их формата.
    /// </summary>
    public class ConfigurationInfo
    {
        /// <summary>
        /// Конфигурация ещё не сохранялась.
        /// </summary>
        public bool IsNew { get; set; }

        public int Version { get; set; }

        public string Data { get; set; }
    }
}
