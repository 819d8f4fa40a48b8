namespace NortaVio.DSS.SignatureServer.Managers.DSSEnroll
{
    /// <summary>
    /// Режим проверки статуса сертификатов модулем УЦ.
    /// </summary>
    public enum CertificateValidationMode
    {
        Disabled = 0,
        Online = 1
    }
}
