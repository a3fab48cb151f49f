/*
 * Supplies shared building blocks: a value wrapper with value-based equality, an abstract network
 * client with byte-count and HTTP header reads, marker attributes, an instance pool, a format-only
 * translation helper, a level-filtered static logger, a memory pressure monitor that runs
 * registered cleanup callbacks, an Optional holder, parallel select helpers and a profiling event
 * base. The pool tracks free slots through a waitable counter plus a busy flag per slot, and a
 * slot is returned by disposing its handle. Logger needs Initialize with a writer before any
 * enabled level prints, and the memory monitor's static members need a subclass to have set impl.
 * Profiling events report their start and end to PerformanceProfiler from construction and
 * disposal. The two defines keep the Error and Info calls made in this file compiled in, while
 * Warn, Debug and Trace calls here are dropped.
 */
#define LOG_ERROR
#define LOG_INFO

using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using SolvoVia.Web;
using JetBrains.Annotations;

namespace SolvoVia.Common
{
    /// <summary>
    /// Base for wrappers around one value, where TChild is the deriving type itself; equality and
    /// hashing follow the wrapped value rather than the wrapper reference.
    /// </summary>
    public abstract class HungarianBase<TChild, TValue> : IEquatable<HungarianBase<TChild, TValue>>
        where TChild : HungarianBase<TChild, TValue>
    {
        /// <summary>
        /// Set only by the protected constructor that takes a value; the parameterless constructor
        /// leaves it at default(TValue), which is null for reference types.
        /// </summary>
        [Required] public readonly TValue value;

        /// <summary>
        /// This typed overload compares values only and does not check runtime types, so two
        /// different derived types holding equal values compare equal here.
        /// </summary>
        public bool Equals(HungarianBase<TChild, TValue> other)
        {
            // Casting to object forces a reference comparison instead of calling the overloaded ==
            // operator, which would recurse back into Equals.
            if ((object)other == null)
            {
                return false;
            }
            if ((object)this == (object)other)
            {
                return true;
            }
            // Covers the same reference and the case where both values are null, so two wrappers
            // holding null are equal; after this, a null on just one side gives false.
            if ((object)value == (object)other.value)
            {
                return true;
            }
            if ((object)value == null)
            {
                return false;
            }
            if ((object)other.value == null)
            {
                return false;
            }
            return value.Equals(other.value);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if ((object)this == obj)
            {
                return true;
            }
            // Requires an exact runtime type match, so unlike the typed overload, wrappers of two
            // different derived types are never equal through this path.
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((HungarianBase<TChild, TValue>)obj);
        }

        public override int GetHashCode()
        {
            return value.GetHashCode();
        }

        public static bool operator ==(HungarianBase<TChild, TValue> left,
            HungarianBase<TChild, TValue> right)
        {
            // Resolves to the static object.Equals, which handles null operands and then calls the
            // virtual Equals(object), so the operators include the runtime type check.
            return Equals(left, right);
        }

        public static bool operator !=(HungarianBase<TChild, TValue> left,
            HungarianBase<TChild, TValue> right)
        {
            return !Equals(left, right);
        }

        protected HungarianBase()
        {
        }

        protected HungarianBase(TValue value_)
        {
            value = value_;
        }

        public override string ToString()
        {
            return value.ToString();
        }
    }

    /// <summary>
    /// Abstract transport: derived classes supply the endpoint strings, the stream and line I/O,
    /// and this class builds HTTP header parsing and body reads on top of them.
    /// </summary>
    public abstract class INetworkClient : IDisposable
    {
        /// <summary>
        /// A 30 second limit; no code in this class reads it.
        /// </summary>
        public static readonly TimeSpan NETWORK_TIMEOUT = TimeSpan.FromSeconds(30);

        public abstract string remoteEndpointString { get; }

        public abstract string remoteEndpointAddressString { get; }

        public abstract System.IO.Stream stream { get; }

        public abstract Task<string> ReadLine();

        public abstract Task WriteLine(string line);

        public abstract Task Write(System.IO.Stream stream);

        public abstract void Dispose();

        /// <summary>
        /// Parsing is handed to HttpRequestHeader.Read, which reads from this client.
        /// </summary>
        public Task<HttpRequestHeader> ReadHttpRequestHeader()
            => HttpRequestHeader.Read(this);

        public Task<HttpResponseHeader> ReadHttpResponseHeader()
            => HttpResponseHeader.Read(this);

