/*
 * Maps experience points to user levels using a precomputed threshold table. The table has 100
 * entries: entry 0 is 0 XP, and entries 1 to 99 start at 50 XP and double up to a step cap of
 * 6400. Get counts how many thresholds the XP reaches, and levelPoints for level n is entry n-1.
 * The percentage and next-level helpers use those two results to measure progress inside the
 * current level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolvoVia.Common;
using JetBrains.Annotations;

namespace SolvoVia.UserData.Gamification
{
    public class UserLevel : HungarianBase<UserLevel, int>
    {
        const long FIRST_LEVEL_VALUE = 50L;
        const long COMPLICATION_RATE = 2L;
        internal const long MAX_STEP_VALUE = 6400L;
        /// <summary>
        /// Built once from the iterator: 0, 50, 100, 200, 400, 800, 1600, 3200, 6400, then growing
        /// by 6400 per entry (12800, 19200, ...), up to 588800 at index 99.
        /// </summary>
        static readonly ExperiencePoints[] levels = InitializeLevelPoints().ToArray();

        [UsedImplicitly]
        private UserLevel() : base(0)
        {
        }

        UserLevel(int value_) : base(value_)
        {
        }

        static IEnumerable<ExperiencePoints> InitializeLevelPoints()
        {
            yield return new ExperiencePoints(0);
            
            long currentValue = FIRST_LEVEL_VALUE;

            for (int level = 1; level < 100; level++)
            {
                yield return new ExperiencePoints(currentValue);
                // Once the value reaches the cap, growth switches from doubling to adding 6400
                // each level.
                if (currentValue >= MAX_STEP_VALUE)
                {
                    currentValue += MAX_STEP_VALUE;
                }
                else
                {
                    // Math.Min keeps the doubling from overshooting the cap: 3200 doubles to
                    // exactly 6400.
                    currentValue = Math.Min(currentValue*COMPLICATION_RATE, MAX_STEP_VALUE);
                }
            }
        }

        public static UserLevel Get(ExperiencePoints experiencePoints)
        {
            int level = 0;
            // The level is the number of thresholds less than or equal to the XP. So 0 XP gives
            // level 1, and 120 XP passes 0, 50 and 100, giving level 3.
            while (level < levels.Count() && levels[level] <= experiencePoints)
            {
                level++;
            }
            return new UserLevel(level);
        }

        public static double GetPercentsToNextLevel(ExperiencePoints experiencePoints)
        {
            var currentUserLevel = UserLevel.Get(experiencePoints);
            var nextUserLevel = currentUserLevel.GetNextUserLevel();
            if (nextUserLevel == null)
            {
                return 0;
            }
            
            // Holds by construction of Get: the current level's threshold is the last one the XP
            // reached.
            AlpDebug.Verify((experiencePoints >= currentUserLevel.levelPoints));

            // The result is a fraction, not a percentage. At 120 XP, level 3 starts at 100 and
            // level 4 at 200, giving (120-100)/(200-100) = 0.2.
            return ((double)(experiencePoints.value - currentUserLevel.levelPoints.value))
                / (nextUserLevel.levelPoints.value - currentUserLevel.levelPoints.value);
        }

        //!! If no next level, defaults to current xp
        public static ExperiencePoints GetNextLevelPoints(ExperiencePoints experiencePoints)
        {
            var nextUserLevel = UserLevel.Get(experiencePoints).GetNextUserLevel();
            if (nextUserLevel == null)
            {
                return experiencePoints;
            }
            
            return nextUserLevel.levelPoints;
        }

        public UserLevel GetNextUserLevel()
        {
            // A level is returned only while value+1 is below the 100 table entries.
            if (value + 1 < levels.Count())
            {
                return new UserLevel(value+1);
            }
            return null;
        }

        static ExperiencePoints GetLevelPoints(int level)
        {
            // Levels are 1-based here, so the level n threshold is table entry n-1.
            AlpDebug.Verify(level > 0 && level <= levels.Count());
            return levels[level-1];
        }

        public ExperiencePoints levelPoints => GetLevelPoints(value);
    }
}
