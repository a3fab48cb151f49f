/*
 * Remembers, for each text file, the positions of keys that earlier binary searches have probed,
 * so that later searches can start from a narrower range. Each file id gets one B-tree ordered by
 * the comparer supplied when that tree is first created. Add records a key's position, and
 * GetNearestValues returns the positions of the nearest cached keys strictly below and strictly
 * above a searched key. Access is serialized by locking both the per-file cache and its tree.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using SolvoVia.Common;
using JetBrains.Annotations;
using TrentTobler.Collections;

namespace SolvoVia
{
    public partial class TextDb
    {
        public class TextDbCache
        {
            class SingleFileCache : BaseCache
            {
                /// <summary>
                /// Maps a probed key to an entry holding its file position, ordered by the file's
                /// key comparer so that lookups agree with the file order.
                /// </summary>
                [CanBeNull] private readonly BTreeDictionary<string, CacheEntry> treeDictionary;
                private readonly string fileId;

                public SingleFileCache(string fileId_, Comparer<string> keyComparer)
                {
                    fileId = fileId_;
                    treeDictionary = new BTreeDictionary<string, CacheEntry>(keyComparer, 128);
                }

                public override string ToString()
                {
                    return "SingleFileCache(" + fileId + ")";
                }

                public override IEnumerable<KeyValuePair<object, CacheEntry>> GetEntries()
                {
                    if (treeDictionary == null)
                        yield break;

                    // The lock is held while the caller enumerates, until the iterator finishes or
                    // is disposed.
                    lock (treeDictionary)
                        foreach (var item in treeDictionary)
                            yield return new KeyValuePair<object, CacheEntry>(item.Key, item.Value);
                }

                public override long Count()
                {
                    if (treeDictionary == null)
                        return 0;
                    lock (treeDictionary)
                        return treeDictionary.Count;
                }

                public override void RemoveEntry(object key)
                {
                    lock (treeDictionary)
                        treeDictionary.Remove((string) key);
                }

                public NearestKeys GetNearestKeys(string key)
                {
                    lock (treeDictionary)
                    {
                        var result = new NearestKeys();

                        // Scans backwards from the greatest key at or below the searched key and
                        // skips keys equal to it, which yields the nearest strictly smaller key.
                        // Example: with cached keys a, c and e, searching c gives a and e, and
                        // searching b gives a and c.
                        var lower = treeDictionary.WhereLessOrEqualBackwards(key).FirstOrDefault(v => treeDictionary.KeyComparer.Compare(v.Key, key) != 0);
                        // A default pair means no such key exists, so the optional stays empty.
                        if (!lower.Equals(default(KeyValuePair<string, CacheEntry>)))
                            result.lower.value = lower;
                            
                        var upper = treeDictionary.WhereGreaterOrEqual(key).FirstOrDefault(v => treeDictionary.KeyComparer.Compare(v.Key, key) != 0);
                        if (!upper.Equals(default(KeyValuePair<string, CacheEntry>)))
                            result.upper.value = upper;

                        return result;
                    }
                }

                public CacheEntry this[string key]
                {
                    set
                    {
                        lock (treeDictionary)
                            treeDictionary[key] = value;
                    }
                }

                public class NearestKeys
                {
                    public readonly Optional<KeyValuePair<string, CacheEntry>> upper = new Optional<KeyValuePair<string, CacheEntry>>();
                    public readonly Optional<KeyValuePair<string, CacheEntry>> lower = new Optional<KeyValuePair<string, CacheEntry>>();
                }
            }

            public class NearestValues
            {
                /// <summary>
                /// Both values are file positions; an empty side makes the search fall back to the
                /// file start or the file end.
                /// </summary>
                public Optional<long> upper = new Optional<long>();
                public Optional<long> lower = new Optional<long>();
            }

            /// <summary>
            /// Shared by all threads and keyed by file id, which TextDbFile sets to the file's
            /// resource name.
            /// </summary>
            readonly static ConcurrentDictionary<string, SingleFileCache> fileDbGlobalCache = new ConcurrentDictionary<string, SingleFileCache>();

            public static void Add(string fileId, string key, long value, Stopwatch loadTimer, Comparer<string> keyComparer)
            {
                var singleFileCache = GetSingleFileCache(fileId, keyComparer);
                lock (singleFileCache)
                    singleFileCache[key] = CacheEntry.Create(value, loadTimer);
            }

            public static NearestValues GetNearestValues(string fileId, string key, Comparer<string> keyComparer)
            {
                var totalTimer = Stopwatch.StartNew();
                var singleFileCache = GetSingleFileCache(fileId, keyComparer);
                lock (singleFileCache)
                {
                    var nearestKeys = singleFileCache.GetNearestKeys(key);
                    var result = new NearestValues();
                    if (nearestKeys.lower.hasValue)
                    {
                        // The elapsed time is passed to GetValue, and the timer is restarted so
                        // the upper lookup gets its own measurement.
                        result.lower.value = nearestKeys.lower.value.Value.GetValue<long>(totalTimer);
                        totalTimer.Restart();
                    }
                    if (nearestKeys.upper.hasValue)
                    {
                        result.upper.value = nearestKeys.upper.value.Value.GetValue<long>(totalTimer);
                    }
                    return result;
                }
            }

            static SingleFileCache GetSingleFileCache(string fileId, Comparer<string> keyComparer)
            {
                // The comparer is used only when the cache for fileId is first created; later
                // calls keep that first comparer.
                return fileDbGlobalCache.GetOrAdd(fileId, ignored => new SingleFileCache(fileId, keyComparer));
            }
        }
    }
}