        /// <summary>
        /// Reads exactly byteCount bytes and decodes them as UTF-8, or reads until the stream ends
        /// when byteCount is long.MaxValue; it uses blocking Stream.Read calls and contains no
        /// await.
        /// </summary>
        public async Task<string> Read(long byteCount)
        {
            int readCount = 0;
            // The first buffer is capped at 10 MB: byteCount 100 gives 100 bytes, while
            // long.MaxValue gives 10,485,760 bytes.
            var buffer = new byte[Math.Min(byteCount, 10 * 1024 * 1024)];
            while (readCount < byteCount)
            {
                if (readCount == buffer.Length)
                {
                    // A full buffer doubles, capped at byteCount and int.MaxValue; when reading to
                    // the end, 10 MB grows to 20 MB, then 40 MB.
                    Array.Resize(ref buffer, (int)Math.Min(byteCount, Math.Min(buffer.Length * 2L, int.MaxValue)));
                }
                int thisReadCount = stream.Read(buffer, readCount, buffer.Length - readCount);
                if (thisReadCount <= 0)
                {
                    // long.MaxValue is the read-to-end sentinel; any other count that meets the
                    // end early is an error, e.g. asking for 100 bytes and getting 60 reports 40
                    // more bytes.
                    if (byteCount == long.MaxValue)
                    {
                        // since we are reading stream to end... we got to it :)
                        break;
                    }
                    throw new HttpRequestException("Unexpected end of stream: wanted to read " + (byteCount - readCount) + " more bytes");
                }

                readCount += thisReadCount;
            }

            // Only the filled part of the buffer is decoded, not its spare capacity.
            return System.Text.Encoding.UTF8.GetString(buffer, 0, readCount);
        }

        public async Task<string> ReadAll()
        {
            // The StreamReader is not disposed, so the underlying stream stays open after the
            // remaining text has been read.
            return new System.IO.StreamReader(stream, System.Text.Encoding.UTF8).ReadToEnd();
        }

        /// <summary>
        /// Checks X-Forwarded-For, then X-Remote-IP, then the socket address; header values are
        /// returned as they are, so a list of comma-separated addresses comes back whole.
        /// </summary>
        public string GetClientIp(HttpRequestHeader requestHeader)
        {
            // First try reading X-Forwarded-For
            var xforwardedFor = requestHeader.GetHeader("x-forwarded-for");
            if (!xforwardedFor.IsNullOrEmpty())
            {
                return xforwardedFor;
            }

            // Then try x-remote-ip
            var xRemoteIp = requestHeader.GetHeader("x-remote-ip");
            if (!xRemoteIp.IsNullOrEmpty())
            {
                return xRemoteIp;
            }


            // Use the actual endpoint
            return remoteEndpointAddressString;
        }
    }

    /// <summary>
    /// Marker with no data for fields and properties; its meaning comes from whatever code reads
    /// it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class Transient : Attribute
    {
        public Transient()
            : base()
        {
        }
    }

    /// <summary>
    /// Marker for fields and properties that carries an optional class name, an empty string when
    /// the parameterless constructor is used.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class ReadonlyJsonProperty : Attribute
    {
        public readonly string className;

        public ReadonlyJsonProperty()
        {
            className = "";
        }

        public ReadonlyJsonProperty(string className_)
        {
            className = className_;
        }
    }

    /// <summary>
    /// Class-level marker with no data.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class JsonMinimalSerialization : Attribute
    {
        public JsonMinimalSerialization()
            : base()
        {
        }
    }

    /// <summary>
    ///     Pool for instances of type TValue.
    /// </summary>
    /// <typeparam name="TValue">The type of value stored in the pool</typeparam>
    public class InstancePool<TValue> where TValue : class
    {
        /// <summary>
        /// Passing the value by ref lets the action replace the pooled instance; the pool then
        /// stores the replacement.
        /// </summary>
        public delegate Task<TResult> UseInstanceDelegate<TResult>(ref TValue value);

        /// <summary>
        /// Factory that fills a slot the first time that slot is acquired while empty.
        /// </summary>
        private readonly Func<TValue> instanceProvider;

        /// <summary>
        ///     All instances known to this pool.
        ///     Never null.
        /// </summary>
        [NotNull]
        private volatile InstanceInfo[] instances;

        /// <summary>
        /// Number of slots not marked busy; bounded pools wait on it, unbounded pools grow when it
        /// reaches zero.
        /// </summary>
        private readonly WaitableValue<int> freeInstanceCount;

        /// <summary>
        /// int.MaxValue means unbounded: the pool starts with one slot and grows on demand.
        /// </summary>
        private readonly int maxInstances;

        private readonly string poolName;

