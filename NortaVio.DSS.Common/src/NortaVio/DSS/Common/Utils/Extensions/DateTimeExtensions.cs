using System;

namespace NortaVio.DSS.Common.Utils.Extensions
{
    /// <summary>
    /// Перевод времени в Unix-время (секунды) и обратно.
    /// </summary>
    public static class DateTimeExtensions
    {
        public static long ToUnixTime(this DateTime dateTime)
        {
            return new DateTimeOffset(dateTime.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(dateTime, DateTimeKind.Utc) : dateTime).ToUnixTimeSeconds();
        }

        /// <summary>
        /// Время в UTC.
        /// </summary>
        public static DateTime FromUnixTime(this long unixTime)
        {
            return DateTimeOffset.FromUnixTimeSeconds(unixTime).UtcDateTime;
        }
    }
}
