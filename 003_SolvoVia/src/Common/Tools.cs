/*
 * Holds several shared utilities. PerformanceProfiler keeps per-event-type timing statistics in a
 * "current" dictionary, and a periodic timer swaps that dictionary out. The timer then logs the
 * swapped window, folds it into all-time totals and logs those too. Platform is a static facade:
 * each static call forwards to an abstract implementation on an instance that a subclass assigns,
 * and Initialize must supply resources and CPU count before resource helpers work.
 * ProgressiveCounter, RankingCollection and FrequencyRankingCollection are small, self-contained
 * helpers for clamped stepping, top-N sorting and frequency counting.
 */
#define LOG_INFO

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Threading;
using System.IO;

using SolvoVia.TeacherSupportApi.TelegramNew;
using SolvoVia.Common;
using SolvoVia.Common.Reflection;
using SolvoVia.Configuration;
using SolvoVia.TeacherSupportApi;
using System.Threading.Tasks;
using System.Net.Http;
using Newtonsoft.Json.Serialization;
using System.Runtime.CompilerServices;
using System.Reflection;
using SolvoVia.ServerApi;
using JetBrains.Annotations;

namespace SolvoVia.Common
{
	/// <summary>
	/// Events are grouped by their runtime type. Within each type, they are grouped again by their
	/// result string.
	/// </summary>
	public static class PerformanceProfiler
	{
		/// <summary>
		/// Starts at type initialization and is never restarted, so it supplies the elapsed time
		/// that all-time rates are divided by.
		/// </summary>
		static readonly Stopwatch startTime = Stopwatch.StartNew();
		/// <summary>
		/// Restarted at the end of each timer tick, so it measures the window that
		/// recentEventStatistics covers.
		/// </summary>
		static readonly Stopwatch lastStatisticsUpdateTime = Stopwatch.StartNew();
		public static volatile ConcurrentDictionary<Type, EventStatistics> recentEventStatistics = new ConcurrentDictionary<Type, EventStatistics>();
		public static volatile ConcurrentDictionary<Type, EventStatistics> allTimeEventStatistics = new ConcurrentDictionary<Type, EventStatistics>();
		/// <summary>
		/// Receives every completed event until the timer replaces it with a fresh dictionary; the
		/// replaced one becomes recentEventStatistics.
		/// </summary>
		static volatile ConcurrentDictionary<Type, EventStatistics> currentEventStatistics = new ConcurrentDictionary<Type, EventStatistics>();

		/// <summary>
		/// Keyed by the event instance itself, so one instance can be in flight only once at a
		/// time; EventInfo carries no data.
		/// </summary>
		private static readonly ConcurrentDictionary<ProfilingEvent, EventInfo> ongoingEvents = new ConcurrentDictionary<ProfilingEvent, EventInfo>();

        /// <summary>
        /// When false, the timer tick returns at once, so current statistics keep accumulating and
        /// the window timer keeps running until printing resumes.
        /// </summary>
        public static bool printStatistics = true;

        /// <summary>
        /// Multiplies before dividing so that sub-second tick counts survive integer division; with
        /// a frequency of 10,000,000, 25,000,000 ticks give 2500 ms.
        /// </summary>
        public static long TicksToMilliseconds (long ticks) {
            return ticks * 1000 / Stopwatch.Frequency;
        }

        /// <summary>
        /// GetOrAdd creates the per-type bucket on first use, so concurrent first events of one
        /// type share a single EventStatistics.
        /// </summary>
        static EventStatistics GetStatistics (ProfilingEvent ev) {
			return currentEventStatistics.GetOrAdd(ev.GetType(), ignored => new EventStatistics());
		}
        
		/// <summary>
		/// Records an occurrence with zero duration; a type with only such events prints just its
		/// occurrence count.
		/// </summary>
		public static void AddEvent(ProfilingEvent ev) {
			GetStatistics(ev).Add(0, ev.description, ev.result);
		}

