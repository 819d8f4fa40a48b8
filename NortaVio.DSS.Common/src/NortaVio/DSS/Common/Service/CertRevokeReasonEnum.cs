namespace NortaVio.DSS.Common.Service
{
    /// <summary>
    /// Причина отзыва сертификата (коды CRLReason, RFC 5280); Undefined - причина не задана.
    /// </summary>
    public enum CertRevokeReasonEnum
    {
        Undefined = -1,
        Unspecified = 0,
        KeyCompromise = 1,
        CACompromise = 2,
        AffiliationChanged = 3,
        Superseded = 4,
        CessationOfOperation = 5,
        CertificateHold = 6,
        RemoveFromCRL = 8,
        PrivilegeWithdrawn = 9,
        AACompromise = 10
    }
}
