/*
 * Converts between DateTime and Unix seconds, storing UTC seconds and returning local time.
 */
using System;

namespace RDMSSystemEngine
{
    /// <summary>
    /// Unix timestamps (seconds) to and from local time.
    /// </summary>
    public static class Time
    {
        private static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static long ToUnixTimestamp(DateTime dateTime)
        {
            // The cast drops fractions, so 1.9 seconds past the epoch gives 1; a DateTime of
            // unspecified kind is read as local time.
            return (long)(dateTime.ToUniversalTime() - epoch).TotalSeconds;
        }

        public static DateTime ToDateTime(long timestamp)
        {
            return epoch.AddSeconds(timestamp).ToLocalTime();
        }

        public static DateTime? ToDateTime(long? timestamp)
        {
            return timestamp.HasValue ? ToDateTime(timestamp.Value) : (DateTime?)null;
        }
    }
}
