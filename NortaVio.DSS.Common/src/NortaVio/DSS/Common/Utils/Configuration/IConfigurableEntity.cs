namespace NortaVio.DSS.Common.Utils.Configuration
{
    /// <summary>
    /// Сущность хранилища, в которой конфигурация лежит в сериализованном виде.
    /// </summary>
    public interface IConfigurableEntity
    {
        /// <summary>
        /// Сериализованная конфигурация (DataContract XML).
        /// </summary>
        string Settings { get; set; }
    }
}
