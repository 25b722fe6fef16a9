/*
 * Turns a count of seconds since the Unix epoch into a UTC DateTime. For example, 86400 gives
 * midnight UTC one day after the epoch.
 */
using System;

namespace Encore.Utilities
{
    /// <summary>
    /// Converts device time values.
    /// </summary>
    public static class Conversions
    {
        public static DateTime CtimeStructureToDateTime(uint ctime)
        {
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(ctime);
        }
    }
}
