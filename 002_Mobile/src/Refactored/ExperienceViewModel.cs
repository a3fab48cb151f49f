/*
 * Extends the chart with experience data and level-threshold labels. FetchData loads every daily
 * statistic from the backend into DailyStatisticsAll. ReloadData then builds the chart through the
 * base class before ProcessLevelItems reads its first and last points, so FetchData must finish
 * before a reload. The remaining properties re-read the stored user profile on every access and
 * format it for display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using SolvoVia.Common;
using SolvoVia.UserData;
using SolvoVia.UserData.Gamification;

using Mobile.Model;

using MobileBackend.UserData;

namespace Mobile.Refactored
{
    public class ExperienceViewModel : ChartViewModel
    {
        public List<LevelLabelItem> LevelLabelItems { get; private set; } = new List<LevelLabelItem>();

        public int ExperiencePoints => (int)UserProfile.Retrieve().experiencePoints.value;

        public string AverageVelocityText => Localization.Translate("average increase since") + " " + UserProfile.Retrieve().creationTime.Date.ToString("dd MMM yyyy", new System.Globalization.CultureInfo("en-GB"));
        public double AverageExperiencePointsPerDay => UserProfile.Retrieve().averageExperiencePointsPerDay;
        /// <summary>
        /// The "0.#" format keeps at most one decimal, so 3.46 becomes "3.5" and 3.0 becomes "3".
        /// </summary>
        public string AverageExperiencePointsPerDayString => string.Format("{0:0.#}", AverageExperiencePointsPerDay);
        public float ExperiencePointsProgress => (float)UserProfile.Retrieve().percentsToNextLevel;
        public int UserLevelValue => UserProfile.Retrieve().userLevel.value;
        /// <summary>
        /// Yields three lines: the translated word for level with its number, the threshold points,
        /// and the translated XP unit.
        /// </summary>
        public string MinExperiencePointsString => $"{Localization.Translate("level")} {UserLevelValue.ToString()}{System.Environment.NewLine + MinExperiencePoints.ToString()}{System.Environment.NewLine + Localization.Translate("XP")}";
        public string MaxExperiencePointsString => $"{Localization.Translate("level")} {(UserLevelValue + 1).ToString()}{System.Environment.NewLine + MaxExperiencePoints.ToString()}{System.Environment.NewLine + Localization.Translate("XP")}";
        private int MinExperiencePoints => (int)UserProfile.Retrieve().userLevel.levelPoints.value;
        private int MaxExperiencePoints => (int)UserProfile.Retrieve().nextLevelExperiencePoints.value;

        public async Task FetchData()
        {
            List<DailyStatistics> statistics = await DailyStatistics.GetAll();
            // Replaces the whole list; the chart lists change only on the next ReloadData.
            DailyStatisticsAll = statistics.Select(s => new DailyChartObjectAdapter(s)).ToList();
        }

        public override void ReloadData(int segmentIndex)
        {
            base.ReloadData(segmentIndex);

            ProcessLevelItems();
        }

        private void ProcessLevelItems()
        {
            LevelLabelItems.Clear();

            if (ChartStatisticObjects.Count > 0)
            {
                // The first and last points bound the visible range, and the first may be the zero
                // point that ReloadData inserted.
                var minPoints = (int)ChartStatisticObjects.First().points;
                var maxPoints = (int)ChartStatisticObjects.Last().points;

                var levelAtMax = UserLevel.Get(new ExperiencePoints(maxPoints));
                var levelAtMaxExperiencePoints = (int)levelAtMax.levelPoints.value;

                // Labels the current level's threshold when it lies inside the visible range,
                // except for level 1.
                if (minPoints <= levelAtMaxExperiencePoints &&
                    levelAtMaxExperiencePoints <= maxPoints &&
                    levelAtMax.value != 1)
                {
                    LevelLabelItems.Add(new LevelLabelItem($"{Localization.Translate("level")} {levelAtMax.value}", levelAtMax.levelPoints.value, Tools.Color.DorlezoBlueColor()));
                }

                var nextLevel = levelAtMax.GetNextUserLevel();

                if (nextLevel == null)
                {
                    return;
                }

                var nextLevelExperiencePoints = (int)nextLevel.levelPoints.value;

                // The next level is labelled only when its threshold lies in a headroom of 1 minus
                // RPlotterFillingValue of the range above the top point: with points from 100 to
                // 600 and the default 0.2, the limit is 700, so 650 is shown and 750 is not.
                if (maxPoints <= nextLevelExperiencePoints && nextLevelExperiencePoints <= maxPoints + (maxPoints - minPoints) * (1f-RPlotterFillingValue))
                {
                    LevelLabelItems.Add(new LevelLabelItem($"{Localization.Translate("level")} {nextLevel.value}", nextLevel.levelPoints.value, Tools.Color.Bronze()));
                }

            }
        }
    }
}
