namespace NortaVio.DSS.Common.Utils.RegistryManagers
{
    /// <summary>
    /// Вид конфигурации, хранимой в записи экземпляра.
    /// </summary>
    public enum ServiceConfigurationType
    {
        MDAG
    }
}