		/// <summary>
		/// Must be paired with EndEvent on the same instance; starting it twice before ending
		/// throws.
		/// </summary>
		public static void StartEvent(ProfilingEvent ev) {
			var added = ongoingEvents.TryAdd(ev, new EventInfo ());
			if (!added)
				throw new InvalidOperationException("The profiling event already exists in the map");
		}
		public static void EndEvent(ProfilingEvent ev) {
			EventInfo eventInfo;
			var removed = ongoingEvents.TryRemove(ev, out eventInfo);
			if (!removed)
				throw new InvalidOperationException("The profiling does not exist in the map");

            // The duration comes from the event's own elapsedTicks, not from the map entry.
            GetStatistics(ev).Add(ev.elapsedTicks, ev.description, ev.result);
		}

		public static string GetEventName<T>() where T : ProfilingEvent
		{
            return GetEventName(typeof (T));
        }

        public static string GetEventName(Type type) {
            return type.Name.TrimEnd("Event");
        }

        /// <summary>
        /// Keeps one ResultStatistics per result string; all counters are AtomicLong so concurrent
        /// Add calls can update them without a lock.
        /// </summary>
        public class EventStatistics {
			public class ResultStatistics {
				public readonly AtomicLong totalDurationTicks = new AtomicLong(0);
				public readonly AtomicLong maximumDurationTicks = new AtomicLong(0);
				public readonly AtomicLong numberOfOccurrences = new AtomicLong(0);

				/// <summary>
				/// Tracks the description of whichever occurrence set the current maximum duration.
				/// </summary>
				public volatile string longestDescription;
			    public long averageDurationTicks {
			        get {
			            // Returns -1 as a sentinel when nothing has been recorded, avoiding
			            // division by zero.
			            if (numberOfOccurrences == 0) return -1;

			            return (long) totalDurationTicks/(long) numberOfOccurrences; }
			    }

			    /// <summary>
			    /// Merges another bucket into this one: totals and counts are summed, and the
			    /// maximum is raised. The description follows the maximum only when SetMaximum
			    /// reports that it changed. Returns this, so calls can be chained.
			    /// </summary>
			    public ResultStatistics Add(ResultStatistics other) {
					totalDurationTicks.Add(other.totalDurationTicks);
					if (maximumDurationTicks.SetMaximum(other.maximumDurationTicks)) {
						longestDescription = other.longestDescription;
					}

					numberOfOccurrences.Add(other.numberOfOccurrences);
					return this;
				}

                public string ToString(long allEventsMilliseconds, long elapsedMilliseconds, bool isPerResultStat) {
                    // Zero total time or a zero-length window makes the percentage and rate
                    // meaningless, so only the count is shown.
                    if (totalDurationTicks.value == 0 || allEventsMilliseconds == 0 || elapsedMilliseconds == 0) {
                        return $"{numberOfOccurrences} occurrences";
                    }

                    // Descriptions over 200 characters are cut, and the suffix tells how many
                    // characters were dropped.
                    var longestDescStr = (isPerResultStat && longestDescription != null)
                            ? "\n\t\t\tLongest to process: " + longestDescription.Truncate(200, "..." + (longestDescription.Length - 200) + " more chars")
                            : "";
                    var totalMilliseconds = TicksToMilliseconds(totalDurationTicks);
				    // The share is this bucket's time against all events in the window, e.g. 300
				    // ms of 1200 ms gives 25%. The rate uses the window length, e.g. 90
				    // occurrences over 60000 ms gives 1.50 per second.
				    var result = $"{numberOfOccurrences} occurrences / {100 * totalMilliseconds / allEventsMilliseconds}% -- " +
						  $"average: {(numberOfOccurrences == 0 ? "NA" : string.Format("{0:0.00}", TicksToMilliseconds(averageDurationTicks)))}ms, " +
						  $"max: {TicksToMilliseconds(maximumDurationTicks)}ms, " +
						  $"total: {totalMilliseconds}ms, " +
						  $"{1000d * numberOfOccurrences / elapsedMilliseconds:0.00} per second" +
						  $"{longestDescStr}";

					return result;
				}
			}

