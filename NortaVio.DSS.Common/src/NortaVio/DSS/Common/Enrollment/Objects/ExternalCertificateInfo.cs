namespace NortaVio.DSS.Common.Enrollment.Objects
{
    /// <summary>
    /// Сведения о внешнем сертификате для формы его регистрации в УЦ.
    /// </summary>
    public class ExternalCertificateInfo
    {
    }
}
