namespace NortaVio.DSS.Common.Utils.Configuration
{
    /// <summary>
    /// Приводит ConfigurationData менеджера к текущей версии.
    /// </summary>
    public delegate void UpdateDataDelegate();
}
