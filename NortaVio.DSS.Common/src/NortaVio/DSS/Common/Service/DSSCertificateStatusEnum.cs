namespace NortaVio.DSS.Common.Service
{
    /// <summary>
    /// Состояние сертификата.
    /// </summary>
    public enum DSSCertificateStatusEnum
    {
        ACTIVE = 0,
        REVOKED = 1,
        HOLD = 2
    }
}
