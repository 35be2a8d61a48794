/*
 * Converts between DateTime values and Unix time, counted as fractional seconds from midnight on 1
 * January 1970.
 */
using System;

namespace Syranex.LearningAPI.Util
{
    internal static class DateExtension
    {
        internal static double ToUnixTimestamp(DateTime dateTime)
        {
            // Subtraction ignores DateTimeKind, so a local input is measured as if it were UTC;
            // for example, 2 January 1970 gives 86400.
            TimeSpan span = dateTime - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return span.TotalSeconds;
        }

        public static DateTime ConvertUnixtimeToDatetime(double unixtime)
        {
            // Unix timestamp is seconds past epoch
            DateTime dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            dtDateTime = dtDateTime.AddSeconds(unixtime);
            return dtDateTime;
        }
    }
}
