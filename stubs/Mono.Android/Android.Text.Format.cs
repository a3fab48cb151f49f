// Stand-in for Xamarin.Android (Mono.Android): Android.Text.Format. Plain: date helpers computed with the BCL.
using System;

namespace Android.Text.Format
{
    public static class DateUtils
    {
        public const long SecondInMillis = 1000, MinuteInMillis = 60000, HourInMillis = 3600000, DayInMillis = 86400000, WeekInMillis = 604800000;
        public static bool IsToday(long when) => DateTimeOffset.FromUnixTimeMilliseconds(when).LocalDateTime.Date == DateTime.Now.Date;
    }
}
