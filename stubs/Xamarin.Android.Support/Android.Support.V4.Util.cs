// Stand-in for the Xamarin.Android support libraries: Android.Support.V4.Util (LruCache, Pair). LruCache works as
// Android's: entries are weighed by SizeOf, and the least recently used ones are evicted beyond the maximum size.
namespace Android.Support.V4.Util
{
    using System.Collections.Generic;

    public class LruCache : Java.Lang.Object
    {
        readonly Dictionary<Java.Lang.Object, LinkedListNode<KeyValuePair<Java.Lang.Object, Java.Lang.Object>>> map =
            new Dictionary<Java.Lang.Object, LinkedListNode<KeyValuePair<Java.Lang.Object, Java.Lang.Object>>>();
        readonly LinkedList<KeyValuePair<Java.Lang.Object, Java.Lang.Object>> order = new LinkedList<KeyValuePair<Java.Lang.Object, Java.Lang.Object>>();
        readonly object sync = new object();
        int size, maxSize, putCount, createCount, evictionCount, hitCount, missCount;

        public LruCache(int maxSize)
        {
            if (maxSize <= 0)
                throw new Java.Lang.IllegalArgumentException("maxSize <= 0");
            this.maxSize = maxSize;
        }

        public Java.Lang.Object Get(Java.Lang.Object key)
        {
            if (key == null)
                throw new Java.Lang.NullPointerException("key == null");
            lock (sync)
            {
                if (map.TryGetValue(key, out var node))
                {
                    order.Remove(node);
                    order.AddLast(node);
                    hitCount++;
                    return node.Value.Value;
                }
                missCount++;
            }

            var createdValue = Create(key);
            if (createdValue == null)
                return null;

            Java.Lang.Object previous = null;
            lock (sync)
            {
                createCount++;
                // Unlike Android, the kept entry is not moved to the most recently used end.
                if (map.TryGetValue(key, out var existing))
                {
                    // Another value was put while this one was created: keep that one.
                    previous = existing.Value.Value;
                }
                else
                {
                    map[key] = order.AddLast(new KeyValuePair<Java.Lang.Object, Java.Lang.Object>(key, createdValue));
                    size += SafeSizeOf(key, createdValue);
                }
            }

            if (previous != null)
            {
                EntryRemoved(false, key, createdValue, previous);
                return previous;
            }
            TrimToSize(maxSize);
            return createdValue;
        }

        public Java.Lang.Object Put(Java.Lang.Object key, Java.Lang.Object value)
        {
            if (key == null || value == null)
                throw new Java.Lang.NullPointerException("key == null || value == null");
            Java.Lang.Object previous = null;
            lock (sync)
            {
                putCount++;
                size += SafeSizeOf(key, value);
                if (map.TryGetValue(key, out var node))
                {
                    previous = node.Value.Value;
                    order.Remove(node);
                    size -= SafeSizeOf(key, previous);
                }
                map[key] = order.AddLast(new KeyValuePair<Java.Lang.Object, Java.Lang.Object>(key, value));
            }
            if (previous != null)
                EntryRemoved(false, key, previous, value);
            TrimToSize(maxSize);
            return previous;
        }

        public Java.Lang.Object Remove(Java.Lang.Object key)
        {
            if (key == null)
                throw new Java.Lang.NullPointerException("key == null");
            Java.Lang.Object previous = null;
            lock (sync)
            {
                if (map.TryGetValue(key, out var node))
                {
                    map.Remove(key);
                    order.Remove(node);
                    previous = node.Value.Value;
                    size -= SafeSizeOf(key, previous);
                }
            }
            if (previous != null)
                EntryRemoved(false, key, previous, null);
            return previous;
        }

        public virtual void TrimToSize(int maxSize)
        {
            while (true)
            {
                Java.Lang.Object key, value;
                lock (sync)
                {
                    if (size < 0 || (map.Count == 0 && size != 0))
                        throw new Java.Lang.IllegalStateException(GetType().Name + ".sizeOf() is reporting inconsistent results!");
                    if (size <= maxSize || order.First == null)
                        break;
                    var eldest = order.First;
                    key = eldest.Value.Key;
                    value = eldest.Value.Value;
                    order.RemoveFirst();
                    map.Remove(key);
                    size -= SafeSizeOf(key, value);
                    evictionCount++;
                }
                EntryRemoved(true, key, value, null);
            }
        }

        public void Resize(int maxSize)
        {
            if (maxSize <= 0)
                throw new Java.Lang.IllegalArgumentException("maxSize <= 0");
            lock (sync)
                this.maxSize = maxSize;
            TrimToSize(maxSize);
        }

        public void EvictAll() => TrimToSize(-1);

        protected virtual void EntryRemoved(bool evicted, Java.Lang.Object key, Java.Lang.Object oldValue, Java.Lang.Object newValue) { }
        protected virtual Java.Lang.Object Create(Java.Lang.Object key) => null;
        protected virtual int SizeOf(Java.Lang.Object key, Java.Lang.Object value) => 1;

        int SafeSizeOf(Java.Lang.Object key, Java.Lang.Object value)
        {
            int result = SizeOf(key, value);
            if (result < 0)
                throw new Java.Lang.IllegalStateException("Negative size: " + key + "=" + value);
            return result;
        }

        public int Size() { lock (sync) return size; }
        public int MaxSize() { lock (sync) return maxSize; }
        public int HitCount() { lock (sync) return hitCount; }
        public int MissCount() { lock (sync) return missCount; }
        public int CreateCount() { lock (sync) return createCount; }
        public int PutCount() { lock (sync) return putCount; }
        public int EvictionCount() { lock (sync) return evictionCount; }

        public IDictionary<Java.Lang.Object, Java.Lang.Object> Snapshot()
        {
            lock (sync)
            {
                var copy = new Dictionary<Java.Lang.Object, Java.Lang.Object>();
                // Android returns an ordered copy, least recently used first; a Dictionary
                // promises no enumeration order.
                foreach (var entry in order)
                    copy[entry.Key] = entry.Value;
                return copy;
            }
        }

        public override string ToString()
        {
            lock (sync)
            {
                int accesses = hitCount + missCount;
                int hitPercent = accesses != 0 ? (100 * hitCount / accesses) : 0;
                return "LruCache[maxSize=" + maxSize + ",hits=" + hitCount + ",misses=" + missCount + ",hitRate=" + hitPercent + "%]";
            }
        }
    }

    /// <summary>
    /// The library's Pair equals another whose two parts are equal, with a matching hash code;
    /// there is no such override here.
    /// </summary>
    public class Pair : Java.Lang.Object
    {
        public Pair(Java.Lang.Object first, Java.Lang.Object second) { First = first; Second = second; }
        public Java.Lang.Object First { get; }
        public Java.Lang.Object Second { get; }
        public static Pair Create(Java.Lang.Object a, Java.Lang.Object b) => new Pair(a, b);
    }
}
