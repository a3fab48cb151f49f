/*
 * Turns stored daily statistics into parallel chart series. A subclass calls FetchData with a
 * selector for the value to plot, which loads every statistic and creates the lists. Each
 * ReloadData then filters to the chosen period's window and fills ChartData, ChartTitles and
 * ChartDates index for index. When the window holds at most one entry, ProcessFewDays builds a
 * two-point line instead. StartFromZero and EmptyTitleInserted report which of these shapings
 * happened. FetchData must finish before ReloadData or IsRestricted, since both use the loaded
 * list and selector.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SolvoVia.Common;
using MobileBackend.UserData;

namespace Mobile.Statistics
{
    /// <summary>
    /// 
    ///     Instructions
    ///     
    ///     1) Create class named "...ViewModel: ChartViewModel"
    ///     2) Create fetch data with call: await FetchData(s => s.Points);
    ///     
    ///     3) Example
    ///     
    ///     public async Task FetchData()
    ///     {
    ///         await FetchData(s => s.Points);
    ///     }
    /// </summary>

    public class ChartViewModel
    {
        /// <summary>
        /// Fraction of the plot height the data fills; ExperienceViewModel uses the remaining 0.2
        /// of the value range as headroom above the top value.
        /// </summary>
        public readonly float RPlotterFillingValue = 0.8f;
        public const float KMinimumDistanceBetweenPoints = 30f;

        public List<DailyStatistics> DailyStatisticsAll
        {
            get;
            private set;
        }

        public List<float> ChartData { get; set; }
        public List<string> ChartTitles { get; set; }
        public List<DateTime> ChartDates { get; set; }

        public bool StartFromZero { get; private set; }
        public bool EmptyTitleInserted { get; private set; }

        protected ChartDataPeriod Period { get; set; }

        /// <summary>
        /// Selector stored by FetchData and used for every plotted value, so it must be set before
        /// any reload.
        /// </summary>
        Func<DailyStatistics, long> GetPoints { get; set;}
        List<DailyStatistics> LastStatistics { get; set; }

        protected async Task FetchData(Func<DailyStatistics, long> points)
        {
            ChartData = new List<float>();
            ChartTitles = new List<string>();
            ChartDates = new List<DateTime>();
            LastStatistics = new List<DailyStatistics>();

            DailyStatisticsAll = await DailyStatistics.GetAll();

            this.GetPoints = points;
        }

        /// <summary>
        /// The segment index is cast directly to ChartDataPeriod, so segment order must match the
        /// enum.
        /// </summary>
        public virtual void ReloadData(int segmentIndex)
        {
            Period = (ChartDataPeriod)segmentIndex;

            StartFromZero = false;
            EmptyTitleInserted = false;

            ChartData.Clear();
            ChartTitles.Clear();
            ChartDates.Clear();

            // Keeps entries younger than 7, 30 or 365 days, comparing fractional days, and sorts
            // them oldest first so series indices follow time.
            LastStatistics = DailyStatisticsAll
                .Where(s => (DateTime.Now - s.date).TotalDays < this.GetAmountOfDays())
                .OrderBy(s=>s.date)
                .ToList();

            if (LastStatistics.Count <= 1)
            {
                this.ProcessFewDays();
            }
            else
            {
                if (Period == ChartDataPeriod.Year)
                {
                    // Year view groups by calendar month: every entry still becomes a point, but
                    // only each month's first point gets a month title and the rest get empty
                    // strings. Three entries in one month give one title plus two blanks, keeping
                    // titles aligned with data.
                    LastStatistics.GroupBy(p => new { p.date.Year, p.date.Month })
                                  .Select(g => g.ToList())
                                  .ToList()
                                  .ForEach(
                                      listOfStat =>
                                      {
                                          ChartData.AddRange(listOfStat.Select(stat => (float)this.GetPoints(stat)));
                                          ChartTitles.Add(listOfStat.First().date.ToString("MMM", new System.Globalization.CultureInfo("en-GB")));
                                          ChartTitles.AddRange(this.GetEmptyStrings(listOfStat.Count - 1));
                                      });
                }

                if (Period == ChartDataPeriod.Month || Period == ChartDataPeriod.Week)
                {
                    ChartData = LastStatistics.Select(stat => (float)this.GetPoints(stat)).ToList();
                    // ChartData is assigned first, so GetChartTitleFormat sees the new point count
                    // when choosing its format.
                    ChartTitles = LastStatistics.Select(s => this.GetChartTitleFormat(s.date)).ToList();
                }

                ChartDates = LastStatistics.Select(s => s.date).ToList();

                // Equal counts mean every stored entry fell inside the window, so the history
                // starts within the period; a zero point is then prepended unless the first value
                // is already zero.
                if (ChartData.Count == DailyStatisticsAll.Count && ChartData.ElementAt(0) != 0)
                {
                    // For the year view the extra date is day d minus d+1 days, the second-to-last
                    // day of the previous month; otherwise it is one day before the first entry.
                    ChartData.Insert(0, 0); ChartTitles.Insert(0, ""); ChartDates.Insert(0, 
                        Period == ChartDataPeriod.Year
                            ? LastStatistics.ElementAt(0).date.AddDays(-(LastStatistics.ElementAt(0).date.Day + 1))
                            : LastStatistics.ElementAt(0).date.AddDays(-1));
                    
                    EmptyTitleInserted = true;
                }
            }
        }

        /// <summary>
        /// Reports restricted when nothing is stored or the newest stored entry's value, cast to
        /// int, is zero.
        /// </summary>
        public bool IsRestricted
        {
            get
            {
                if (DailyStatisticsAll.Count() == 0)
                {
                    return true;
                }

                if ((int)this.GetPoints(DailyStatisticsAll.Last()) == 0)
                {
                    return true;
                }
               
                return false;
            }
        }

        /// <summary>
        /// Yields counter empty strings, and none for zero or negative counts, so a one-entry month
        /// adds no blanks.
        /// </summary>
        IEnumerable<string> GetEmptyStrings(int counter)
        {
            if (counter <= 0)
            {
                yield break;
            }

            for (var i = 0; i < counter; i++)
                yield return "";
        }

        List<DailyStatistics> ReduceCount(List<DailyStatistics> resource, int count)
        {
            var result = new List<DailyStatistics>();
            result.Add(resource.First());

            var innerData = resource
                .Where(s => s.date.Day % 2 == 0
                             && s != resource.First()
                             && s != resource.Last()).ToList();

            result.AddRange(innerData);
            result.Add(resource.Last());

            return result;
        }

        /// <summary>
        /// More than seven points get day-number titles to save space; seven or fewer use the
        /// "MMM,dd" pattern with en-GB month names.
        /// </summary>
        string GetChartTitleFormat(DateTime date)
        {           
            return ChartData.Count() > 7
                    ? date.Day.ToString()
                    : date.ToString("MMM,dd", new System.Globalization.CultureInfo("en-GB"));
        }

        /// <summary>
        /// Any period other than Week or Month, including Year, uses a 365-day window.
        /// </summary>
        int GetAmountOfDays()
        {
            switch (Period)
            {
                case ChartDataPeriod.Week: return 7;
                case ChartDataPeriod.Month: return 30;
                default: return 365;
            }
        }

        /// <summary>
        /// Handles windows with zero or one entry by drawing two points. A lone zero-valued entry
        /// returns early, leaving the cleared series empty and StartFromZero false. No entries in
        /// the window plus stored history gives a flat line at the newest value across the last
        /// seven days. One entry pairs it with the second-newest stored entry, or a
        /// default-constructed one when only one exists. With no stored history at all the series
        /// stay empty but StartFromZero is still set.
        /// </summary>
        void ProcessFewDays()
        {
            if (LastStatistics.Count() == 1 && (int)GetPoints(LastStatistics.ElementAt(0)) == 0)
            {
                return;
            }

            var count = DailyStatisticsAll.Count();

            if (!LastStatistics.Any() && count > 0)
            {
                var entry = DailyStatisticsAll.ElementAt(count - 1);
                ChartData = new List<float>
                {
                    GetPoints(entry),
                    GetPoints(entry)
                };

                ChartTitles = new List<string>
                {
                    DateTime.Now.AddDays(-7).ToString("MMM,dd", new System.Globalization.CultureInfo("en-GB")),
                    DateTime.Now.ToString("MMM,dd", new System.Globalization.CultureInfo("en-GB"))
                };

                ChartDates = new List<DateTime>
                {
                    DateTime.Now.AddDays(-7),
                    DateTime.Now
                };
                
            }

            else if (LastStatistics.Any() && count > 0)
            {
                var first = LastStatistics.ElementAt(0);
                // Uses the second-newest stored entry because the newest one is normally the
                // single in-window entry.
                var other = count > 1 ? DailyStatisticsAll.ElementAt(count - 2) : new DailyStatistics();
                ChartData = new List<float>
                {
                    GetPoints(other),
                    GetPoints(first)
                };

                ChartTitles = new List<string>
                {
                    "",
                    first.date.ToString("MMM,dd", new System.Globalization.CultureInfo("en-GB"))
                };

                // Outside the year view the two points sit two hours apart starting at the entry's
                // date; in the year view the line runs from now minus (entry month + 1) months up
                // to the entry's date.
                var startedIn = Period != ChartDataPeriod.Year
                                ? LastStatistics.ElementAt(0).date
                                : DateTime.Now.AddMonths(-(LastStatistics.ElementAt(0).date.Month + 1));

                var endedIn = Period != ChartDataPeriod.Year
                            ? startedIn.AddHours(2)
                            : LastStatistics.ElementAt(0).date;

                ChartDates = new List<DateTime>
                {
                    startedIn,
                    endedIn
                };
            }

            StartFromZero = true;
        }
    }
}
