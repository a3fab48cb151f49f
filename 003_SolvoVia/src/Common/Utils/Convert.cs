/*
 * Turns Unix timestamps into UTC DateTime values, counted from 1 January 1970 UTC in seconds or in
 * milliseconds.
 */
using System;

namespace SolvoVia.Common.Utils
{
    public static class Convert
    {
        public enum UnitType
        {
            Seconds,
            Milliseconds
        }

        private static readonly DateTime unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// A Unix timestamp (milliseconds unless told otherwise) as UTC time.
        /// </summary>
        public static DateTime FromUnixTimestamp(double timestamp, UnitType unit = UnitType.Milliseconds)
        {
            // Seconds are scaled to milliseconds, so 1.5 seconds becomes 1500; milliseconds pass
            // through unchanged.
            var milliseconds = unit == UnitType.Seconds ? timestamp * 1000 : timestamp;
            return unixEpoch.AddMilliseconds(milliseconds);
        }
    }
}
