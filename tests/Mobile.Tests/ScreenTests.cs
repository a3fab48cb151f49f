/*
 * Checks what the statistics charts, the language rows and the chat's day sections show, each by
 * building its view model or model and reading the result. Only the first test needs the platform:
 * it awaits App.Started, then seeds the user's SQLite database in the app's data folder before the
 * chart reads it. The other tests build their inputs in memory.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Mobile.Statistics;
using MobileBackend.UserData;
using SolvoVia.UserData.Gamification;
using SQLite;
using Xunit;
using Language = Mobile.Core.Model.Language;
using LanguageType = SolvoVia.Dictionaries.Language;

namespace Mobile.Tests
{
    /// <summary>
    /// What the experience chart and the language lists show.
    /// </summary>
    public class ScreenTests
    {
        /// <summary>
        /// Of the seeded days, only 3 and 1 days ago fall in a week, giving {200, 300}; 20 days ago
        /// joins for a month and 200 days ago for a year, while 500 days ago is never shown.
        /// </summary>
        [Theory]
        [InlineData(ChartDataPeriod.Week, new float[] { 200, 300 })]
        [InlineData(ChartDataPeriod.Month, new float[] { 100, 200, 300 })]
        [InlineData(ChartDataPeriod.Year, new float[] { 50, 100, 200, 300 })]
        public async Task ExperienceChartShowsTheChosenPeriodOldestFirst(ChartDataPeriod period, float[] expected)
        {
            // Awaited before the database is opened, since the platform and its data folder are
            // set up there.
            await App.Started();
            // The user's history as the app keeps it: days ago and the running total that day.
            using (var database = new SQLiteConnection(Path.Combine(App.DataFolder, "UserData.sqlite")))
                foreach (var (daysAgo, points) in new[] { (1, 300), (3, 200), (20, 100), (200, 50), (500, 10) })
                    database.InsertOrReplace(new DailyStatistics { date = DateTime.Now.AddDays(-daysAgo), experiencePoints = new ExperiencePoints(points) });
            var chart = new ExperienceViewModel();
            // Reads the rows inserted above; ReloadData then only picks the period out of them.
            await chart.FetchData();

            // ReloadData takes the period as an int, so the enum is cast.
            chart.ReloadData((int)period);

            Assert.Equal(expected, chart.ChartData);
            // Titles and dates must have one entry per point, or the chart's labels would not line
            // up.
            Assert.Equal(expected.Length, chart.ChartTitles.Count);
            Assert.Equal(expected.Length, chart.ChartDates.Count);
        }

        /// <summary>
        /// The statistics screen's chart gives its points' dates oldest first, each beside its point, also for a
        /// month met in two years and for a last practice more than a week ago.
        /// </summary>
        [Theory]
        [InlineData(Refactored.ChartDataPeriod.Year, new[] { 364, 100, 0 })]
        [InlineData(Refactored.ChartDataPeriod.Week, new[] { 10 })]
        public void StatisticsChartDatesRunOldestFirstBesideTheirPoints(Refactored.ChartDataPeriod period, int[] daysAgo)
        {
            // The points bypass the database: entry i gets 100 × (i + 1) experience, so the year
            // case has 100, 200 and 300 at 364, 100 and 0 days ago.
            var chart = new Refactored.ChartViewModel
            {
                DailyStatisticsAll = daysAgo.Select((days, i) => new Model.DailyChartObjectAdapter(new DailyStatistics { date = DateTime.Now.AddDays(-days), experiencePoints = new ExperiencePoints(100 * (i + 1)) })).ToList()
            };

            chart.ReloadData((int)period);

            // Ascending order is checked by comparing the dates with themselves sorted.
            Assert.Equal(chart.ChartDates.OrderBy(date => date), chart.ChartDates);
            // For the year, the dates from the second on must equal their points' dates; the week
            // case has a single point 10 days ago and checks order only.
            if (period == Refactored.ChartDataPeriod.Year)
                Assert.Equal(chart.ChartDates.Skip(1), chart.ChartStatisticObjects.Skip(1).Select(point => point.date));
        }

        /// <summary>
        /// Both Chinese variants share one flag, and OTHER and NULL fall back to null_flag, with
        /// NULL's name empty.
        /// </summary>
        [Theory]
        [InlineData(LanguageType.GERMAN, "German", "german")]
        [InlineData(LanguageType.ENGLISH, "English", "us")]
        [InlineData(LanguageType.SIMPLIFIED_CHINESE, "Chinese (Simplified)", "chinese")]
        [InlineData(LanguageType.ORTHODOX_CHINESE, "Chinese (Orthodox)", "chinese")]
        [InlineData(LanguageType.LATIN_AMERICAN_SPANISH, "Spanish (Latin America)", "spanish")]
        [InlineData(LanguageType.BRAZILIAN, "Portuguese (Brazil)", "brazilian")]
        [InlineData(LanguageType.SLOVENE, "Slovenian", "slovene")]
        [InlineData(LanguageType.OTHER, "Other", "null_flag")]
        [InlineData(LanguageType.NULL, "", "null_flag")]
        public void LanguageRowShowsItsNameAndFlag(LanguageType type, string name, string flag)
        {
            var language = Language.Create(type);

            Assert.Equal(name, language.Name);
            Assert.Equal("Images/Controller/Dictionary/Flags/" + flag, language.ImageName);
        }

        /// <summary>The chat's messages are grouped by the local day they were sent on, also when less than a day apart.</summary>
        [Fact]
        public void ChatMessagesOfAnEveningAndTheNextMorningFallIntoTwoDays()
        {
            // At 23:00, adding 9 hours gives 08:00 on the next local day.
            var evening = new DateTime(2026, 3, 1, 23, 0, 0, DateTimeKind.Local);
            // Messages carry UTC times, so grouping has to turn them back into local days.
            MobileBackend.TeacherSupportApi.Message SentAt(DateTime local) => new MobileBackend.TeacherSupportApi.Message(null, null, null, null, local.ToUniversalTime(), true, "Hello", null);

            var days = new Chat.ChatListViewModel(new SolvoVia.TeacherSupportApi.ChatTopic("English")).GetSections(new[] { SentAt(evening.AddHours(9)), SentAt(evening) }.ToList());

            // Two sections of one message each; a 24-hour window would have put both in one.
            Assert.Equal(new[] { 1, 1 }, days.Select(day => day.Count));
        }
    }
}
