using System;

namespace NortaVio.DSS.Common.UserManagementService
{
    /// <summary>
    /// Состояния ключа myDSS. Маршрут шлюза пропускает ключ в рабочем состоянии или в одном из
    /// разрешённых ему состояний. Active, Created и NotVerified - имена, под которыми служба
    /// сообщает состояние, с теми же значениями, что Confirmed, New и RegDevicePending; текст
    /// состояния не берётся из ToString: у равных значений он не определён.
    /// </summary>
    [Flags]
    public enum MyDssKeyState
    {
        None = 0,
        /// <summary>
        /// Ключ kinit, ещё не использованный.
        /// </summary>
        RequiresConfirmation = 1,
        /// <summary>
        /// Ключ устройства создан, устройство не подтверждено.
        /// </summary>
        New = 2,
        Created = New,
        /// <summary>
        /// Устройство подтверждено и ждёт проверки.
        /// </summary>
        RegDevicePending = 4,
        NotVerified = RegDevicePending,
        /// <summary>
        /// Рабочее состояние ключа.
        /// </summary>
        Confirmed = 8,
        Active = Confirmed,
        /// <summary>
        /// Устройство добавлено для входа по QR и ждёт одобрения с рабочего устройства.
        /// </summary>
        NotConfirmed = 16,
        /// <summary>
        /// Добавление устройства отклонено.
        /// </summary>
        Remove = 32,
        KeyActivationAvailable = 64,
        KeyExpired = 128,
        MaxKeyActivationTriesExceeded = 256,
        OtpSyncRequired = 512,
        PendingIssuingCompanyConfirmation = 1024
    }
}
