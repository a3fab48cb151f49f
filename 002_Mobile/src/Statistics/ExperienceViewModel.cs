/*
 * Feeds the experience chart and its labels from the user profile. FetchData plots each day's
 * experience points through the base chart logic, and the text properties read the current level,
 * XP bounds and daily average from UserProfile.Retrieve on every access. After each base reload,
 * level marker labels are recomputed from the first and last plotted values: one for a level
 * threshold crossed inside the plotted range, and one for the next threshold if it fits in the
 * headroom above the top point.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using SolvoVia.Common;
using SolvoVia.UserData.Gamification;
using MobileBackend.UserData;

namespace Mobile.Statistics
{
    public class ExperienceViewModel : ChartViewModel
    {
        public int ExperiencePoints
        {
            get
            {
                return (int)UserProfile.Retrieve().experiencePoints.value;
            }
        }

        public string AverageVelocityText
        {
            get
            {
                return Localization.Translate("average increase since") + " " + UserProfile.Retrieve().creationTime.Date.ToString("dd MMM yyyy", new CultureInfo("en-GB"));
            }
        }

        public double AverageExperiencePointsPerDay
        {
            get
            {
                return UserProfile.Retrieve().averageExperiencePointsPerDay;
            }
        }

        /// <summary>
        /// Shows at most one decimal and drops a trailing zero, so 2.46 becomes "2.5" and 2.0
        /// becomes "2".
        /// </summary>
        public string AverageExperiencePointsPerDayString
        {
            get
            {
                return string.Format("{0:0.#}", this.AverageExperiencePointsPerDay);
            }
        }

        public float ExperiencePointsProgress
        {
            get
            {
                return (float)UserProfile.Retrieve().percentsToNextLevel;
            }
        }

        public int UserLevelValue
        {
            get
            {
                return UserProfile.Retrieve().userLevel.value;
            }
        }

        public string MinExperiencePointsString
        {
            get
            {
                // Three lines: the localized word for level with the current level number, that
                // level's starting XP, then the localized XP word.
                return Localization.Translate("level") + " " + this.UserLevelValue + Environment.NewLine + this.MinExperiencePoints.ToString() + Environment.NewLine + Localization.Translate("XP");
            }
        }

        public string MaxExperiencePointsString
        {
            get
            {
                // Same layout as the minimum label, but for the next level number and the XP
                // needed to reach it.
                return Localization.Translate("level") + " " + (this.UserLevelValue + 1) + Environment.NewLine + this.MaxExperiencePoints.ToString() + Environment.NewLine + Localization.Translate("XP");
            }
        }

        public async Task FetchData()
        {
            await FetchData(s => s.experiencePoints.value);
        }

        int MinExperiencePoints
        {
            get
            {
                return (int)UserProfile.Retrieve().userLevel.levelPoints.value;
            }
        }

        int MaxExperiencePoints
        {
            get
            {
                return (int)UserProfile.Retrieve().nextLevelExperiencePoints.value;
            }
        }

        public List<LevelLabelItem> LevelLabelItems { get; private set; } = new List<LevelLabelItem>();

        /// <summary>
        /// Level labels depend on the freshly filled ChartData, so they must be rebuilt after the
        /// base reload.
        /// </summary>
        public override void ReloadData(int segmentIndex)
        {
            base.ReloadData(segmentIndex);

            this.ProcessLevelItems();
        }

        /// <summary>
        /// Rebuilds the list from scratch; with no plotted data it stays empty.
        /// </summary>
        void ProcessLevelItems()
        {
            LevelLabelItems.Clear();

            if (ChartData.Count > 0)
            {

                // First and last points are treated as the range bounds because the series is
                // ordered oldest first and experience points are plotted per day.
                var minValue = (int)ChartData.First();
                var maxValue = (int)ChartData.Last();

                var bronzeLevel = UserLevel.Get(new ExperiencePoints(maxValue));
                var bronzeLevelPointsStart = (int)bronzeLevel.levelPoints.value;
               
                // The current top level's threshold is labelled only if it lies within the plotted
                // range and is not level 1.
                if (minValue <= bronzeLevelPointsStart 
                        && bronzeLevelPointsStart <= maxValue 
                        && bronzeLevel.value != 1)
                {
                    LevelLabelItems.Add(
                        new LevelLabelItem(Localization.Translate("level") + " " + bronzeLevel.value,
                                           bronzeLevel.levelPoints.value,
                                           Mobile.Tools.Color.DorlezoBlueColor()));
                }

                // With no further level there is no upper marker to place.
                var bronzeLevelToShow = bronzeLevel.GetNextUserLevel();

                if (bronzeLevelToShow == null)
                {
                    return;
                }

                var bronzeLevelPointsEnd = (int)bronzeLevelToShow.levelPoints.value;
               
                // The next threshold must fall between the top value and the headroom above it.
                // With min 100 and max 600 the range is 500 and headroom is 500 × 0.2 = 100, so a
                // threshold from 600 to 700 is labelled.
                if (maxValue <= bronzeLevelPointsEnd 
                        && bronzeLevelPointsEnd <= (maxValue + (maxValue - minValue) * (1 - this.RPlotterFillingValue))) 
                {
                    LevelLabelItems.Add(
                        new LevelLabelItem(Localization.Translate("level") + " " + bronzeLevelToShow.value,
                                           bronzeLevelToShow.levelPoints.value,
                                           Mobile.Tools.Color.Bronze()));
                }
            }
        }
    }
}
