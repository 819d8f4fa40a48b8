namespace NortaVio.DSS.Common.Utils.RegistryManagers
{
    /// <summary>
    /// Тип приложения линейки DSS, под которым регистрируются его экземпляры.
    /// </summary>
    public enum DssApplicationType
    {
        MyDssApiGateway
    }
}
