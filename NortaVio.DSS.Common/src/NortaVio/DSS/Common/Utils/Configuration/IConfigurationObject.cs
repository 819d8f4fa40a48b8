namespace NortaVio.DSS.Common.Utils.Configuration
{
    /// <summary>
    /// Объект конфигурации, сохраняемый менеджером конфигурации как DataContract XML.
    /// </summary>
    public interface IConfigurationObject
    {
        /// <summary>
        /// Проверяет значения; при validateExisting проверка уже сохранённых данных ослаблена.
        /// </summary>
        void Validate(bool validateExisting);

        /// <summary>
        /// Заполняет значения новой конфигурации по умолчанию.
        /// </summary>
        void SetDefaultValues();
    }
}
