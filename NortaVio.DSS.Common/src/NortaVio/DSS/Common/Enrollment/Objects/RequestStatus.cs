namespace NortaVio.DSS.Common.Enrollment.Objects
{
    /// <summary>
    /// Статус запроса в модуле УЦ.
    /// </summary>
    public enum RequestStatus
    {
        Pending = 0,
        Issued = 1,
        Rejected = 2
    }
}
