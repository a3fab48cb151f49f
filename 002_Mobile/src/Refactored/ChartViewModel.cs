/*
 * Turns DailyStatisticsAll, which must be filled first, into chart points and x-axis dates for a
 * week, month or year view. ReloadData filters by age, sorts, titles and fills
 * ChartStatisticObjects and ChartDates index for index. With at most one statistic in range it
 * hands over to ProcessFewDays, which builds a two-point chart. StartFromZero and
 * EmptyTitleInserted tell the view which path ran.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SolvoVia.Common;

using Mobile.Extentions;
using Mobile.Model;

namespace Mobile.Refactored
{
    public class ChartViewModel
    {
        protected List<DailyChartObjectAdapter> LastStatistics { get; set; } = new List<DailyChartObjectAdapter>();
        public List<DailyChartObjectAdapter> ChartStatisticObjects { get; private set; } = new List<DailyChartObjectAdapter>();
        public List<DateTime> ChartDates { get; set; } = new List<DateTime>();
        public List<DailyChartObjectAdapter> DailyStatisticsAll { get; set; }
        public bool StartFromZero { get; private set; }
        protected ChartDataPeriod Period { get; set; }

        public ChartViewModel()
        {
            DailyStatisticsAll = new List<DailyChartObjectAdapter>();
        }

        /// <summary>Creates new items for points chart. Will be called after statisticsAll was updated.</summary>
        public virtual void ReloadData(int segmentIndex)
        {
            // The segment index is cast straight to ChartDataPeriod, so the segment order must
            // match the enum.
            Period = (ChartDataPeriod)segmentIndex;

            StartFromZero = false;
            EmptyTitleInserted = false;

            ChartStatisticObjects.Clear();
            ChartDates.Clear();

            // Keeps statistics less than GetAmountOfDays old, counted in fractional days; for a
            // week, one 6.5 days old stays and one 7.2 days old is dropped.
            LastStatistics = DailyStatisticsAll
                .Where(s => (DateTime.Now - s.date).TotalDays < GetAmountOfDays())
                .OrderBy(s => s.date)
                .ToList();

            if (LastStatistics.Count <= 1)
            {
                ProcessFewDays();
                return;
            }

            if(Period == ChartDataPeriod.Year)
            {
                // The year view titles only the first statistic of each calendar month with its
                // abbreviated month name. These are the instances held in DailyStatisticsAll, so
                // their Title changes in place.
                LastStatistics
                    .GroupBy(p => new { p.date.Year, p.date.Month })
                    .Select(g => g.ToList()).ToList()
                    .ForEach(listOfStat =>
                        {
                                var first = listOfStat.First();
                            first.Title = first.date.ToString("MMM", new System.Globalization.CultureInfo("en-GB"));
                            ChartStatisticObjects.AddRange(listOfStat);
                        }
                    );
            }
            else if(Period == ChartDataPeriod.Month || Period == ChartDataPeriod.Week)
            {
                // Month and week views use deep copies, so titles stay out of DailyStatisticsAll.
                // Assigning the list before titling lets GetChartTitleFormat see the full count.
                ChartStatisticObjects = LastStatistics.Clone().ToList();
                ChartStatisticObjects.ForEach(adapter => adapter.Title = GetChartTitleFormat(adapter.date));
            }

            ChartDates = LastStatistics.Select(s => s.date).ToList();

            // When no statistic lies outside the period and the first one has points, a zero
            // adapter with an empty title goes in front so the line starts at zero; its date is
            // inserted at the same index to keep both lists aligned.
            if (ChartStatisticObjects.Count == DailyStatisticsAll.Count && ChartStatisticObjects.ElementAt(0).points != 0)
            {
                ChartStatisticObjects.Insert(0, new DailyChartObjectAdapter());

                // For a year the extra date is set back from the first statistic by its day of month
                // plus one; otherwise it is the day before the first statistic.
                DateTime newAdapterDate = Period == ChartDataPeriod.Year 
                    ? LastStatistics.ElementAt(0).date.AddDays(-(LastStatistics.ElementAt(0).date.Day + 1) ) 
                    : LastStatistics.ElementAt(0).date.AddDays(-1);
                ChartDates.Insert(0, newAdapterDate);
                EmptyTitleInserted = true;
            }
        }

        public bool EmptyTitleInserted { get; private set; }

        public virtual bool IsRestricted
        {
            // True when there are no statistics, or when the last one in list order (the list is
            // unsorted here) has zero points.
            get 
            {
                if (DailyStatisticsAll.Count() == 0)
                    return true;

                if (DailyStatisticsAll.Last().points == 0) { return true; }
                return false; 
            }
        }

        public const float KMinimumDistanceBetweenPoints = 30f;
        /// <summary>
        /// ExperienceViewModel allows level labels up to 1 minus this value, 0.2 by default, of the
        /// point range above the top point.
        /// </summary>
        public virtual float RPlotterFillingValue { get; } = 0.8f;

        /// <summary>
        /// More than seven points get only the day number, such as "15"; seven or fewer get month
        /// and day, such as "Mar,15".
        /// </summary>
        private string GetChartTitleFormat(DateTime date)
        {
            if (ChartStatisticObjects.Count() > 7)
                return date.Day.ToString();
            else
                return date.ToString("MMM,dd", new System.Globalization.CultureInfo("en-GB"));
        }

        private int GetAmountOfDays()
        {
            if (Period == ChartDataPeriod.Week)
                return 7;//WaekIndex
            else if (Period == ChartDataPeriod.Month)
                return 30; //Month Index
            else
                return 365;//Year Index
        }

        // Example situation for 1 day  yeasterday: 11, today: 22 ------> when I convert adapters to chart points (ChartStatisticObjects) 
        // without this method it will be 22, 22
        private void ProcessFewDays()
        {
            int allDailyStatisticsCount = DailyStatisticsAll.Count();

            // No statistic in range but some exist: the newest by list position is copied twice
            // and drawn flat from seven days ago to now.
            if (!LastStatistics.Any() && allDailyStatisticsCount > 0)
            {
                var lastStatOfAll = DailyStatisticsAll.ElementAt(allDailyStatisticsCount - 1);
                var copyOfLastStatOfAll1 = lastStatOfAll.DeepCopy();
                copyOfLastStatOfAll1.Title = DateTime.Now.AddDays(-7).ToString("MMM,dd", new System.Globalization.CultureInfo("en-GB"));

                var copyOfLastStatOfAll2 = lastStatOfAll.DeepCopy();
                copyOfLastStatOfAll2.Title = DateTime.Now.ToString("MMM,dd", new System.Globalization.CultureInfo("en-GB"));

                ChartStatisticObjects = new List<DailyChartObjectAdapter> { copyOfLastStatOfAll1, copyOfLastStatOfAll2 };
                ChartDates = new List<DateTime> { DateTime.Now.AddDays(-7), DateTime.Now };
            }
            else if (LastStatistics.Any() && allDailyStatisticsCount > 0)
            {
                // One statistic in range: it follows the second-to-last entry of
                // DailyStatisticsAll by position, or a zero adapter if there is none, so the line
                // rises from the previous value.
                var lastStat = LastStatistics.ElementAt(0).DeepCopy();
                lastStat.Title = lastStat.date.ToString("MMM,dd", new System.Globalization.CultureInfo("en-GB"));
                DailyChartObjectAdapter previousLastStat = allDailyStatisticsCount > 1
                    ? DailyStatisticsAll.ElementAt(allDailyStatisticsCount - 2)
                    : new DailyChartObjectAdapter();
                ChartStatisticObjects = new List<DailyChartObjectAdapter> { previousLastStat, lastStat };
                // For a year, the start goes back from now by the statistic's month number plus
                // one (month 4 gives five months) and ends at its date; other periods span two
                // hours from its date.
                var defaultDate = Period == ChartDataPeriod.Year ? DateTime.Now.AddMonths(-(LastStatistics.ElementAt(0).date.Month + 1)) : LastStatistics.ElementAt(0).date;
                var startDateForThisDataSet = defaultDate;
                var endDateForThisDataSet = Period == ChartDataPeriod.Year ? LastStatistics.ElementAt(0).date : defaultDate.AddHours(2);
                ChartDates = new List<DateTime> { startDateForThisDataSet, endDateForThisDataSet };
            }

            // Set on every path through this method, even when DailyStatisticsAll is empty and
            // both lists stay cleared.
            StartFromZero = true;
        }

    }
}
