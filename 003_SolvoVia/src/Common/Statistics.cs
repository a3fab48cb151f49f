using System;
using System.Collections.Generic;
using System.Linq;

namespace SolvoVia.Common
{
    public static class Statistics
    {
        /// <summary>
        /// The value below which the given fraction (0 to 1) of the values lie, by the nearest rank; 0 for no values.
        /// </summary>
        public static double Percentile(IList<double> values, double fraction)
        {
            if (values.Count == 0)
                return 0;
            var sorted = values.OrderBy(v => v).ToList();
            var rank = (int) Math.Ceiling(fraction * sorted.Count) - 1;
            return sorted[Math.Min(Math.Max(rank, 0), sorted.Count - 1)];
        }
    }
}
