using System;

/*
 * Enum: Enroll.CertStateEnum
 * Состояние сертификата
 */

namespace NortaVio.DSS.Common.Enrollment.Enums
{
    /// <summary>
    /// Starts at 1, so default(CertStateEnum) is 0 and matches no named state.
    /// </summary>
    public enum CertStateEnum
    {
        CERT_VALID = 1,                      // Действителен
        CERT_REVOKED = 2,                   // Отозван
        CERT_EXPIRED = 3,              // Истек срок действия сертификата
        CERT_KEYEXPIRED = 4,            // Истек срок действия закрытого ключа
        CERT_HELD = 5,                      // Приостановлен
    }
}
