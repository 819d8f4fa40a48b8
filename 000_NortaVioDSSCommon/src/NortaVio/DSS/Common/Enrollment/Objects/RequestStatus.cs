namespace NortaVio.DSS.Common.Enrollment.Objects
{
    /// <summary>
    /// Статус запроса в модуле УЦ.
    /// </summary>
    public class RequestStatus
    {
    }
}
