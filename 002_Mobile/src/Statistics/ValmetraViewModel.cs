/*
 * Loads the average intelligent-hint statistics and exposes the four scores as integer percentages
 * and as petal counts from 1 to 3. Before FetchData completes, or if it yields null, every
 * percentage is 0 and so every petal count is 1. Each property recomputes from the stored average
 * on access.
 */
using System;
using System.Threading.Tasks;
using SolvoVia.UserData;
using MobileBackend.UserData;

namespace Mobile.Statistics
{
    public class ValmetraViewModel
    {
        public IntelligentHintStatistics DailyStatisticsValmetraAverage
        {
            get;
            private set;
        }

        public async Task FetchData()
        {
            DailyStatisticsValmetraAverage = await DailyStatistics.GetAverageIntelligentHintStatistics();
        }

        public int SpellingPercent
        {
            get
            {
                // Returns 0 instead of failing when no average has been loaded.
                return (int)(DailyStatisticsValmetraAverage != null ? DailyStatisticsValmetraAverage.spellingPercent : 0);
            }
        }

        public int FluencyPercent
        {
            get
            {
                return (int)(DailyStatisticsValmetraAverage != null ? DailyStatisticsValmetraAverage.fluencyPercent : 0);
            }
        }

        public int GrammarPercent
        {
            get
            {
                return (int)(DailyStatisticsValmetraAverage != null ? DailyStatisticsValmetraAverage.grammarPercent : 0);
            }
        }

        public int SemanticPercent
        {
            get
            {
                return (int)(DailyStatisticsValmetraAverage != null ? DailyStatisticsValmetraAverage.semanticPercent : 0);
            }
        }
        
        public int SpellingValue
        {
            get
            {
                // Each petal value is derived from its percentage property, so it tracks the
                // loaded average.
                return GetPetalNumber(SpellingPercent);
            }
        }

        public int FluencyValue
        {
            get
            {
                return GetPetalNumber(FluencyPercent);
            }
        }

        public int GrammarValue
        {
            get
            {
                return GetPetalNumber(GrammarPercent);
            }
        }

        public int SemanticValue
        {
            get
            {
                return GetPetalNumber(SemanticPercent);
            }
        }

        /// <summary>
        /// Buckets a percentage: below 33 gives 1, 33 to 65 gives 2, and 66 or above gives 3. So 32
        /// gives 1, 65 gives 2, 66 gives 3.
        /// </summary>
        int GetPetalNumber(int percent)
        {
            if (percent < 33)
            {
                return 1;
            }

            if (percent < 66)
            {
                return 2;
            }

            return 3;
        }
    }
}
