/*
 * Implements a generic dictionary that starts as one inner Dictionary and, once that holds 1024
 * entries, spreads them over 1024 inner dictionaries chosen by key hash. Every keyed operation
 * goes through GetImpl, which performs that one-time split and then picks the inner dictionary.
 * Count, Clear, enumeration, Keys and Values walk every inner dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using JetBrains.Annotations;

namespace SolvoVia.Common.Collections
{
    public class SplitDictionary<TKey, TValue> : IDictionary<TKey, TValue>
    {
        private Dictionary<TKey, TValue>[] impl;

        public SplitDictionary()
        {
            impl = new[] { new Dictionary<TKey, TValue>() };
        }

        private IDictionary<TKey, TValue> GetImpl(TKey key)
        {
            // The split fires on the first keyed call made while the single dictionary already
            // holds 1024 entries, and lookups trigger it as well as adds.
            if (impl.Length == 1 && impl[0].Count >= 1024)
            {
                var newImpl = impl[0];
                impl = new Dictionary<TKey, TValue>[1024];
                for (int i = 0; i < impl.Length; i++)
                {
                    impl[i] = new Dictionary<TKey, TValue>();
                }
                
                // Re-adding goes through the explicit Add and so back into GetImpl; impl already
                // has 1024 slots by now, so the check above is false and there is no recursion.
                foreach (var i in newImpl)
                    ((ICollection<KeyValuePair<TKey, TValue>>)this).Add(i);
            }
            // The remainder is taken before Math.Abs. A hash of -2050 gives -2050 % 1024 = -2 and
            // then bucket 2. int.MinValue gives 0, so Math.Abs never sees int.MinValue and never
            // throws OverflowException. A null key fails at GetHashCode.
            return impl[Math.Abs(key.GetHashCode() % impl.Length)];
        }

        private IEnumerable<KeyValuePair<TKey, TValue>> asEnumerable => impl.SelectMany(i => i);

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return asEnumerable.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        void ICollection<KeyValuePair<TKey, TValue>>.Add(KeyValuePair<TKey, TValue> item)
        {
            GetImpl(item.Key).Add(item);
        }

        public void Clear()
        {
            foreach (var i in impl)
            {
                i.Clear();
            }
        }

        bool ICollection<KeyValuePair<TKey, TValue>>.Contains(KeyValuePair<TKey, TValue> item)
        {
            return GetImpl(item.Key).Contains(item);
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            asEnumerable.ToImmutableList().CopyTo(array, arrayIndex);
        }

        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            return GetImpl(item.Key).Remove(item);
        }

        public int Count => impl.Select(i => i.Count).Sum();
        public bool IsReadOnly => false;

        public bool ContainsKey(TKey key)
        {
            return GetImpl(key).ContainsKey(key);
        }

        public void Add(TKey key, TValue value)
        {
            GetImpl(key).Add(key, value);
        }

        public bool Remove(TKey key)
        {
            return GetImpl(key).Remove(key);
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            return GetImpl(key).TryGetValue(key, out value);
        }

        public TValue this[TKey key]
        {
            get
            {
                return GetImpl(key)[key];
            }
            set
            {
                GetImpl(key)[key] = value;
            }
        }

        /// <summary>
        /// Keys and Values are snapshots built at call time, so later changes to the dictionary do
        /// not appear in them.
        /// </summary>
        public ICollection<TKey> Keys => asEnumerable.Select(e => e.Key).ToImmutableList();
        public ICollection<TValue> Values => asEnumerable.Select(e => e.Value).ToImmutableList();
    }
}
