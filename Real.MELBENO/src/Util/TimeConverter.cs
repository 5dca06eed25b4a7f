using System;

namespace Real.MELBENO.Util
{
    /// <summary>
    /// Converts between DateTime and Unix time stamps (seconds since 1970-01-01 UTC).
    /// </summary>
    public static class TimeConverter
    {
        public static long GetUnixTime(this DateTime time)
        {
            return new DateTimeOffset(time).ToUnixTimeSeconds();
        }

        public static long GetUnixTime()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        /// <summary>
        /// Local time of the stamp; an empty or unreadable stamp gives 1970 (long expired).
        /// </summary>
        public static DateTime UnixTimeStampToDateTime(this string timeStamp)
        {
            long seconds;
            long.TryParse(timeStamp, out seconds);
            return DateTimeOffset.FromUnixTimeSeconds(seconds).LocalDateTime;
        }
    }
}