        public InstancePool(Func<TValue> instanceProvider_, int maxInstances_ = int.MaxValue, string poolName_ = null)
        {
            if (poolName_ == null)
            {
                poolName_ = typeof(TValue).Name;
            }
            poolName = poolName_;
            maxInstances = maxInstances_;
            instanceProvider = instanceProvider_;
            // A bounded pool allocates all its slots at once with no instances in them, e.g.
            // maxInstances 4 gives 4 slots and a free count of 4.
            instances = new InstanceInfo[maxInstances == int.MaxValue ? 1 : maxInstances];
            for (int i  = 0; i < instances.Length; ++i)
            {
                instances[i] = new InstanceInfo();
            }
            freeInstanceCount = new WaitableValue<int>(instances.Length);
        }

        /// <summary>
        ///     Increases capacity of instances array.
        /// </summary>
        /// <param name="n">The amount of elements to allocate</param>
        private void SetCapacity(int n)
        {
            // Only grows. The existing slot objects are copied to the same positions, so busy
            // flags, instances and indexes held by AcquiredInstance handles stay valid, and the
            // new positions get fresh slots.
            lock(this)
            {
                if (instances.Length >= n)
                {
                    return;
                }

                var newInstances = new InstanceInfo[n];
                instances.CopyTo(newInstances, 0);

                for (int i = 0; i < newInstances.Length; ++i)
                {
                    newInstances[i] = newInstances[i] ?? new InstanceInfo();
                }

                // Adds n minus the old length to the free count, e.g. growing from 5 to 7 adds 2;
                // the lambda reads instances.Length, so this runs before the array is replaced.
                freeInstanceCount.Update(v => v + n - instances.Length);
                instances = newInstances;
                Logger.Info("Instance pool {0} now has {1} elements, {2} of them are available", poolName, instances.Length, freeInstanceCount);
            }
        }

        /// <summary>
        /// Blocks on AcquireInstance().Result; the using block returns the slot even when the
        /// action throws.
        /// </summary>
        public TResult UseInstance<TResult>(Func<TValue, TResult> action)
        {
            using(var instance = AcquireInstance().Result)
            {
                return action(instance.instance);
            }
        }

        public Task UseInstanceAsync(Func<TValue, Task> action)
        {
            // Wraps the action into one that returns 0, so the generic overload does the acquire
            // and release.
            return UseInstanceAsync(async (TValue i) => { await action(i).ConfigureAwait(false); return 0; });
        }

        public async Task<TResult> UseInstanceAsync<TResult>(Func<TValue, Task<TResult>> action)
        {
            using(var instance = await AcquireInstance().ConfigureAwait(false))
            {
                return await action(instance.instance).ConfigureAwait(false);
            }
        }

        public async Task<TResult> UseInstanceAsync<TResult>(UseInstanceDelegate<TResult> action)
        {
            using (var instance = await AcquireInstance())
            {
                var value = instance.instance;
                var res = await action(ref value).ConfigureAwait(false);
                // Writes the possibly replaced value back into the slot, so the next acquirer gets
                // the replacement.
                instance.instance = value;
                return res;
            }
        }

        /// <summary>
        ///     Finds a free instance and marks it as busy.
        ///     Never returns null.
        /// </summary>
        private async Task<int> GetFreeInstance()
        {
            // Loops until it claims a slot; a scan can find nothing when other callers claim slots
            // first, and then the wait or growth step runs again.
            while(true)
            {
                if (maxInstances != int.MaxValue)
                {
                    // A bounded pool waits until at least one slot is free instead of growing.
                    await freeInstanceCount.Condition(i => i > 0).ConfigureAwait(false);
                }
                else if (freeInstanceCount.value == 0)
                {
                    // The count is checked again under the lock, so only one of several concurrent
                    // callers grows the array; SetCapacity takes the same lock, which a thread can
                    // re-enter.
                    lock (this)
                    {
                        if (freeInstanceCount.value == 0)
                        {
                            // Growth is 20 percent plus one, truncated: 1 slot becomes 2, 2
                            // becomes 3, 10 becomes 13.
                            SetCapacity((int)(instances.Length * 1.2 + 1));
                        }
                    }
                }

                // A local copy keeps the scan on one array even if another caller swaps in a
                // bigger one meanwhile.
                var instances_ = instances;
                for (int i = 0; i < instances_.Length; ++i)
                {
                    // A true result from SetMaximum(1) is taken as having claimed the slot for
                    // this caller.
                    if (instances_[i].isBusy.SetMaximum(1))
                    {
                        freeInstanceCount.Update(v => v - 1);
                        return i;
                    }
                }
            }
        }

