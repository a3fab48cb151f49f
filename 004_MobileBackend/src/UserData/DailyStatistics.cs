/*
 * Stores one learning-statistics record per calendar day in SqliteDatabase, keyed by the number of
 * days since the epoch. Each record carries a running experience total, the points earned that
 * day, intelligent-hint data, and per-subject counts of cards by maximum phase. Callers load or
 * create today's record with RetrieveTodaysStatistics, and UpdateCardsCounts keeps the phase
 * counts current as cards advance. On deserialization the record moves entries from an older
 * subject key to a newer one and writes itself back. CreateDummyStatistics fills past days with
 * random records by moving SystemDate back and stepping it forward again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using SolvoVia.Common;
using SolvoVia.UserData;
using SolvoVia.Content;
using SolvoVia.UserData.Gamification;
using JetBrains.Annotations;
using MobileBackend.ExerciseContent;

namespace MobileBackend.UserData {
    [Synchronizable]
    public class DailyStatistics : DailyStatisticsData {
        /// <summary>
        /// After deserialization, moves the phase statistics stored under the old subject key to
        /// the new key. This only runs when the old key is present.
        /// </summary>
        [OnDeserialized, UsedImplicitly]
        public void OnDeserialized(StreamingContext context)
        {
            // If there are no phase statistics at all, the record is left untouched and is not
            // stored again.
            if (AlpDebug.VerifyFails(maxPhasesStatistics != null)) {
                return;
            }

            if (maxPhasesStatistics.ContainsKey("navigate_b1+_intermediate")) {
                try {
                    var obsoleteStatistics = maxPhasesStatistics["navigate_b1+_intermediate"];
                    maxPhasesStatistics.Remove("navigate_b1+_intermediate");
                    // The old entry has already been removed at this point, so an early return
                    // here drops it rather than restoring it.
                    if(AlpDebug.VerifyFails(obsoleteStatistics!=null)) return;
                    // If the new key already exists, the old entry is discarded instead of being
                    // merged or overwriting the existing one.
                    if(AlpDebug.VerifyFails(!maxPhasesStatistics.ContainsKey("navigate_b1_plus_intermediate"))) return;
                    maxPhasesStatistics.Add("navigate_b1_plus_intermediate",obsoleteStatistics);
                } catch(Exception e) {
                    AlpDebug.Verify(false,$"Exception converting {nameof(DailyStatistics)}: {e}");
                } finally {
                    // Runs on every path once the old key was found, including early returns and
                    // exceptions, so the removal is persisted either way.
                    SqliteDatabase.Store(this);
                }
            }
        }

        /// <summary>
        /// Gives one ID per calendar day. For example, a date whose DaysSinceEpoch is 19000 gets
        /// the ID "19000", so every call on that day maps to the same record.
        /// </summary>
        static string GetId(DateTime date) {
            return SystemDate.DaysSinceEpoch(date).ToString();
        }

        public static async Task<DailyStatistics> RetrieveTodaysStatistics()
        {
            // The date is captured once, so the ID and the new record's date always agree, even if
            // the clock passes midnight during the call.
            var currentDate = SystemDate.now;
            return await SqliteDatabase.GetOrCreate(GetId(currentDate), () => new DailyStatistics(currentDate)).ConfigureAwait(false);
        }

        public static Task<List<DailyStatistics>> GetAll() {
            return SqliteDatabase.GetAll<DailyStatistics>();
        }

        public static async Task<SubjectStatistics> GetSubjectStatistics(Subject subject)
        {
            return await SubjectStatistics.Create(subject).ConfigureAwait(false);
        }

        /// <summary>
        /// Adds together every stored day's hint statistics, starting from a fresh instance and
        /// skipping days that have none. With no stored days, the empty starting instance is
        /// returned. No division happens here.
        /// </summary>
        public static async Task<IntelligentHintStatistics> GetAverageIntelligentHintStatistics()
        {
            var result = new IntelligentHintStatistics();
            var data = await GetAll().ConfigureAwait(false);
            foreach (var daily in data)
            {
                if (daily.intelligentHintStatistics != null)
                {
                    result += daily.intelligentHintStatistics;
                }
            }
            return result;
        }

        [UsedImplicitly]
        public DailyStatistics()
        {
            // Starts both point counters at zero for instances created without a date.
            experiencePoints = new ExperiencePoints(0);
            dailyExperiencePoints = new ExperiencePoints(0);
        }

        /// <summary>
        /// Used for creating a data structure for the current date
        /// </summary>
        public DailyStatistics(DateTime currentDate) : base(currentDate)
        {
	        var userProfile = UserProfile.Retrieve();
            // Takes a snapshot of the profile's running total when the day's record is created.
            // Points earned that day are counted separately, starting from zero.
            experiencePoints = userProfile.experiencePoints;
            dailyExperiencePoints = new ExperiencePoints(0);
        }

        /// <summary>
        /// Rewinds SystemDate by the given number of days and resets the profile's level and
        /// creation time. It then moves forward one day per iteration, so the date ends back where
        /// it began before ResetCurrentDate runs. The profile is stored once, after the loop.
        /// </summary>
        internal static async Task CreateDummyStatistics(int days)
        {
            SystemDate.SetCurrentDate(SystemDate.now.AddDays(-days));
            var userProfile = UserProfile.Retrieve();
            userProfile.userLevel = UserLevel.Get(new ExperiencePoints(0));
            userProfile.creationTime = SystemDate.now;
            var totalExperiencePoints = new ExperiencePoints(0);
            var phasesStatistics = new Dictionary<int, int>();
            // Phases 1 through 5. Their counts grow across all the generated days.
            for (var phase = 1; phase < 6; phase++)
            {
                phasesStatistics.Add(phase, 0);
            }

            var subject = (await Subject.ReadActivated().ConfigureAwait(false)).FirstOrDefault();
            var random = new Random();
            for (var i = 0; i < days; i++)
            {
                SystemDate.AddTimeToCurrentDay(TimeSpan.FromDays(1));
                // random.Next(0, 3) returns 0, 1 or 2, so a day is skipped only on 1 (about one
                // day in three). The first day always gets a record.
                if (i == 0 || random.Next(0, 3) != 1)
                {
                    // Daily points range from 20 to 299, because the upper bound of Random.Next is
                    // exclusive.
                    var dailyStatistics = new DailyStatistics(SystemDate.now) {
                        dailyExperiencePoints = new ExperiencePoints(random.Next(20, 300))
                    };
                    totalExperiencePoints += dailyStatistics.dailyExperiencePoints;
                    // Running total. For example, daily points of 50 and then 120 give totals of
                    // 50 and then 170.
                    dailyStatistics.experiencePoints = totalExperiencePoints;
                    dailyStatistics.intelligentHintStatistics = IntelligentHintStatistics.CreateRandom();
                    if (subject != null)
                    {
                        for (var phase = 1; phase < 6; phase++)
                        {
                            phasesStatistics[phase] += random.Next(0, 10);
                        }
                        // The copy freezes this day's counts, because phasesStatistics keeps
                        // growing on later days.
                        dailyStatistics.maxPhasesStatistics.Add(subject.subjectId.value, new Dictionary<int, int>(phasesStatistics));
                    }
                    SqliteDatabase.Store(dailyStatistics);
                    userProfile.experiencePoints = totalExperiencePoints;
                    userProfile.lastExperiencePoints = new ExperiencePoints(20);
                }
            }
            userProfile.Store();
            SystemDate.ResetCurrentDate();
        }

        /// <summary>
        /// Updates per-subject card counts when an item's maximum phase rises. The old phase loses
        /// one card and the new phase gains one. For example, oldMaxPhase 2 and newPhase 3 turn
        /// {2:5, 3:1} into {2:4, 3:2}.
        /// </summary>
        public async Task UpdateCardsCounts(LearningItemId learningItemId, int oldMaxPhase, int newPhase)
        {
            // An equal or lower phase is not a new maximum, so no counts change.
            if (oldMaxPhase >= newPhase)
            {
                return;
            }

            var subjects = Subject.ByLearningItemId(learningItemId).ToList();
            foreach (var subject in subjects)
            {
                var subjectId = subject.subjectId.value;
                if (!maxPhasesStatistics.ContainsKey(subjectId))
                {
                    // For a subject not yet tracked today, the full statistics are loaded from
                    // LearningItemProgress, and the increment and decrement are skipped for that
                    // subject.
                    maxPhasesStatistics[subjectId] = await LearningItemProgress.GetStatistics(subject.subjectId).ConfigureAwait(false);
                    continue;
                }
                var subjectStatistics = maxPhasesStatistics[subjectId];
                if (subjectStatistics.ContainsKey(oldMaxPhase))
                {
                    subjectStatistics[oldMaxPhase]--;
                }
                if (subjectStatistics.ContainsKey(newPhase))
                {
                    subjectStatistics[newPhase]++;
                }
                else
                {
                    // The new phase has no entry yet, so it starts at one card.
                    maxPhasesStatistics[subjectId][newPhase] = 1;
                }
            }
        }

        /// <summary>
        /// Pairs a subject with its card count, read once when the instance is created.
        /// </summary>
        public class SubjectStatistics
        {
            readonly Subject subject;
            readonly int cardsCount;

            internal SubjectStatistics(Subject subject_, int cardsCount_)
            {
                subject = subject_;
                cardsCount = cardsCount_;
            }

            public static async Task<SubjectStatistics> Create(Subject subject)
            {
                var cardsCount = subject.cardsCount;
                return new SubjectStatistics(subject, cardsCount);
            }

            /// <summary>
            /// A piece of text with an optional color. The color defaults to None.
            /// </summary>
            public class ColoredString
            {
                public string text;
                public Color color = Color.None;

                public enum Color
                {
                    Red, Green, None
                }
            }
        }
    }
}
