using System;

namespace SolvoVia.Common
{
    /// <summary>
    /// The application clock. It runs with the real clock, moved by an offset that debug users and
    /// dummy statistics set; ResetCurrentDate takes the offset away again.
    /// </summary>
    public static class SystemDate
    {
        private static readonly DateTime epoch = new DateTime(1970, 1, 1);

        private static long offsetTicks;

        public static DateTime MaxValue => DateTime.MaxValue;

        public static DateTime now => DateTime.Now.AddTicks(System.Threading.Interlocked.Read(ref offsetTicks));

        /// <summary>
        /// Moves the clock so that it reads the given date now; it goes on running from there.
        /// </summary>
        public static void SetCurrentDate(DateTime date)
        {
            System.Threading.Interlocked.Exchange(ref offsetTicks, (date - DateTime.Now).Ticks);
        }

        public static void ResetCurrentDate()
        {
            System.Threading.Interlocked.Exchange(ref offsetTicks, 0);
        }

        public static void AddTimeToCurrentDay(TimeSpan time)
        {
            System.Threading.Interlocked.Add(ref offsetTicks, time.Ticks);
        }

        /// <summary>
        /// Whole calendar days from 1 January 1970 to the given date.
        /// </summary>
        public static int DaysSinceEpoch(DateTime date)
        {
            return (int) (date.Date - epoch).TotalDays;
        }
    }
}
