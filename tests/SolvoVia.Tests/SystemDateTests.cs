using System;
using SolvoVia.Common;
using Xunit;

namespace SolvoVia.Tests
{
    /// <summary>
    /// The app clock that statistics and reminders read; debug settings and the dummy-statistics
    /// generator move it (SetCurrentDate, then AddTimeToCurrentDay day by day).
    /// </summary>
    public class SystemDateTests
    {
        static void AssertClose(DateTime expected, DateTime actual) =>
            Assert.True(Math.Abs((expected - actual).TotalSeconds) < 5, expected + " vs " + actual);

        [Fact]
        public void MovedClockRunsOnFromTheSetDateUntilReset()
        {
            var date = DateTime.Now.AddDays(-30);
            try
            {
                SystemDate.SetCurrentDate(date);
                AssertClose(date, SystemDate.now);
                SystemDate.AddTimeToCurrentDay(TimeSpan.FromDays(1));
                AssertClose(date.AddDays(1), SystemDate.now);
                Assert.True(SystemDate.now > date.AddDays(1)); // still running
            }
            finally
            {
                SystemDate.ResetCurrentDate();
            }
            AssertClose(DateTime.Now, SystemDate.now);
        }
    }
}
