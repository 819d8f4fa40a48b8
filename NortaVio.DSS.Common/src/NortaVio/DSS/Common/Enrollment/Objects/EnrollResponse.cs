namespace NortaVio.DSS.Common.Enrollment.Objects
{
    /// <summary>
    /// Ответ модуля УЦ на обращение: статус запроса, его идентификатор в УЦ и выпущенный
    /// сертификат (Base64), если он есть.
    /// </summary>
    public class EnrollResponse
    {
        public RequestStatus Status { get; set; }

        public string RequestRefId { get; set; }

        public string Certificate { get; set; }
    }
}
