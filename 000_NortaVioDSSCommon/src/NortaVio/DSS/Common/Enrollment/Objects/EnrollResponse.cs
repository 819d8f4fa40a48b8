namespace NortaVio.DSS.Common.Enrollment.Objects
{
    /// <summary>
    /// Ответ модуля УЦ на обращение.
    /// </summary>
    public class EnrollResponse
    {
    }
}
