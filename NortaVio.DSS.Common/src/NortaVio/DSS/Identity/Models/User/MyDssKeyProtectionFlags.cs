using System;

namespace NortaVio.DSS.Identity.Models.User
{
    /// <summary>
    /// Чем приложение защищает ключи устройства.
    /// </summary>
    [Flags]
    public enum MyDssKeyProtectionFlags
    {
        None = 0,
        Pin = 1,
        Biometry = 2
    }
}
