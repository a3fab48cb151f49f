/*
 * Keeps memoized values in process-wide caches and trims them on a timer, dropping the entries
 * that save the least time per byte. Each cache registers itself through the BaseCache constructor
 * in a weak-reference set on the GlobalCache singleton. GlobalCache.CleanUp walks every live cache
 * and removes entries whose usefulness is at or below the 20% point of a sample. Every read
 * through CacheEntry.GetValue advances a global revision counter, so an entry's age is measured in
 * reads across all caches rather than in wall time. Usefulness is accumulated saved ticks divided
 * by that age and by the estimated entry size.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using JetBrains.Annotations;

namespace SolvoVia.Common {
  /// <summary>
  /// One cached value plus the measurements used to rank it for eviction: the cost of computing it,
  /// the revision and time at which it was created, and running hit and saved-tick totals.
  /// </summary>
  public struct CacheEntry {
    private readonly uint loadCostTicks;
    private readonly long creationRevision;
    public readonly AtomicLong savedTicks;
    public readonly AtomicLong hitCount;
    public readonly DateTime creationTime;
    private object value;

    private CacheEntry(object obj, Stopwatch loadTimer) {
      // Starts at -1 because the call that creates the entry also passes through GetValue, so the
      // first hit counts as 0. This is why CleanUp adds itemsBefore to get the access count.
      hitCount = new AtomicLong(-1);
      savedTicks = new AtomicLong(0);
      creationRevision = (long) GlobalCache.instance.currentRevision;
      creationTime = SystemDate.now;
      value = obj;
      // Clamped so that a very slow load saturates at uint.MaxValue instead of wrapping around.
      loadCostTicks = (uint) Math.Min(loadTimer.ElapsedTicks, uint.MaxValue);
    }

    public static CacheEntry Create<TValue>(TValue obj, Stopwatch loadTimer) {
      return new CacheEntry(obj, loadTimer);
    }
  
    [DebuggerHidden]
    public TValue GetValue<TValue>(Stopwatch timeToGetValue) {
      // Each read from any cache advances the shared revision, which ages every other entry in
      // GetUsefulness.
      GlobalCache.instance.currentRevision.Increment();
      hitCount.Increment();
      var result = (TValue) value;
      // Credits the time this read saved: load cost minus lookup time. Example: a 5000-tick
      // computation served in 10 ticks adds 4990. On the creating call the lookup timer also
      // covers the computation, so that read adds about zero or slightly less.
      savedTicks.Add(loadCostTicks - timeToGetValue.ElapsedTicks);
      return result;
    }

    /// <summary>
    /// The 64 bytes added to the estimated key and value sizes account for per-entry overhead, so
    /// an entry is never treated as zero-sized.
    /// </summary>
    public int GetSize(object key) {
      var keySize = ObjectSizeEstimator.GetSize(key);
      return ObjectSizeEstimator.GetSize(value) + keySize + 64;
    }

    /// <summary>
    /// Saved ticks per revision of age per byte. Example: 10000 saved ticks, 99 revisions since
    /// creation (+1 gives 100), size 1000 bytes → 10000 / 100 / 1000 = 0.1.
    /// </summary>
    public double GetUsefulness(int entrySize) {
      return savedTicks / (GlobalCache.instance.currentRevision - creationRevision + 1d) / entrySize;
    }
  
    public override string ToString() {
      return string.Format("{0} bytes, saved: {1}ms", GetSize(0), 1000 * savedTicks / Stopwatch.Frequency);
    }

    /// <summary>
    /// Replaces only the value and keeps the counters and creation data. Because CacheEntry is a
    /// struct, the caller must store the modified copy back, as Cache.UpdateEntry does.
    /// </summary>
    public void UpdateValue(object newValue) {
      value = newValue;
    }
  }

  /// <summary>
  /// A composite key whose part order does not matter. Parts are held in a HashSet, so duplicates
  /// collapse: parts (a, a, b) equal parts (b, a).
  /// </summary>
  public class UnorderedCacheKey {
    private readonly HashSet<object> parts;

    protected bool Equals(UnorderedCacheKey other) {
      return parts.SetEquals(other.parts);
    }

    public override bool Equals(object obj) {
      if(ReferenceEquals(null, obj)) return false;
      if(ReferenceEquals(this, obj)) return true;
      if(obj.GetType() != GetType()) return false;
      return Equals((UnorderedCacheKey) obj);
    }
  
    public override int GetHashCode() {
      // The sum of element hashes is commutative, so any order of the same parts gives the same
      // hash, which matches SetEquals.
      return parts.Aggregate(0, (sum, e) => sum + e.GetHashCode());
    }

    [UsedImplicitly]
    private UnorderedCacheKey() { }

    public UnorderedCacheKey(params object[] parts_) {
      parts = new HashSet<object>();
      parts.AddRange(parts_);
    }
  }

  internal class GlobalCache {
    internal readonly AtomicLong currentRevision = new AtomicLong();
    public const int CLEAN_CACHE_CHECK_INTERVAL = 10 * 1000;
    
    /// <summary>
    /// Holds the lock for the whole enumeration, including while the caller processes each yielded
    /// cache. Dead weak references are pruned only after the loop finishes, so a caller that stops
    /// early skips the pruning.
    /// </summary>
    private IEnumerable<BaseCache> cacheImplementations {
      get {
        lock(this._cacheImplementations) {
          foreach(var item in this._cacheImplementations) {
            BaseCache result;
            if(item.TryGetTarget(out result))
              yield return result;
          }
          this._cacheImplementations.RemoveWhere(c => { BaseCache b; return !c.TryGetTarget(out b); });
        }
      }
    }
    
    /// <summary>
    /// Weak references let a cache that is no longer referenced elsewhere be collected; it then
    /// disappears from enumeration here.
    /// </summary>
    private readonly HashSet<WeakReference<BaseCache>> _cacheImplementations = new HashSet<WeakReference<BaseCache>>();

    private GlobalCache() {
      // Schedules CleanUp with an interval of CLEAN_CACHE_CHECK_INTERVAL. Because the singleton is
      // created on first use, this starts with the first registered cache or the first entry
      // created.
      Timer.Start(CleanUp, CLEAN_CACHE_CHECK_INTERVAL);
    }

    public void Register(BaseCache cache) {
      lock(this._cacheImplementations)
        this._cacheImplementations.Add(new WeakReference<BaseCache>(cache));
    }

    private IEnumerable<KeyValuePair<object, CacheEntry>> allEntries => this.cacheImplementations.SelectMany(bc => bc.GetEntries());

    public long totalCount => this.cacheImplementations.Sum(bc => bc.Count());

    private void CleanUp() {
      // The cleanup work is handed to MemoryPressureMonitor as a callback rather than run
      // directly.
      MemoryPressureMonitor.CheckMemoryPressure(() => {
        // Re-entering this lock inside cacheImplementations works because Monitor locks are
        // re-entrant on the same thread.
        lock(this._cacheImplementations) {
          if(this.totalCount <= 0)
            return;
          Logger.Info("Cleaning global caches: {0} items in {1} caches", this.totalCount, this._cacheImplementations.Count);
          var sw = Stopwatch.StartNew();

          // The threshold is the 0.2 percentile of usefulness over at most the first 1000 entries
          // across all caches, not the full population.
          var usefulnessThreshold = Statistics.Percentile(
            (from ce in this.allEntries
            let entry = ce.Value
            select entry.GetUsefulness(ce.Value.GetSize(ce.Key))).Take(1000).ToList(),
            0.2);

          Logger.Debug("The cache clean usefulness threshold is {0}", usefulnessThreshold);

          var initialTotalCount = this.totalCount;
          long totalTicksSaved = 0;
          long totalSizeRemoved = 0;
          long totalSizeBefore = 0;
          long totalNumberOfItemsRemoved = 0;
          var statistics = new List<string>();
          foreach(var cache in this.cacheImplementations) {
            int itemsBefore = 0;
            long ticksSaved = 0;
            long sizeBefore = 0;
            long numberRemoved = 0;
            long sizeRemoved = 0;
            long entryHits = 0;

            var timer = Stopwatch.StartNew();
            // Removing entries while enumerating is allowed here because ConcurrentDictionary
            // enumerators tolerate concurrent modification.
            foreach(var entry in cache.GetEntries()) {
              itemsBefore++;
              entryHits += entry.Value.hitCount;
              ticksSaved += entry.Value.savedTicks;
              var entrySize = entry.Value.GetSize(entry.Key);
              sizeBefore += entrySize;
              // Only entries strictly above the threshold survive, so entries equal to it are also
              // removed.
              if(entry.Value.GetUsefulness(entrySize) > usefulnessThreshold)
                continue;
              var entryKey = entry.Key;
              Logger.Trace("Removing {0} usefulness {1:F4}%", entryKey, 100d * entry.Value.GetUsefulness(entrySize));
              numberRemoved++;
              sizeRemoved += entrySize;
              cache.RemoveEntry(entryKey);
            }
            totalNumberOfItemsRemoved += numberRemoved;
            // The time spent cleaning this cache is charged against its savings before the totals
            // are added up.
            ticksSaved -= timer.ElapsedTicks;
            totalTicksSaved += ticksSaved;
            totalSizeRemoved += sizeRemoved;
            totalSizeBefore += sizeBefore;
            if(itemsBefore > 0) {
              // Converts ticks to milliseconds. The per-cache statistics line is emitted only for
              // caches that had entries.
              ticksSaved = 1000 * ticksSaved / Stopwatch.Frequency;
              var ticksSavedPerKb = 1.0d * ticksSaved / sizeBefore / 1024;
              Func<long, double> toMb = v => v / 1024.0 / 1024.0;
              // Access count adds one per item to the hit total because hitCount starts at -1, so
              // the creating access is not counted as a hit.
              statistics.Add($"{cache}\t{entryHits}\t{entryHits + itemsBefore}\t{itemsBefore}\t{itemsBefore - numberRemoved}\t" +
                $"{numberRemoved}\t{toMb(sizeBefore):F2}\t{toMb(sizeBefore - sizeRemoved):F2}\t{toMb(sizeRemoved):F2}\t{ticksSaved}\t" +
                $"{ticksSavedPerKb:F2}\t{timer.ElapsedMilliseconds}");
            }
          }
          
          Logger.Info(
            "Cache cleaned: removed {0}/{1} values, {2}/{3}MB using a usefulness threshold of {4}, which took {5}ms. " +
            $"Total saved time is {totalTicksSaved / Stopwatch.Frequency}seconds\n" +
            $"Cache name\tHit count\tAccess count\tItems before\tItems after\tItems removed\tMB before\tMB after\tMB removed\tTime saved(ms)\tSaved ms/KB\tClean duration(ms)\n" +
            $"{string.Join("\n", statistics)}\n",
            totalNumberOfItemsRemoved, initialTotalCount,
            totalSizeRemoved / 1024 / 1024, totalSizeBefore / 1024 / 1024,
            usefulnessThreshold,
            sw.ElapsedMilliseconds);
        }
      });
    }

    internal static readonly GlobalCache instance = new GlobalCache();
  }

  /// <summary>
  /// Constructing any subclass registers the instance with GlobalCache, which makes it eligible for
  /// periodic cleanup.
  /// </summary>
  public abstract class BaseCache {
    public abstract IEnumerable<KeyValuePair<object, CacheEntry>> GetEntries();
    public abstract long Count();
    public abstract void RemoveEntry(object key);
    public abstract override string ToString();

    protected BaseCache() => GlobalCache.instance.Register(this);
  }

  public abstract class ConcurrentDictionaryCache : BaseCache {
    [CanBeNull]
    protected readonly ConcurrentDictionary<object, CacheEntry> cacheEntries = new ConcurrentDictionary<object, CacheEntry>();

    public override IEnumerable<KeyValuePair<object, CacheEntry>> GetEntries() => this.cacheEntries;

    public override long Count() => this.cacheEntries?.Count ?? 0;

    public override void RemoveEntry(object key) {
      CacheEntry d;
      this.cacheEntries.TryRemove(key, out d);
    }
  }

  /// <summary>
  /// A Cache that recomputes an entry once its creation time plus itemsExpiration has passed. The
  /// check happens only when Get is called.
  /// </summary>
  public class AutoExpiredCache<TKey, TValue> : Cache<TKey, TValue> {
    private readonly TimeSpan itemsExpiration;

    public AutoExpiredCache(TimeSpan itemsExpiration, bool disableCachingInDebug = false) : base(disableCachingInDebug: disableCachingInDebug) {
      this.itemsExpiration = itemsExpiration;
      // In unit tests a -1 ms expiration makes any existing entry created at or before now count
      // as expired, so every Get recomputes.
      if(Platform.isUnitTest)
        this.itemsExpiration = TimeSpan.FromMilliseconds(-1);
    }
    
    [DebuggerHidden]
    public new TValue Get(TKey key, [InstantHandle] Func<TValue> computationFunction) {
      CacheEntry foundCacheEntry;
      if(this.cacheEntries.TryGetValue(key, out foundCacheEntry)) {
        if(foundCacheEntry.creationTime.Add(this.itemsExpiration) < SystemDate.now) {
          RemoveEntry(key);
        }
      }
      return base.Get(key, computationFunction);
    }
  }

  public class Cache<TKey, TValue> : ConcurrentDictionaryCache {
    private readonly bool disableCachingInDebug;
    private readonly string fileName;

    /// <summary>
    /// CallerFilePath supplies the calling source file; its bare name labels this cache in ToString
    /// and in the cleanup statistics.
    /// </summary>
    public Cache([CallerFilePath] string fileName_ = "", bool disableCachingInDebug = false) {
      this.fileName = Path.GetFileNameWithoutExtension(fileName_);
      this.disableCachingInDebug = disableCachingInDebug;
    }

    [DebuggerHidden]
    public TValue Get(TKey key, [InstantHandle] Func<TValue> computationFunction) {
      // Started before the lookup so GetValue measures the total time to obtain the value; on a
      // hit this is only the lookup.
      var loadTimer = Stopwatch.StartNew();
      // The ConcurrentDictionary factory may run more than once under a race, but only one
      // resulting entry is stored.
      var entry = this.cacheEntries.GetOrAdd(key, ignored => {
        var startTime = Stopwatch.StartNew();
        return CacheEntry.Create(computationFunction(), startTime);
      });
      return entry.GetValue<TValue>(loadTimer);
    }

    public void UpdateEntry(TKey key, TValue value) {
      // A new key gets a fresh entry with near-zero load cost. An existing key keeps its counters,
      // and the updated struct copy is written back.
      this.cacheEntries.AddOrUpdate(key, k => CacheEntry.Create(value, Stopwatch.StartNew()), (k, v) => {
        v.UpdateValue(value);
        return v;
      });
    }

    public void Clear() => this.cacheEntries.Clear();

    public bool ContainsKey(TKey key) => this.cacheEntries.ContainsKey(key);

    public override string ToString() => this.fileName + " Cache<" + typeof(TKey).GetFriendlyName() + ", " + typeof(TValue).GetFriendlyName() + ">";
  }

  /// <summary>
  /// Stores tasks so concurrent callers await the same pending computation instead of a finished
  /// value.
  /// </summary>
  public class AsyncCache<TKey, TValue> : BaseCache {
    protected readonly ConcurrentDictionary<object, Task<CacheEntry>> cacheEntries = new ConcurrentDictionary<object, Task<CacheEntry>>();
    private readonly string fileName;

    public AsyncCache([CallerFilePath] string fileName_ = "") {
      this.fileName = Path.GetFileNameWithoutExtension(fileName_);
    }

    public virtual async Task<TValue> GetAsync(TKey key, Func<Task<TValue>> computationFunction) {
      var loadTimer = Stopwatch.StartNew();
      var entry = await this.cacheEntries.GetOrAdd(key, async ignored => {
        var startTime = Stopwatch.StartNew();
        var result = await computationFunction().ConfigureAwait(false);
        // Restarting after the computation means GetValue sees only the time spent after the
        // result arrived, not the load itself.
        loadTimer.Restart();
        return CacheEntry.Create(result, startTime);
      }).ConfigureAwait(false);
      return entry.GetValue<TValue>(loadTimer);
    }

    /// <summary>
    /// A faulted task stays stored, so the key is removed after each failure. The loop makes at
    /// most two attempts: after the second failure the exception is rethrown.
    /// </summary>
    public async Task<TValue> GetAsyncAndRetryOnException(TKey key, Func<Task<TValue>> computationFunction) {
      var retry = 0;
      while(true) {
        try {
          return await this.GetAsync(key, computationFunction);
        } catch(Exception) {
          this.cacheEntries.TryRemove(key);
          if(++retry > 1)
            throw;
        }
      }
    }

    public override IEnumerable<KeyValuePair<object, CacheEntry>> GetEntries() {
      // Only completed tasks are exposed for cleanup, so pending and faulted entries are never
      // evicted here, while Count still includes them.
      return this.cacheEntries.Where(e => e.Value.Status == TaskStatus.RanToCompletion).Select(e => new KeyValuePair<object, CacheEntry>(e.Key, e.Value.Result));
    }

    public override long Count() => this.cacheEntries.Count;

    public override void RemoveEntry(object key) => this.cacheEntries.TryRemove(key);

    public override string ToString() => this.fileName + " AsyncCache<" + typeof(TKey).GetFriendlyName() + ", " + typeof(TValue).GetFriendlyName() + ">";
  }

  public class AutoExpiredAsyncCache<TKey, TValue> : AsyncCache<TKey, TValue> {
    private readonly TimeSpan itemsExpiration;

    public AutoExpiredAsyncCache(TimeSpan itemsExpiration) {
      this.itemsExpiration = itemsExpiration;
      if(Platform.isUnitTest)
        this.itemsExpiration = TimeSpan.FromMilliseconds(-1);
    }

    [DebuggerHidden]
    public override async Task<TValue> GetAsync(TKey key, [InstantHandle] Func<Task<TValue>> computationFunction) {
      Task<CacheEntry> foundCacheEntry;
      if(this.cacheEntries.TryGetValue(key, out foundCacheEntry)) {
        // Awaiting a stored faulted task rethrows its exception here, before base.GetAsync can
        // retry.
        var entry = await foundCacheEntry;
        if(entry.creationTime.Add(this.itemsExpiration) < SystemDate.now) {
          RemoveEntry(key);
        }
      }
      return await base.GetAsync(key, computationFunction).ConfigureAwait(false);
    }
  }
}
