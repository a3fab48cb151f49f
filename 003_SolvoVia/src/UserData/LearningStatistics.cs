/*
 * Additive statistics for hint feedback. ArithmeticMean keeps a sum and a count, and combines by
 * adding both. WingStatistics pairs a mean with a total count and reports a percentage, which is
 * 100 when there are no samples. IntelligentHintCounts tallies hints for four categories and turns
 * each count into a WingStatistics sample. IntelligentHintStatistics groups four WingStatistics,
 * adds them category by category, and compares means within 0.01.
 */
using System;
using System.Linq;
using SolvoVia.Common;
using SolvoVia.FeedbackApi.IntelligentHints;
using JetBrains.Annotations;

namespace SolvoVia.UserData
{
    public class ArithmeticMean
    {
        internal readonly float sum;
        internal readonly Int32 count;

        public Single value
        {
            get
            {
                // With no samples the sum is returned as is, so new ArithmeticMean(0, 0) has value
                // 0.
                if (count == 0) return sum;
                return sum / count;
            }
        }

        [UsedImplicitly]
        private ArithmeticMean()
        {
        }
        public ArithmeticMean(float sum, Int32 count = 1)
        {
            this.sum = sum;
            this.count = count;
        }

        public static ArithmeticMean operator +(ArithmeticMean first, ArithmeticMean second)
        {
            // Sums and counts add separately: (80,1) + (40,1) gives (120,2), whose value is 60, so
            // each sample weighs the same.
            return new ArithmeticMean(first.sum + second.sum, first.count + second.count);
        }

        public ArithmeticMean GetNormalized()
        {
            // Collapses to a single sample holding the mean, so (120,2) becomes (60,1); a count of
            // 0 stays 0.
            return new ArithmeticMean(value, Math.Min(1, count));
        }

        internal static bool AreEqual(ArithmeticMean first, ArithmeticMean second)
        {
            // Only the means are compared, so (60,1) and (120,2) count as equal.
            return Math.Abs(first.value - second.value) < 0.01;
        }

