using System;

namespace NortaVio.DSS.Test.MyDssSdkClient
{
    /// <summary>
    /// Вспомогательные функции эмулятора.
    /// </summary>
    internal static class Utils
    {
        /// <summary>
        /// Печать ошибки с её внутренними ошибками.
        /// </summary>
        public static void PrintError(Exception e)
        {
            for (var ex = e; ex != null; ex = ex.InnerException)
                Console.Error.WriteLine("Error: " + ex.Message);
        }

        /// <summary>
        /// Местное время по Unix-времени в секундах.
        /// </summary>
        public static DateTime UnixTimeStampToDateTime(long unixTimeStamp)
        {
            return DateTimeOffset.FromUnixTimeSeconds(unixTimeStamp).LocalDateTime;
        }
    }
}
