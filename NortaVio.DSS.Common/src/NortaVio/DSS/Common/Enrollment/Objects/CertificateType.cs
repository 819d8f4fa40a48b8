namespace NortaVio.DSS.Common.Enrollment.Objects
{
    /// <summary>
    /// Тип сертификата в модуле УЦ.
    /// </summary>
    public enum CertificateType
    {
        User = 0
    }
}