        /// <summary>
        ///     Acquire a free instance from the pool.
        /// </summary>
        public async Task<AcquiredInstance> AcquireInstance()
        {
            // Claims a slot, then creates its instance through the provider only if the slot is
            // empty; instances stay in their slots after release and are reused.
            int instanceIndex = await GetFreeInstance().ConfigureAwait(false);
            var acquired = new AcquiredInstance(this, instanceIndex);
            try
            {
                if (instances[instanceIndex].instance == null)
                {
                    instances[instanceIndex].instance = instanceProvider();
                }
            }
            catch
            {
                // Frees the slot again, as disposing an acquired instance does.
                acquired.Dispose();
                throw;
            }
            return acquired;
        }

        /// <summary>
        /// One pool slot: isBusy is 0 when free and 1 when claimed.
        /// </summary>
        private class InstanceInfo
        {
            public TValue instance;
            public readonly AtomicLong isBusy = new AtomicLong(0);
        }
        /// <summary>
        ///     Represents instance acquired from the pool. Will release the instance in Dispose()
        /// </summary>
        public class AcquiredInstance : IDisposable
        {
            private readonly InstancePool<TValue> pool;
            /// <summary>
            /// Index into pool.instances; it stays valid after growth because SetCapacity keeps
            /// slots at their positions.
            /// </summary>
            private readonly int freeInstance;
            /// <summary>
            /// Guards against releasing the same slot twice through repeated Dispose calls or the
            /// finalizer.
            /// </summary>
            private bool disposed = false;

            public AcquiredInstance(InstancePool<TValue> pool_, int freeInstanceIdx)
            {
                pool = pool_;
                freeInstance = freeInstanceIdx;
            }

            public TValue instance
            {
                // Reads through the pool's current array on each access instead of holding the
                // slot object.
                get { return pool.instances[freeInstance].instance; }
                set { pool.instances[freeInstance].instance = value; }
            }

            /// <summary>
            /// Clears the busy flag and adds one to the free count, which is what wakes callers
            /// waiting in a bounded pool.
            /// </summary>
            public void Dispose()
            {
                if (disposed)
                {
                    return;
                }
                disposed = true;
                pool.instances[freeInstance].isBusy.Decrement();
                pool.freeInstanceCount.Update(v => v + 1);
            }

            /// <summary>
            /// Returns the slot if the handle was never disposed; exceptions are swallowed because
            /// one escaping a finalizer would end the process.
            /// </summary>
            ~AcquiredInstance()
            {
                try
                {
                    Dispose();
                }
                catch
                {
                }
            }
        }
    }

    /// <summary>
    ///     Provides translation facilities.
    /// </summary>
    public static class Localization
    {
        /// <summary>
        ///     Translates English text into another language using translation rules for the specified language.
        /// </summary>
        /// <param name="commentForTranslator">The comment for translator used when translating.</param>
        /// <param name="englishStringFormat">The English string to translate.</param>
        /// <param name="args">The format args, if any</param>
        /// <returns>Translated text</returns>
        [StringFormatMethod("englishStringFormat")]
        public static string TranslateWithComment(string commentForTranslator, string englishStringFormat, params object[] args)
        {
            // No translation takes place: with no format args the text comes back untouched, so
            // literal braces need no escaping, and commentForTranslator never affects the result.
            if (!args.ToEnumerableOrEmpty().Any())
            {
                return englishStringFormat;
            }
            return string.Format(englishStringFormat, args);
        }

        /// <summary>
        ///     Translates English text into another language using translation rules for the specified language.
        /// </summary>
        /// <param name="englishStringFormat">The English string to translate.</param>
        /// <param name="args">The format args, if any</param>
        /// <returns>Translated text</returns>
        [StringFormatMethod("englishStringFormat")]
        public static string Translate(this string englishStringFormat, params object[] args)
        {
            // Extension form that passes an empty translator comment.
            return TranslateWithComment("", englishStringFormat, args);
        }

        /// <summary>
        ///     Converts a simple string noun like "boss" or "sword" into an indefinite noun phrase, like "a boss" or "a sword"
        /// </summary>
        /// <param name="str">The string to be converted.</param>
        public static string AddArticle(string str)
        {
            // Picks by the first letter, case-insensitive: "apple" gives "an apple", "Sword" gives
            // "a Sword"; an empty string throws on str[0].
            var isAn = "aeiou".IndexOf(char.ToLowerInvariant(str[0])) >= 0;
            return (isAn ? "an" : "a") + " " + str;
        }
    }