			/// <summary>
			/// Keyed by result string; the key must be non-null for ConcurrentDictionary.
			/// </summary>
			public readonly ConcurrentDictionary<string, ResultStatistics> results = new ConcurrentDictionary<string, ResultStatistics>();

			/// <summary>
			/// Folds a whole window of statistics in, result by result, creating missing buckets.
			/// </summary>
			public void Add(EventStatistics currentStats) {
				foreach (var pair in currentStats.results)
				{
					results.GetOrAdd(pair.Key, ignored => new ResultStatistics()).Add(pair.Value);
				}
			}

			public void Add(long durationTicks, string description, string result) {
				var stat = results.GetOrAdd(result, ignored => new ResultStatistics());
				stat.numberOfOccurrences.Increment();
				stat.totalDurationTicks.Add(durationTicks);

				// The description is replaced only when this duration becomes the new maximum.
				if (stat.maximumDurationTicks.SetMaximum(durationTicks)) {
					stat.longestDescription = description;
				}
			}

            /// <param name="totalMilliseconds">All events</param>
            /// <param name="elapsedMilliseconds">Elapsed time</param>
			public string ToString(long totalMilliseconds, long elapsedMilliseconds) {
			    // Each fold step builds a fresh ResultStatistics, so the stored buckets are not
			    // mutated. Aggregate needs at least one entry in results.
			    var allresults = results.Values.Aggregate((stat1, stat2) => new ResultStatistics().Add(stat1).Add(stat2));
			    // The per-result breakdown is skipped when the only result key is the empty
			    // string, i.e. the events carry no result distinction.
			    var detailedresults = results.Count != 1 || results.First().Key.Length != 0
                    ? string.Join("", results.OrderBy(r => r.Key)
                    .Select(r =>
                            "\t\t" + r.Key + ": " + r.Value.ToString(totalMilliseconds, elapsedMilliseconds, true) + "\n"))
                    : "";
                // The longest description is printed on the summary line only when there is no
                // per-result breakdown; otherwise each breakdown line carries its own.
                return allresults.ToString(totalMilliseconds, elapsedMilliseconds, detailedresults.Length == 0) + "\n" + detailedresults;
			}
		}

		class EventInfo {
		}

		/// <summary>
		/// Schedules the reporting tick every 60 seconds, with the first run 10 seconds after type
		/// initialization.
		/// </summary>
		static PerformanceProfiler()
		{
			Timer.Start(
				() => {
				    if (!printStatistics) return;

				    // Swaps dictionaries so the events reported here are a closed window. Events
				    // recorded after the swap land in the new dictionary and appear next tick.
				    recentEventStatistics = currentEventStatistics;
				    currentEventStatistics = new ConcurrentDictionary<Type, EventStatistics>();

				    var summary = new StringBuilder();

				    var ongoingEventsFlag = false;
				    // In-flight events are listed with their running time, grouped by type; the
				    // heading appears only if any exist.
				    foreach (var group in ongoingEvents.GroupBy(ev => ev.Key.GetType())) {
				        if (!ongoingEventsFlag) {
				            summary.AppendLine("Ongoing events:");
				            ongoingEventsFlag = true;
				        }

				        summary.AppendFormat("\t{0}: {1} events\n", GetEventName(group.Key), group.Count());

				        foreach (var ev in group) {
				            summary.AppendFormat("\t\t{0} {1} ms\n", ev.Key.description, ev.Key.elapsedMilliseconds);
				        }
				    }

                    // The current window's rate uses the time since the last tick.
                    LogCompletedEventStatistics(summary, "Completed events (current)", recentEventStatistics, lastStatisticsUpdateTime.ElapsedMilliseconds);

				    foreach (var pair in recentEventStatistics) {
				        // The value argument is evaluated eagerly, so a spare EventStatistics is
				        // built even when the type already exists.
				        allTimeEventStatistics.GetOrAdd(pair.Key, new EventStatistics()).Add(pair.Value);
				    }

				    LogCompletedEventStatistics(summary, "Completed events (all time)", allTimeEventStatistics,
				        startTime.ElapsedMilliseconds);

				    // Nothing is logged when there were neither ongoing nor completed events.
				    if (summary.Length > 0) {
				        var logMessage = $"Performance statistics:\n{string.Join("\n", summary.ToString().Split('\n').Select(str => "\t" + str))}" +
				                         $"\tMemory usage: {MemoryPressureMonitor.memoryUsageStats}\n\t\tCPU usage: {MemoryPressureMonitor.cpuUsageStats}";

				        Logger.Info("{0}", logMessage);
				    }

				    // Restarting last keeps the next window aligned with the next dictionary swap.
				    lastStatisticsUpdateTime.Restart();
				}, periodMilliseconds: 60 * 1000, initialDelayMilliseconds: 10 * 1000);
            
        }

