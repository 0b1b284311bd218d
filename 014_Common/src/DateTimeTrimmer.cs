using System;

namespace Common
{
    public static class DateTimeTrimmer
    {
        /// <summary>
        /// Drops the fraction of a second, keeping the Kind.
        /// </summary>
        public static DateTime TrimToSeconds(this DateTime dateTime)
        {
            return new DateTime(dateTime.Ticks - dateTime.Ticks % TimeSpan.TicksPerSecond, dateTime.Kind);
        }
    }
}