        protected bool Equals(ArithmeticMean other)
        {
            return AreEqual(this, other);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (sum.GetHashCode() * 397) ^ count;
            }
        }
    }

    internal class WingStatistics
    {
        public readonly ArithmeticMean avarage;
        public readonly Int32 totalCount;

        public Single percent
        {
            // No samples gives 100, so an unused category shows as fully correct.
            get { return avarage.count != 0 ? avarage.value : 100; }
        }

        /// <summary>
        /// Empty statistics: mean (0,0) and total 0, so percent is 100.
        /// </summary>
        public WingStatistics()
            : this(new ArithmeticMean(0, 0), 0)
        {
        }

        /// <summary>
        /// One sample per exercise. A count of 0 scores 100, and any other count scores 0 with
        /// totalCount set to it: WingStatistics(0) + WingStatistics(3) gives mean (100,2), so
        /// percent is 50 and total is 3.
        /// </summary>
        public WingStatistics(Int32 count)
            : this(new ArithmeticMean(count == 0 ? 100 : 0), count)
        {
        }

        private WingStatistics(ArithmeticMean avarage, Int32 totalCount)
        {
            this.avarage = avarage;
            this.totalCount = totalCount;
        }

        public static WingStatistics operator +(WingStatistics first, WingStatistics second)
        {
            return new WingStatistics(first.avarage + second.avarage, first.totalCount + second.totalCount);
        }

        internal static bool AreEqual(WingStatistics first, WingStatistics second)
        {
            if (!ArithmeticMean.AreEqual(first.avarage, second.avarage)) return false;
            return first.totalCount == second.totalCount;
        }

        public static WingStatistics CreateRandom()
        {
            var newTotalCount = Platform.random.Next(0, 50);
            // Random.Next excludes its upper bound, so count is 0 to 49. The sum is a random score
            // 0 to 99 times that count, so the mean equals that score, and totalCount is at least
            // count.
            return new WingStatistics(new ArithmeticMean(Platform.random.Next(0, 100) * newTotalCount, newTotalCount), newTotalCount + Platform.random.Next(0, 50));
        }

        protected bool Equals(WingStatistics other)
        {
            return AreEqual(this, other);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return ((avarage != null ? avarage.GetHashCode() : 0) * 397) ^ totalCount;
            }
        }
    }

    public class IntelligentHintCounts
    {
        public readonly Int32 spelling, grammar, fluency, semantic;

        public IntelligentHintCounts() : this(0, 0, 0, 0)
        { }

        /// <summary>
        /// One-hot for the given type, passed in the constructor's order: spelling, grammar,
        /// semantic, fluency. Any other type yields all zeros.
        /// </summary>
        public IntelligentHintCounts(IntelligentHintType hintType) : this(
            hintType == IntelligentHintType.SPELLING ? 1 : 0,
            hintType == IntelligentHintType.GRAMMAR ? 1 : 0,
            hintType == IntelligentHintType.SEMANTIC ? 1 : 0,
            hintType == IntelligentHintType.FLUENCY ? 1 : 0)
        { }

        public IntelligentHintCounts(Int32 spelling_, Int32 grammar_, Int32 semantic_, Int32 fluency_)
        {
            spelling = spelling_;
            grammar = grammar_;
            semantic = semantic_;
            fluency = fluency_;
        }

        public static IntelligentHintCounts operator +(IntelligentHintCounts first, IntelligentHintCounts second)
        {
            return new IntelligentHintCounts(first.spelling + second.spelling, first.grammar + second.grammar, first.semantic + second.semantic, first.fluency + second.fluency);
        }

        /// <summary>
        /// IntelligentHintStatistics takes fluency before semantic, which differs from this class's
        /// constructor order.
        /// </summary>
        public IntelligentHintStatistics GetIntelligentHintStatistics()
        {
            return new IntelligentHintStatistics(
                new WingStatistics(spelling),
                new WingStatistics(grammar),
                new WingStatistics(fluency),
                new WingStatistics(semantic)
            );
        }
    }

    public class IntelligentHintStatistics
    {
        /// <summary>
        /// Percent properties read these directly, so none may be null.
        /// </summary>
        internal readonly WingStatistics spelling, grammar, fluency, semantic;

        public Single spellingPercent
        {
            get { return spelling.percent; }
        }

        public Single grammarPercent
        {
            get { return grammar.percent; }
        }

        public Single fluencyPercent
        {
            get { return fluency.percent; }
        }

        public Single semanticPercent
        {
            get { return semantic.percent; }
        }

        public IntelligentHintStatistics()
            : this(new WingStatistics(), new WingStatistics(), new WingStatistics(), new WingStatistics())
        {
        }

        internal IntelligentHintStatistics(WingStatistics spelling_, WingStatistics grammar_, WingStatistics fluency_, WingStatistics semantic_)
        {
            spelling = spelling_;
            grammar = grammar_;
            fluency = fluency_;
            semantic = semantic_;
        }

        public static IntelligentHintStatistics operator +(IntelligentHintStatistics first, IntelligentHintStatistics second)
        {
            // Adds category by category, summing the means and total counts of each pair.
            return new IntelligentHintStatistics(first.spelling + second.spelling, first.grammar + second.grammar, first.fluency + second.fluency, first.semantic + second.semantic);
        }

        public static IntelligentHintStatistics CreateRandom()
        {
            return new IntelligentHintStatistics(WingStatistics.CreateRandom(), WingStatistics.CreateRandom(), WingStatistics.CreateRandom(), WingStatistics.CreateRandom());
        }

        internal static bool AreEqual(IntelligentHintStatistics first, IntelligentHintStatistics second)
        {
            if (!WingStatistics.AreEqual(first.spelling, second.spelling)) return false;
            if (!WingStatistics.AreEqual(first.grammar, second.grammar)) return false;
            if (!WingStatistics.AreEqual(first.fluency, second.fluency)) return false;
            if (!WingStatistics.AreEqual(first.semantic, second.semantic)) return false;
            return true;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Objects of different runtime types never compare equal, even when their values
            // match.
            if (obj.GetType() != this.GetType()) return false;
            // Equality uses the 0.01 tolerance on each category's mean together with exact total
            // counts.
            return AreEqual(this, (IntelligentHintStatistics)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var result = (spelling != null ? spelling.GetHashCode() : 0);
                result = (result * 397) ^ (grammar != null ? grammar.GetHashCode() : 0);
                result = (result * 397) ^ (fluency != null ? fluency.GetHashCode() : 0);
                result = (result * 397) ^ (semantic != null ? semantic.GetHashCode() : 0);
                return result;
            }
        }

    }
}