	    /// <summary>
	    /// The denominator for percentages is the total time across every event type in the given
	    /// data, so each type's share is relative to all tracked work. Types are listed in name
	    /// order, and the title is written only before the first entry.
	    /// </summary>
	    private static void LogCompletedEventStatistics(StringBuilder summary, string title, ConcurrentDictionary<Type, EventStatistics> statisticalData, long elapsedMilliseconds) {
	        bool completedEventsFlag = false;

	        var allTimeTotalMilliseconds = TicksToMilliseconds(statisticalData.Sum(s => s.Value.results.Sum(st => (long) st.Value.totalDurationTicks)));
	        foreach (var pair in statisticalData.OrderBy(sd => GetEventName(sd.Key))) {
	            if (!completedEventsFlag) {
	                summary.AppendLine(title + ":");
	                completedEventsFlag = true;
	            }

	            summary.AppendFormat("\t{0}: {1}", GetEventName(pair.Key), pair.Value.ToString(allTimeTotalMilliseconds, elapsedMilliseconds));
	        }
	    }
	}

    /// <summary>
    /// Each public static member forwards to the matching protected abstract member on instance.
    /// Calls made before a subclass assigns instance fail with NullReferenceException.
    /// </summary>
    public abstract class Platform
	{
        /// <summary>
        /// Random is not thread-safe, so each thread gets its own instance.
        /// </summary>
        static readonly ThreadLocal<Random> random_ = new ThreadLocal<Random>(() => new Random());

        protected abstract void StartThreadImpl(string name, bool background, Action action);
        protected abstract Task<INetworkClient> SendHttpRequestImpl(HttpMethod method, string url, string body, Dictionary<string, string> extraHeaders = null);
        protected abstract string GetStackTraceImpl();
        protected abstract TaskFactory GetThreadPoolImpl(object id);
        protected abstract string GetCurrentThreadNameImpl();
        protected abstract ResourceName GetFileNextToBinaryImpl(ResourceName fileName);
        protected abstract IValueProvider GetReflectionValueProviderImpl(MemberInfo memberInfo);
        protected abstract object CreateUninitializedObjectImpl(Type tp);
        protected abstract SolvoVia.Configuration.PublisherBranding[] GetAllBrandingsImpl();
        protected abstract ITelegramClient GetTelegramClientImpl();
        protected abstract ILogWriter CreateLogWriterImpl(string logFilename, bool logToConsole, bool makeValidFileName);
        protected abstract Task RunServerImpl(int portNumber, Func<INetworkClient, Task> clientHandler, [CanBeNull] Task cancel = null);

        /// <summary>
        /// Only subclasses can assign it, and only this class can read it.
        /// </summary>
        protected static Platform instance { private get; set; }

        public static void StartThread(string name, bool background, Action action) => instance.StartThreadImpl( name, background, action);

