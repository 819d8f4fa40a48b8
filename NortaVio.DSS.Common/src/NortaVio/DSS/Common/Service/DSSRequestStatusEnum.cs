namespace NortaVio.DSS.Common.Service
{
    /// <summary>
    /// Состояние запроса на сертификат.
    /// </summary>
    public enum DSSRequestStatusEnum
    {
        PENDING = 0,
        CERTIFICATE_ISSUED = 1,
        REJECTED = 2,
        INSTALLED = 3
    }
}
