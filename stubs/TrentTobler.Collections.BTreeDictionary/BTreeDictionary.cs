// Stand-in for TrentTobler.Collections (BTreeDictionary), which no package registry serves.
// It keeps the members that TextDbCache calls and hands the sorted storage on to the BCL's SortedDictionary.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace TrentTobler.Collections
{
    public class BTreeDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
    {
        private readonly SortedDictionary<TKey, TValue> items;

        /// <param name="nodeCapacity">Node size of the original B-tree; the sorted dictionary has no use for it.</param>
        public BTreeDictionary(IComparer<TKey> keyComparer, int nodeCapacity)
        {
            items = new SortedDictionary<TKey, TValue>(keyComparer);
        }

        public IComparer<TKey> KeyComparer => items.Comparer;

        public int Count => items.Count;

        public TValue this[TKey key]
        {
            get => items[key];
            set => items[key] = value;
        }

        public bool Remove(TKey key) => items.Remove(key);

        /// <summary>Entries with keys greater than or equal to key, in ascending order.</summary>
        public IEnumerable<KeyValuePair<TKey, TValue>> WhereGreaterOrEqual(TKey key)
        {
            return items.Where(item => KeyComparer.Compare(item.Key, key) >= 0);
        }

        /// <summary>Entries with keys less than or equal to key, in descending order.</summary>
        public IEnumerable<KeyValuePair<TKey, TValue>> WhereLessOrEqualBackwards(TKey key)
        {
            return items.TakeWhile(item => KeyComparer.Compare(item.Key, key) <= 0).Reverse();
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
