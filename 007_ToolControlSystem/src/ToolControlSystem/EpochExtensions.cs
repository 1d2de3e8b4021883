/*
 * Converts Unix seconds to a UTC DateTime; 0 gives the Unix epoch, and values outside the
 * DateTimeOffset range throw.
 */
using System;

namespace ToolControlSystem
{
    public static class EpochExtensions
    {
        public static DateTime FromEpochToDateTime(this long secondsSinceEpoch)
        {
            return DateTimeOffset.FromUnixTimeSeconds(secondsSinceEpoch).UtcDateTime;
        }
    }
}