        public static Task<INetworkClient> SendHttpRequest(HttpMethod method, string url, string body, Dictionary<string, string> extraHeaders = null) {
            return instance.SendHttpRequestImpl(method, url, body, extraHeaders);
        }
	    public static string GetStackTrace()
	    {
	        return instance.GetStackTraceImpl();
        }
        public static Random random => random_.Value;
        public static TaskFactory GetThreadPool(object id) => instance.GetThreadPoolImpl(id);
        public static string GetCurrentThreadName() => instance.GetCurrentThreadNameImpl();
	    public static ResourceName GetFileNextToBinary(ResourceName fileName) => instance.GetFileNextToBinaryImpl(fileName);

	    /// <summary>
	    /// Assigned only by Initialize; the resource stream and reader/writer helpers depend on it.
	    /// </summary>
	    public static IResourcesApi resources { get; private set; }
	    public static Task<TValue> StartTask<TValue>(Type threadPoolId, Func<TValue> function)
	        => GetThreadPool(threadPoolId).StartNew(function);
	    
	    public static Stream GetResourceStream(ResourceName name, ResourceMode mode, bool forceOpenFromOutput = false)
	        => resources.GetResource(name, mode, forceOpenFromOutput);

	    /// <summary>
	    /// Writes UTF-8 without a byte-order mark through a 4 MiB buffer. AutoFlush is off, so the
	    /// caller must flush or dispose the writer to get the data out.
	    /// </summary>
	    public static StreamWriter GetTextResourceWriter(ResourceName name, ResourceMode mode)
	        => new StreamWriter(GetResourceStream(name, mode), new UTF8Encoding(false), 4*1024*1024) {AutoFlush = false};

        public static StreamReader GetTextResourceReader(ResourceName filename)
	        => new StreamReader(GetResourceStream(filename, ResourceMode.Open), Encoding.UTF8);

        public static IValueProvider GetReflectionValueProvider(MemberInfo memberInfo) => instance.GetReflectionValueProviderImpl(memberInfo);

        public static object CreateUninitializedObject(Type tp) => instance.CreateUninitializedObjectImpl(tp);

        /// <summary>
        /// Lazily yields this assembly's types that pass the IsEqualsInCurrentAssembly check,
        /// skipping open generic definitions, which cannot be instantiated for testing.
        /// </summary>
        internal static IEnumerable<TypeInfo> GetAllTypesToValidateEquality() {
            var assembly = typeof (Platform).GetTypeInfo().Assembly;
            foreach (var t in assembly.DefinedTypes) {
                if (Utils.Reflection.IsEqualsInCurrentAssembly(t.AsType()) && !t.IsGenericTypeDefinition) {
                    yield return t;
                }
            }
        }

        /// <summary>
        /// A null argument validates every qualifying type; otherwise only the given type is
        /// checked.
        /// </summary>
        internal static void ValidateEquality(Type typeToCheck = null) {
            var typesToValidateEquality = typeToCheck == null
                    ? GetAllTypesToValidateEquality()
                    : new TypeInfo[] { typeToCheck.GetTypeInfo() };

            foreach (var t in typesToValidateEquality) {
                Logger.Info("Validating " + t);
                EqualityTest.ValidateEquals(t.GetFastType());
                Logger.Info("Done " + t);
            }
        }

	    public static SolvoVia.Configuration.PublisherBranding[] GetAllBrandings() => instance.GetAllBrandingsImpl();
	    public static ITelegramClient GetTelegramClient() => instance.GetTelegramClientImpl();
	    public static PlatformType type { get; protected internal set; }
		public static bool isVideoLearningPlatform = false;
        public static string freemiumDiscountMode = "";
        public static bool isIndexingFictionCorpus = false;
	    public static bool isMobile => type == PlatformType.iOS || type == PlatformType.Android;
	    public static bool isAndroid => type == PlatformType.Android;
	    public static bool isIos => type == PlatformType.iOS;
	    /// <summary>
	    /// Defined as the complement of isMobile, so Windows and None both count as server.
	    /// </summary>
	    public static bool isServer {
	        get {
	            var res = !isMobile;
                AlpDebug.Verify(res ^ isMobile, "The process should be either in mobile or server mode, but not both");
                return res;
            }
	    }

