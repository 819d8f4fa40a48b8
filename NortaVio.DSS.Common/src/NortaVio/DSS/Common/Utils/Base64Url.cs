using System;

namespace NortaVio.DSS.Common.Utils
{
    /// <summary>
    /// Декодирование Base64url (RFC 4648, раздел 5); принимает и обычный Base64, с выравниванием
    /// и без.
    /// </summary>
    public static class Base64Url
    {
        public static byte[] Decode(string text)
        {
            var s = text.Trim().Replace('-', '+').Replace('_', '/').TrimEnd('=');
            return Convert.FromBase64String(s + new string('=', (4 - s.Length % 4) % 4));
        }
    }
}
