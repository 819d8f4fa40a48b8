namespace NortaVio.DSS.Common.Service
{
    /// <summary>
    /// Устанавливаемый или текущий статус сертификата в модуле УЦ.
    /// </summary>
    public class CertificateStatus
    {
    }
}