	    /// <summary>
	    /// Pointer size is 8 bytes only in a 64-bit process.
	    /// </summary>
	    public static bool is64BitProcess => IntPtr.Size == 8;

        public static int numberOfCpus { get; private set; }
	    
	    public static Version version = typeof (Platform).GetTypeInfo().Assembly.GetName().Version;
	    public static string versionString = typeof (Platform).GetTypeInfo().Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion;

	    public static bool isUnitTest = false;
	    public static bool isDeveloperMachine = false;
        public static bool isGeneratingResources = false;
	    public static bool sslEnabled = false;
	    
	    /// <summary>
	    /// Stores the CPU count and resources, then logs a build timestamp derived from the
	    /// assembly version. Build is taken as days and Revision as two-second units after the base
	    /// date, e.g. Build 31 and Revision 1800 add 31 days and 3600 seconds.
	    /// </summary>
	    protected static void Initialize(IResourcesApi resourcesApi_, int numberOfCpus_, IJallatiaServer jallatiaServer = null) {
            numberOfCpus = numberOfCpus_;
            resources = resourcesApi_;

	        string dateStr;
	        {
	            var dt = new DateTime(2000, 1, 1);
	            dt = dt.AddDays(version.Build);
	            dt = dt.AddSeconds(version.Revision * 2);

                dateStr = dt.ToInvariantCultureString(true);
	        }

	        Logger.Info("Initialized SolvoVia{0} built on {1} version {2}", is64BitProcess ? "-x64" : "-x86", dateStr, versionString);
        }
	    protected Platform() {}
	    
	    /// <summary>
	    /// Does nothing while no status message task is set. Otherwise it awaits the message and
	    /// then its update, without resuming on a captured context.
	    /// </summary>
	    public static async Task UpdateSlackStatusMessage(string currentStatus) {
	        if (_slackStatusMessage != null) {
                await (await _slackStatusMessage.ConfigureAwait(false)).Update(currentStatus).ConfigureAwait(false);
            }
	    }
	    public static ILogWriter CreateLogWriter(string logFilename, bool logToConsole, bool makeValidFileName = false) => instance.CreateLogWriterImpl(logFilename, logToConsole, makeValidFileName);

	    public static Task<ISlackMessage> _slackStatusMessage;
        public static Func<IExecutionContext> CaptureExecutionContext;
        public static Task RunServer(int portNumber, Func<INetworkClient, Task> clientHandler, [CanBeNull] Task cancel = null) => instance.RunServerImpl(portNumber, clientHandler, cancel);

        public enum PlatformType
        {
            iOS,
            Android,
            Windows,
            None
        }
	}

    /// <summary>
    /// Steps a value up or down by a fixed amount, clamped to [minValue, maxValue]. The operators
    /// change the instance and return it, so prefix and postfix forms affect the same object.
    /// </summary>
    public class ProgressiveCounter
    {
        readonly int initialValue;
        readonly int step;
        readonly int minValue;
        readonly int maxValue;
        
        public int currentValue { get; private set; }

		/// <summary>
		/// Example with min 0, max 10 and step 4, starting at 5: ++ gives 9, a second ++ clamps to
		/// 10, and -- then gives 6.
		/// </summary>
		public static ProgressiveCounter operator ++(ProgressiveCounter counter)
        {
        	counter.currentValue = Math.Min(counter.maxValue, counter.currentValue + counter.step);
			return counter;
        }

		public static ProgressiveCounter operator --(ProgressiveCounter counter)
        {
        	counter.currentValue = Math.Max(counter.minValue, counter.currentValue - counter.step);
			return counter;
        }

		public static implicit operator int (ProgressiveCounter counter)
        {
			return counter.currentValue;
        }

