/*
 * Merges sorted sequences lazily. Each step yields the smallest current item across the live
 * enumerators and advances only that one.
 */
using System.Collections.Generic;
using System.Linq;

namespace SolvoVia
{
    public static class Utils
    {
        /// <summary>
        /// Merges sequences that are each sorted into one sorted sequence (a k-way merge); repeats stay.
        /// </summary>
        public static IEnumerable<TValue> UnionSortedDocuments<TValue>(this IEnumerable<IEnumerable<TValue>> sortedSequences, IComparer<TValue> comparer = null)
        {
            comparer = comparer ?? Comparer<TValue>.Default;
            // Empty sequences are dropped up front, so every remaining enumerator already has a
            // Current.
            var enumerators = sortedSequences.Select(s => s.GetEnumerator()).Where(e => e.MoveNext()).ToList();
            try
            {
                while (enumerators.Count > 0)
                {
                    var smallest = enumerators[0];
                    // A strict less-than keeps the earliest sequence on ties, so equal items come
                    // out in input order.
                    foreach (var enumerator in enumerators.Skip(1))
                        if (comparer.Compare(enumerator.Current, smallest.Current) < 0)
                            smallest = enumerator;
                    yield return smallest.Current;
                    if (!smallest.MoveNext())
                    {
                        smallest.Dispose();
                        enumerators.Remove(smallest);
                    }
                }
            }
            finally
            {
                // Also runs when the caller stops enumerating early, disposing the enumerators
                // that are not yet exhausted.
                foreach (var enumerator in enumerators)
                    enumerator.Dispose();
            }
        }
    }
}
