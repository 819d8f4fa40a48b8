/*
 * Describes one device key of a user, with its state and validity bounds.
 */
namespace NortaVio.DSS.Common.UserManagementService
{
    /// <summary>
    /// Ключ устройства пользователя; State - имя состояния (MyDssKeyState).
    /// </summary>
    public class MyDssKeyInfo
    {
        public string Kid { get; set; }

        public string Uid { get; set; }

        public string UserName { get; set; }

        public string DeviceName { get; set; }

        public string Profile { get; set; }

        /// <summary>
        /// Holds the state name. Enum.Parse maps an alias such as Active to the same value as
        /// Confirmed (8).
        /// </summary>
        public string State { get; set; }

        public long NotBefore { get; set; }

        public long NotAfter { get; set; }

        public bool NonceRequired { get; set; }
    }
}