	    public ProgressiveCounter(int initialValue, int minValue, int maxValue, int step)
	    {
	        // The initial value is not clamped, so currentValue can lie outside the range until
	        // the first step.
	        if(minValue > maxValue)
	            throw new ArgumentException("minValue value should be less than maxValue");

		    this.initialValue = initialValue;
		    currentValue = initialValue;
            this.step = step;
	        this.minValue = minValue;
	        this.maxValue = maxValue;
	    }

		/// <summary>
		/// Returns to the constructor's initial value, not to a bound.
		/// </summary>
		public void Reset()
		{
			currentValue = initialValue;
        }
    }

    /// <summary>
    /// Collects items and returns them sorted, using either a comparison or a key selector. Exactly
    /// one of the two is set, depending on which constructor ran.
    /// </summary>
    public class RankingCollection<TValue>
	{
		readonly Comparison<TValue> comparison;
	    readonly Func<TValue, IComparable> selector;
		readonly List<TValue> items = new List<TValue>();

		public RankingCollection (Comparison<TValue> comparison_) {
			comparison = comparison_;
		}
        public RankingCollection(Func<TValue, IComparable> selector_)
        {
            selector = selector_;
        }

		public void Add (TValue obj) {
			lock (items) {
				items.Add(obj);
			}
		}

		/// <summary>
		/// Sorts and copies to an array while holding the lock, so the result is a snapshot
		/// unaffected by later Adds.
		/// </summary>
		public TValue[] GetTopItems (int itemsToTake = int.MaxValue) {
			lock (items) {
				// A selector sorts in descending key order, because b is compared against a. A
				// comparison is applied exactly as given.
				if(selector != null)
					return GetTopItems(items, itemsToTake,	
                        (a, b) => selector(b).CompareTo(selector(a)))
                        .ToArray();
				return GetTopItems(items, itemsToTake, comparison).ToArray();
			}
		}

        /// <summary>
        /// OrderBy is a stable sort, so equal items keep their input order; the result is lazy
        /// until enumerated.
        /// </summary>
        public static IEnumerable<TValue> GetTopItems(IEnumerable<TValue> items, int itemsToTake, Comparison<TValue> comparison) {
			return items
				.OrderBy(i => i, Comparer<TValue>.Create(comparison))
				.Take(itemsToTake);
		}
	}

	/// <summary>
	/// Counts occurrences per distinct item and returns the most frequent first; all access is
	/// guarded by locking the dictionary.
	/// </summary>
	public class FrequencyRankingCollection<TValue>
	{
		public struct FrequencyRankedItem
		{
			public readonly TValue item;
			public readonly long occurrences;

			public FrequencyRankedItem(TValue item, long occurrences)
			{
				this.item = item;
				this.occurrences = occurrences;
			}

            public override string ToString() {
                return item + " - " + occurrences;
            }
		}

		readonly Dictionary<TValue, AtomicLong> items = new Dictionary<TValue, AtomicLong>();

		public void Add (TValue item) 
		{
		    lock (items) {
		        // The counter for a newly seen item starts at zero and is then incremented to one.
		        items.GetOrAdd(item, () => 0).Increment();
		    }
		}

        public void AddRange(IEnumerable<TValue> newItems) {
            // Holds the lock for the whole batch. Add re-enters the same lock, which Monitor
            // allows, so readers never see a partly added batch.
            lock (items) foreach (var word in newItems) {
                Add(word);
            }
        }

        public FrequencyRankedItem[] GetTopItems(int itemsToTake) {
            lock (items)
            {
                // Sorts by count in descending order; items with equal counts keep the
                // dictionary's enumeration order, because OrderBy is stable.
                return RankingCollection<System.Collections.Generic.KeyValuePair<TValue, AtomicLong>>.GetTopItems(items, itemsToTake, (a, b) => b.Value.CompareTo(a.Value))
                    .Select(i => new FrequencyRankedItem(i.Key, i.Value))
                    .ToArray();
            }
        }
    }
    
}
