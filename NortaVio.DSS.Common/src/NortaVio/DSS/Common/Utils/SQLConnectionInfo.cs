namespace NortaVio.DSS.Common.Utils
{
    /// <summary>
    /// Параметры подключения к базе данных экземпляра; наследники менеджера экземпляра
    /// читают из неё то, что нужно их хранилищу.
    /// </summary>
    public class SQLConnectionInfo
    {
    }
}
