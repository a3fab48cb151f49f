using System;
using System.Collections.Generic;
using SolvoVia.Common;
using SolvoVia.UserData.Gamification;
using JetBrains.Annotations;
using SQLite;

namespace SolvoVia.UserData
{
    /// <summary>
    /// A stored, synced row with one calendar day's learning statistics.
    /// </summary>
    [Synchronizable]
    public class DailyStatisticsData : BaseDatabaseObject
    {
        /// <summary>
        /// One row per day: the key is the day count since the epoch.
        /// </summary>
        [PrimaryKey, Column("id")]
        public override string databasePrimaryKey
        {
            get { return SystemDate.DaysSinceEpoch(date).ToString(); }
            // The key is always derived from date, so a value written by SQLite is dropped.
            set { /* here for sqlite */ }
        }

        public DateTime date;

        /// <summary>
        /// The user's running total at the end of the day.
        /// </summary>
        public ExperiencePoints experiencePoints;

        /// <summary>
        /// The points earned on this day alone.
        /// </summary>
        public ExperiencePoints dailyExperiencePoints;

        [CanBeNull]
        public IntelligentHintStatistics intelligentHintStatistics;

        /// <summary>
        /// Per subject id, the number of cards whose highest phase is the key.
        /// </summary>
        public Dictionary<string, Dictionary<int, int>> maxPhasesStatistics = new Dictionary<string, Dictionary<int, int>>();

        protected DailyStatisticsData()
        {
        }

        protected DailyStatisticsData(DateTime date)
        {
            this.date = date;
        }
    }
}