    public class Logger
    {
        public delegate void EmailFunc(System.Exception e, string format, params object[] args);

        /// <summary>
        /// Lower numbers are more severe; a message prints when its level is at or below
        /// currentlogLevel.
        /// </summary>
        public enum LogLevel
        {
            ASSERT = 0,
            ERROR = 1,
            WARNING = 2,
            INFO = 3,
            DEBUG = 4,
            TRACE = 5
        }

        /// <summary>
        /// Receives each printed line after logWriter has written it.
        /// </summary>
        public static Action<string> extraLogger = null;

        /// <summary>
        /// Set by Initialize; it has to be set before any level that passes the filter is printed.
        /// </summary>
        private static ILogWriter logWriter;

        private static EmailFunc emailer = null;

        [StringFormatMethod("format")]
        public static void AssertFailed(string format, params object[] args)
        {
            // Has no Conditional attribute, so calls always compile in, though the level filter
            // still applies.
            PrintLine(LogLevel.ASSERT, format, args);
        }

        /// <summary>
        /// Calls are removed at compile time in files that do not define LOG_ERROR; this file
        /// defines it, so its own Error calls stay.
        /// </summary>
        [Conditional("LOG_ERROR")]
        [StringFormatMethod("format")]
        public static void Error(string format, params object[] args)
        {
            PrintLine(LogLevel.ERROR, format, args);
        }

        /// <summary>
        /// LOG_WARNING is not defined in this file, so Warn calls made here are compiled out.
        /// </summary>
        [Conditional("LOG_WARNING")]
        [StringFormatMethod("format")]
        public static void Warn(string format, params object[] args)
        {
            PrintLine(LogLevel.WARNING, format, args);
        }

        [Conditional("LOG_INFO")]
        [StringFormatMethod("format")]
        public static void Info(string format, params object[] args)
        {
            PrintLine(LogLevel.INFO, format, args);
        }

        [Conditional("LOG_DEBUG")]
        [StringFormatMethod("format")]
        public static void Debug(string format, params object[] args)
        {
            PrintLine(LogLevel.DEBUG, format, args);
        }

        [Conditional("LOG_TRACE")]
        [StringFormatMethod("format")]
        public static void Trace(string format, params object[] args)
        {
            PrintLine(LogLevel.TRACE, format, args);
        }
        /// <summary>
        /// Logs the message as error if an exception is given, then calls emailer function to email report.
        /// </summary>
        /// <param name="e">Report exception if unhandled exception report</param>
        /// <param name="format"></param>
        /// <param name="args"></param>
        [StringFormatMethod("format")]
        public static void SendMail(System.Exception e, string format, params object[] args)
        {
            // Logs at error level only when an exception is given, but calls the emailer whenever
            // one was passed to Initialize.
            if (e != null)
            {
                Error(format, args);
            }

            emailer?.Invoke(e, format, args);
        }

        private static void PrintLine(LogLevel logLevel, string format, params object[] args)
        {
            // With currentlogLevel at INFO (3), DEBUG (4) and TRACE (5) are dropped while ERROR
            // (1) prints.
            if (currentlogLevel < logLevel)
            {
                return;
            }

            // The format is applied only when there are args, otherwise it is printed as is; the
            // line ends up as the timestamp, a space, the level name, a colon and the text.
            var textStr = logLevel.ToString() + ": " + (args != null && args.Length > 0 ? string.Format(format, args) : format);
            textStr = DateTime.Now.ToInvariantCultureString(true) + " " + textStr;
            logWriter.WriteLine(textStr);
            extraLogger?.Invoke(textStr);
        }

        public static void Initialize(ILogWriter logWriter_, EmailFunc emailer_ = null)
        {
            emailer = emailer_;
            logWriter = logWriter_;
            // Resets the level to TRACE, so everything prints until the level is lowered.
            currentlogLevel = LogLevel.TRACE;
        }

        public static LogLevel currentlogLevel
        {
            // Public setter with a private getter: other code can change the level but cannot read
            // it.
            private get; set;
        }
    }

    /// <summary>
    /// Class for detecting current memory and cpu status
    /// </summary>
    public abstract class MemoryPressureMonitor
    {
        /// <summary>
        /// Set by a subclass; every static member below dereferences it and locks on it.
        /// </summary>
        protected static MemoryPressureMonitor impl;

        protected static bool memoryPressureForced = false;

