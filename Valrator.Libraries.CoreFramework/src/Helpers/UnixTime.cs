using System;


namespace Valrator.Libraries.CoreFramework.Helpers
{
    /// <summary>
    ///  Class that provides helper methods for Unix time
    /// </summary>
    public static class UnixTime
    {
        /// <summary>
        /// UTC point in time that represents the start of the standard Unix epoch (00:00:00 1/1/1970 in UTC).
        /// </summary>
        public static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Converts a Unix timestamp to its corresponding DateTime value.
        /// </summary>
        /// <param name="unixTime">The unix timestamp to convert.</param>
        /// <returns>The DateTime value represented by the specified Unix timestamp.</returns>
        public static DateTime FromUnixTime(Int32 unixTime)
        {
            // The result always has DateTimeKind.Utc. For example, 86400 gives 1970-01-02 00:00:00
            // UTC.
            return UnixEpoch.AddSeconds(unixTime);
        }

        /// <summary>
        /// Converts a Unix timestamp to its corresponding DateTime value.
        /// </summary>
        /// <param name="unixTime">The unix timestamp to convert.</param>
        /// <returns>The DateTime value represented by the specified Unix timestamp.</returns>
        public static DateTime FromUnixTime(Double unixTime)
        {
            if (unixTime < Int32.MinValue || unixTime > Int32.MaxValue)
                throw new ArgumentOutOfRangeException("unixTime", unixTime, "The double value must be convertable to an Int32.");

            // The cast truncates toward zero, so 1.9 becomes 1 and -1.9 becomes -1.
            return FromUnixTime((Int32)unixTime);
        }
        /// <summary>
        /// Converts a DateTime value to a Unix timestamp.
        /// </summary>
        /// <param name="timestamp">The DateTime value to convert.</param>
        /// <returns>The Unix timestamp representing the specified DateTime value.</returns>
        public static Int32 ToUnixTime(DateTime timestamp)
        {
            // MinValue and MaxValue are mapped to 0 and Int32.MaxValue before ToUniversalTime
            // runs. Converting those values could shift them outside the DateTime range.
            if (timestamp == DateTime.MinValue)
                return 0;

            if (timestamp == DateTime.MaxValue)
                return Int32.MaxValue;

            // Local and Unspecified kinds are both treated as local time and converted to UTC
            // first.
            TimeSpan timeSinceUnixEpoch = timestamp.ToUniversalTime() - UnixEpoch;

            if (timeSinceUnixEpoch.TotalSeconds < Int32.MinValue || timeSinceUnixEpoch.TotalSeconds > Int32.MaxValue)
                throw new ArgumentOutOfRangeException("timestamp", timestamp, 
                    "The timestamp cannot be less than 12/13/1901 20:45:52 UTC or greater than 1/19/2038 03:14:07 UTC");

            // Fractional seconds are dropped, so 1.7 seconds after the epoch gives 1.
            return (Int32)timeSinceUnixEpoch.TotalSeconds;
        }
    }
}
