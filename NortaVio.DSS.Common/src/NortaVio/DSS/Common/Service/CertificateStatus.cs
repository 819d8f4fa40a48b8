/*
 * Factory helpers that build the status payload for revoking a certificate, putting it on hold and
 * lifting the hold. Each pairs a DSSCertificateStatusEnum value with a RevocationInfo whose Reason
 * holds a CertRevokeReasonEnum code as an int. None of them sets RevocationDate or UnholdAction,
 * which keep their defaults.
 */
using System;

namespace NortaVio.DSS.Common.Service
{
    /// <summary>
    /// Устанавливаемый или текущий статус сертификата: отзыв, приостановка или её снятие.
    /// </summary>
    public class CertificateStatus
    {
        public DSSCertificateStatusEnum Status { get; set; }

        public RevocationInfo RevocationInfo { get; set; }

        /// <summary>
        /// The reason is passed through unchecked, e.g. 1 for key compromise.
        /// </summary>
        public static CertificateStatus GetRevokeStatus(int reason, string comments)
        {
            return new CertificateStatus
            {
                Status = DSSCertificateStatusEnum.REVOKED,
                RevocationInfo = new RevocationInfo { Reason = reason, Comments = comments }
            };
        }

        /// <summary>
        /// A hold always uses reason 6 (CertificateHold) and records when the hold should end.
        /// </summary>
        public static CertificateStatus GetHoldStatus(DateTime unholdDate, string comments)
        {
            return new CertificateStatus
            {
                Status = DSSCertificateStatusEnum.HOLD,
                RevocationInfo = new RevocationInfo { Reason = (int)CertRevokeReasonEnum.CertificateHold, UnholdDate = unholdDate, Comments = comments }
            };
        }

        /// <summary>
        /// Lifting a hold sets the status back to ACTIVE with reason 8 (RemoveFromCRL).
        /// </summary>
        public static CertificateStatus GetUnHoldStatus(string comments)
        {
            return new CertificateStatus
            {
                Status = DSSCertificateStatusEnum.ACTIVE,
                RevocationInfo = new RevocationInfo { Reason = (int)CertRevokeReasonEnum.RemoveFromCRL, Comments = comments }
            };
        }
    }

    /// <summary>
    /// Сведения об отзыве: причина (CertRevokeReasonEnum), дата, для приостановки - дата её снятия
    /// и действие по её окончании.
    /// </summary>
    public class RevocationInfo
    {
        public int Reason { get; set; }

        public DateTime RevocationDate { get; set; }

        /// <summary>
        /// Nullable; of the factories above, only the hold status sets it.
        /// </summary>
        public DateTime? UnholdDate { get; set; }

        public string UnholdAction { get; set; }

        public string Comments { get; set; }
    }
}
