using System.Collections.Generic;
using NortaVio.DSS.Identity.Models.User;

namespace NortaVio.DSS.Common.UserManagementService
{
    /// <summary>
    /// Политика myDSS службы пользователей.
    /// </summary>
    public class MyDssPolicy
    {
        public MyDssActivationRequirements MyDssActivationRequirements { get; set; }

        public MyDssKeyProtectionFlags MyDssKeyProtectionFlags { get; set; }

        public bool MyDssSelfRegEnabled { get; set; }

        public bool MyDssMultiusableKInit { get; set; }

        public int MyDssActivationCodeLength { get; set; }
    }

    /// <summary>
    /// Требования к активации ключа: куда может быть отправлен код активации.
    /// </summary>
    public class MyDssActivationRequirements
    {
        public bool ActivationRequired { get; set; }

        public List<MyDssActivationDestination> AvailableDestinations { get; set; }
    }

    public enum MyDssActivationDestination
    {
        Sms = 0,
        Email = 1
    }
}
