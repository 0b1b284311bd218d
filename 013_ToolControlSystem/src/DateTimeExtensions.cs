/*
 * Converts between DateTime and Unix epoch seconds.
 */
using System;

namespace ToolControlSystem
{
    public static class DateTimeExtensions
    {
        public static Int64 ToEpoch(this DateTime theDate)
        {
            // The DateTimeOffset constructor treats a Utc Kind as UTC and a Local or Unspecified
            // Kind as local time. Fractions of a second are dropped.
            return new DateTimeOffset(theDate).ToUnixTimeSeconds();
        }

        public static DateTime FromEpochToDateTime(this Int64 epoch)
        {
            // The result always has Kind Utc, even if the epoch came from a local DateTime.
            return DateTimeOffset.FromUnixTimeSeconds(epoch).UtcDateTime;
        }
    }
}
