using System;

namespace Common
{
    public static class DateTimeTrimmer
    {
        /// <summary>
        /// The time without its fractions of a second, as the database keeps it
        /// </summary>
        public static DateTime TrimToSeconds(DateTime time)
        {
            return new DateTime(time.Ticks - time.Ticks % TimeSpan.TicksPerSecond, time.Kind);
        }
    }
}