        /// <summary>
        /// Every action ever passed to CheckMemoryPressure; delegates compare by target and method,
        /// so the same method on the same object is registered once.
        /// </summary>
        private static readonly System.Collections.Generic.HashSet<Action> cleanupActions
            = new System.Collections.Generic.HashSet<Action>();

        /// <summary>
        /// Actions queued to run on their next check because another action has just handled a
        /// pressure event.
        /// </summary>
        private static readonly System.Collections.Generic.HashSet<Action> actionsToRun
            = new System.Collections.Generic.HashSet<Action>();

        protected abstract bool HaveMemoryPressureImpl();

        /// <summary>
        /// Verbose memory stats for this process
        /// </summary>
        protected abstract long GetWorkingSetSize();

        protected abstract long GetAvailableRamSize();

        protected abstract float GetTotalCpuUsage();

        protected abstract float GetCpuUsageByCurrentProcess();

        protected abstract float GetPageFileUsage();

        public static void ForceMemoryPressure()
        {
            memoryPressureForced = true;
        }
        
        /// <summary>
        /// Checks whether there is memory pressure, and if so runs the cleanup action and collects garbage.
        /// </summary>
        /// <returns>true if the cleanup action was run and GC.GetTotalMemory(true) was called</returns>
        public static bool CheckMemoryPressure(Action cleanupAction)
        {
            // Locking on impl serializes all callers, so impl has to be set before the first call.
            lock(impl)
            {
                AlpDebug.Verify(cleanupActions.Count < 500, null);

                cleanupActions.Add(cleanupAction);

                var ranCallback = actionsToRun.Contains(cleanupAction);
                // While the queue holds actions, only those actions may run, and every other
                // caller returns false.
                if (actionsToRun.Any() && !ranCallback)
                {
                    return false;
                }

                if (ranCallback || impl.HaveMemoryPressureImpl())
                {
                    using (new MemoryCleanupEvent())
                    {
                        actionsToRun.Remove(cleanupAction);

                        // The before figure is taken without a collection and the after figure
                        // with a full one; the stopwatch times only the cleanup action, and whole
                        // seconds are logged, so 1999 ms shows as 1 s.
                        var usedMemoryBeforeGC = System.GC.GetTotalMemory(false);
                        var sw = System.Diagnostics.Stopwatch.StartNew();
                        cleanupAction.Invoke();
                        sw.Stop();
                        var usedMemoryAfterGC = System.GC.GetTotalMemory(true);
                        Logger.Info("Collected used memory: memory before {0}MB, memory after {1}MB, freed memory {2}MB, collection time {3}s",
                            usedMemoryBeforeGC/1024/1024, usedMemoryAfterGC/1024/1024, (usedMemoryBeforeGC-usedMemoryAfterGC)/1024/1024,
                            sw.ElapsedMilliseconds/1000);

                        // If memory pressure triggered this run, queue all other cleanup actions to run as well.
                        if (!ranCallback)
                        {
                            // Pressure triggered this run, so every other registered action is
                            // queued to run too.
                            actionsToRun.AddRange(cleanupActions.Where(x => x != cleanupAction));
                        }

                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// These static properties forward to the subclass instance held in impl.
        /// </summary>
        public static long workingSet
        {
            get { return impl.GetWorkingSetSize(); }
        }

        public static long availableRamSize
        {
            get { return impl.GetAvailableRamSize(); }
        }

        public static float totalCpuUsage
        {
            get { return impl.GetTotalCpuUsage(); }
        }

        public static float currentProcessCpuUsage
        {
            get { return impl.GetCpuUsageByCurrentProcess(); }
        }

        public static float pagefileUsageStats
        {
            get { return impl.GetPageFileUsage(); }
        }

        public static string memoryUsageStats
        {
            get { return impl.GetMemoryUsageStats(); }
        }

        public static string cpuUsageStats
        {
            get { return impl.GetCpuUsageStats(); }
        }
        
        /// <summary>
        /// Virtual so that a subclass can change the format; it combines the GC heap size, working
        /// set, available RAM and page file figures.
        /// </summary>
        protected virtual string GetMemoryUsageStats()
        {
            return string.Format("current GC size: {0}MB, working set size: {1}MB, free RAM size: {2}MB, page file usage: {3:0.00}%",
                System.GC.GetTotalMemory(false) / 1024 / 1024, workingSet/1024/1024, availableRamSize, pagefileUsageStats);
        }

        protected virtual string GetCpuUsageStats()
        {
            return string.Format("total: {0:0.00}%, current process: {1:0.00}%", totalCpuUsage, currentProcessCpuUsage);
        }

        /// <summary>
        /// Profiling event with an empty description that times one cleanup run through
        /// PerformanceProfiler.
        /// </summary>
        private class MemoryCleanupEvent : ProfilingEvent
        {
            public MemoryCleanupEvent()
                : base("")
            {
            }
        }
    }

    /// <summary>
    /// Holds a value that may be absent.
    /// </summary>
    public class Optional<TValue> : IEnumerable<TValue>
    {
        private TValue _value;
        /// <summary>
        /// A public field: code can clear or set it directly, and Reset clears it without dropping
        /// the stored reference.
        /// </summary>
        public bool hasValue;

        public Optional()
        {
        }

        public Optional(TValue value)
        {
            // Goes through the setter, so hasValue becomes true even for null, e.g. new
            // Optional<string>(null).hasValue is true.
            this.value = value;
        }

        /// <summary>
        /// Value. If hasValue is set, the value is returned. Otherwise, InvalidDataException is thrown.
        /// </summary>
        public TValue value
        {
            get
            {
                if (!hasValue)
                {
                    throw new System.IO.InvalidDataException("Value isn't initialized");
                }

                return _value;
            }
            set
            {
                hasValue = true;
                _value = value;
            }
        }

        public void Reset()
        {
            hasValue = false;
        }
        
        public override string ToString()
        {
            return hasValue ? value.ToString() : "<no value>";
        }

        /// <summary>
        /// Yields zero or one item, so an Optional can be used in foreach and LINQ like a small
        /// collection.
        /// </summary>
        public IEnumerator<TValue> GetEnumerator()
        {
            if (hasValue)
            {
                yield return value;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Helpers for creating Optional objects.
    /// </summary>
    public static class Optional
    {
        /// <summary>
        /// Creates filled Optional object from given value.
        /// </summary>
        public static Optional<T> Create<T>(T value)
        {
            return new Optional<T>(value);
        }
    }

    /// <summary>
    /// Class for running parallel tasks with configurable thread pool.
    /// </summary>
    public static class AlpParallel
    {
        /// <summary>
        /// PLINQ select where the result order is not kept.
        /// </summary>
        public static IEnumerable<TResult> StandardUnorderedParallelSelect<TSource, TResult>(this IEnumerable<TSource> source,
            Func<TSource, TResult> selector)
        {
            return source.AsParallel().Select(selector);
        }

        public static IEnumerable<TResult> StandardOrderedParallelSelect<TSource, TResult>(this IEnumerable<TSource> source,
            Func<TSource, TResult> selector)
        {
            // AsOrdered makes PLINQ return results in source order.
            return source.AsParallel().AsOrdered().Select(selector);
        }

        /// <summary>
        /// Like a parallel Enumerable::Select(), but uses threadPool threads, which should be finished in a reasonable timeframe. Will return
        /// elements in original order.
        /// </summary>
        public static IEnumerable<TResult> OrderedParallelSelect<TSource, TResult>(this IEnumerable<TSource> source,
            Func<TSource, TResult> selector, Type threadPoolId)
        {
            // Tags each element with a sequence number, runs the unordered select, then holds back
            // results that arrive early; if results arrive as 2, 0, 1, then 2 waits, 0 is yielded,
            // and 1 and 2 follow.
            long elementNumber = 0;
            // The counter goes up on the consuming thread, because UnorderedParallelSelect pulls
            // source elements itself, so the numbers follow source order.
            var resultCollection = source.Select(element => Tuple.Create(element, elementNumber++)).UnorderedParallelSelect(
                tuple => Tuple.Create(selector(tuple.Item1), tuple.Item2), threadPoolId);
            var buffer = new LinkedList<Tuple<TResult, long>>();
            long currentElement = 0;
            // Linear scan for the next expected number; the buffer holds only results that arrived
            // ahead of their turn.
            Func<Tuple<TResult, long>> GetNextElement = () =>
            {
                for (var node = buffer.First; node != null; node = node.Next)
                {
                    if (node.Value.Item2 == currentElement)
                    {
                        ++currentElement;
                        buffer.Remove(node);
                        return node.Value;
                    }
                }
                return null;
            };

            Tuple<TResult, long> value;
            foreach (var result in resultCollection)
            {
                buffer.AddLast(result);
                while ((value = GetNextElement()) != null)
                {
                    yield return value.Item1;
                }
            }
            // After every result has come in, yields whatever is still in the buffer.
            while ((value = GetNextElement()) != null)
            {
                yield return value.Item1;
            }
        }

        /// <summary>
        /// Like a parallel Enumerable::Select(), but uses threadPool threads, which should be finished in a reasonable timeframe. Order of results is not specified.
        /// </summary>
        public static IEnumerable<TResult> UnorderedParallelSelect<TSource, TResult>(this IEnumerable<TSource> source,
            Func<TSource, TResult> selector, Type threadPoolId)
        {
            // At most twice the CPU count of tasks run at once, e.g. 8 on 4 CPUs; each slot is
            // swept in a circle, emptied when its task is done, then refilled.
            var tasks = new Task<TResult>[Platform.numberOfCpus*2];
            int taskIdx = 0;
            using (var enumerator = source.GetEnumerator())
            {
                var haveElements = enumerator.MoveNext();
                while (haveElements)
                {
                    for (int i = 0; i < tasks.Length; ++i, taskIdx = (taskIdx + 1) % tasks.Length)
                    {
                        if (tasks[taskIdx] != null && tasks[taskIdx].IsCompleted)
                        {
                            yield return tasks[taskIdx].Result;
                            tasks[taskIdx] = null;
                        }

                        if (tasks[taskIdx] == null)
                        {
                            // Copies Current into a local so the closure keeps this element while
                            // the enumerator moves on.
                            var context = enumerator.Current;
                            tasks[taskIdx] = Platform.StartTask<TResult>(threadPoolId, () =>
                            {
                                return selector(context);
                            });
                            haveElements = enumerator.MoveNext();
                            if (!haveElements)
                            {
                                break;
                            }
                        }
                    }
                    if (haveElements)
                    {
                        // Every slot holds a task here, since a sweep that leaves haveElements
                        // true has filled each empty slot; the wait blocks until one task ends
                        // instead of spinning.
                        Task.WaitAny(tasks);
                    }
                }

                // Yields the remaining results in slot order; Result blocks and rethrows a failed
                // task's exception wrapped in AggregateException.
                foreach (var task in tasks)
                {
                    if (task != null)
                    {
                        yield return task.Result;
                    }
                }
            }
        }

        /// <summary>
        /// A shared finished task with a null result.
        /// </summary>
        public static readonly Task completedTask = Task.FromResult((object)null);
    }

    /// <summary>
    /// Class for collecting performance statistics (like how long it took to do something). Only logs execution time, nothing else.
    /// </summary>
    public abstract class ProfilingEvent : IDisposable
    {
        /// <summary>
        /// Started in the field initializer, before the constructor body, so the timing includes
        /// the StartEvent call.
        /// </summary>
        private readonly Stopwatch stopwatch = Stopwatch.StartNew();
        public readonly string description;
        public string result = "";
        private List<ProfilingEvent> childEvents = new List<ProfilingEvent>();

        public long elapsedTicks
        {
            get { return stopwatch.ElapsedTicks; }
        }

        public long elapsedMilliseconds
        {
            get { return stopwatch.ElapsedMilliseconds; }
        }

        /// <summary>
        /// Registers with PerformanceProfiler on creation; Dispose stops the clock and reports the
        /// end, which suits a using block.
        /// </summary>
        protected ProfilingEvent(string description_ = "")
        {
            description = description_;
            PerformanceProfiler.StartEvent(this);
        }

        public void Dispose()
        {
            stopwatch.Stop();
            PerformanceProfiler.EndEvent(this);
        }

        public ProfilingEvent Attach(ProfilingEvent e)
        {
            // Records a child for FormatChildEvents and returns the same event so calls can be
            // chained.
            childEvents.Add(e);
            return e;
        }

        /// <summary>
        /// Creates new performance tracker (ProfilingEvent)
        /// </summary>
        /// <typeparam name="T">Type of the tracker</typeparam>
        /// <param name="parent">Parent tracker, if exists</param>
        public static T Create<T>([CanBeNull] ProfilingEvent parent = null) where T: ProfilingEvent, new()
        {
            // Needs a parameterless constructor; timing starts as soon as the event is created,
            // before it is attached to the parent.
            var ev = new T();
            if (parent != null)
            {
                parent.Attach(ev);
            }
            return ev;
        }

        public string FormatChildEvents()
        {
            var stringBuilder = new System.Text.StringBuilder();
            foreach (var childEvent in childEvents)
            {
                // One entry per child in attach order, e.g. "MemoryCleanupEvent - 12 ms; "; a
                // child still running shows the time elapsed so far.
                stringBuilder.AppendFormat("{0} - {1} ms; ", childEvent.GetType().Name, childEvent.elapsedMilliseconds);
            }
            return stringBuilder.ToString();
        }
    }
}
