using System.Collections.Generic;

namespace NortaVio.DSS.Common.UserManagementService.AuthDataInfos
{
    /// <summary>
    /// Данные аутентификации myDSS пользователя: его ключи.
    /// </summary>
    public class MyDssUserAuthTokenInfo
    {
        public string UserId { get; set; }

        public IList<MyDssKeyInfo> Keys { get; set; }
    }
}
