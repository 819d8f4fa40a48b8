namespace NortaVio.DSS.Common.Enrollment.Enums
{
    /// <summary>
    /// Какие действия выполнялись в момент возникновения исключительной ситуации
    /// </summary>
    public enum EnrollManagerActionsEnum
    {
        /// <summary>
        /// NotSpecified is 0, so it is the value an unset action takes.
        /// </summary>
        NotSpecified = 0,
        Constructor = 1,
        GetEnrollLoadInfo = 2,
        GetEnrollmentObject = 3,
        UpdateEnrollmentObject = 4,
    }
}
