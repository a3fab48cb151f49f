// Stand-in for Xamarin.Android (Mono.Android): Android.OS. Bundle is a key/value store; Handler posts into its
// Looper's MessageQueue, which the host's UI thread drains (Android.App.Host; Looper.Loop, or DispatchPending for one pass).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Android.Runtime;
using Java.Lang;

namespace Android.OS
{
    public interface IParcelable : IJavaObject, IDisposable
    {
    }

    public interface IBinder : IJavaObject, IDisposable
    {
        bool IsBinderAlive { get; }
    }

    public class Binder : Java.Lang.Object, IBinder
    {
        public virtual bool IsBinderAlive => true;
    }

    [Flags]
    public enum ParcelableWriteFlags
    {
        None = 0,
        ReturnValue = 1,
    }

    public sealed class Bundle : Java.Lang.Object, IParcelable
    {
        public static readonly Bundle Empty = new Bundle();
        readonly Dictionary<string, object> map = new Dictionary<string, object>();

        public Bundle() { }
        public Bundle(Bundle b) { if (b != null) PutAll(b); }
        public Bundle(int capacity) { }

        public int Size() => map.Count;
        public bool IsEmpty => map.Count == 0;
        public ICollection<string> KeySet() => map.Keys.ToList();
        public bool ContainsKey(string key) => key != null && map.ContainsKey(key);
        public void Remove(string key) { if (key != null) map.Remove(key); }
        public void Clear() => map.Clear();
        public void PutAll(Bundle bundle) { foreach (var kv in bundle.map) map[kv.Key] = kv.Value; }

        /// <summary>
        /// A null key is stored under the empty-string key here, so GetString(null) finds nothing
        /// while GetString("") finds that value. Android's Bundle keeps null as a key of its own.
        /// </summary>
        void Set(string key, object value) => map[key ?? ""] = value;
        internal object GetRaw(string key) => key != null && map.TryGetValue(key, out var v) ? v : null;
        T Get<T>(string key, T defaultValue) => key != null && map.TryGetValue(key, out var v) && v is T t ? t : defaultValue;

        /// <summary>
        /// Only Java objects, strings and the listed primitives come back. A stored short, sbyte,
        /// array or list gives null here, whereas Android's Bundle returns every stored value.
        /// </summary>
        public Java.Lang.Object Get(string key)
        {
            if (key == null || !map.TryGetValue(key, out var v) || v == null) return null;
            switch (v)
            {
                case Java.Lang.Object o: return o;
                case string s: return s;
                case bool b: return b;
                case int i: return i;
                case long l: return l;
                case float f: return f;
                case double d: return d;
                case char c: return c;
                default: return null;
            }
        }

        public void PutBoolean(string key, bool value) => Set(key, value);
        public void PutByte(string key, sbyte value) => Set(key, value);
        public void PutChar(string key, char value) => Set(key, value);
        public void PutShort(string key, short value) => Set(key, value);
        public void PutInt(string key, int value) => Set(key, value);
        public void PutLong(string key, long value) => Set(key, value);
        public void PutFloat(string key, float value) => Set(key, value);
        public void PutDouble(string key, double value) => Set(key, value);
        public void PutString(string key, string value) => Set(key, value);
        public void PutCharSequence(string key, ICharSequence value) => Set(key, value);
        public void PutBooleanArray(string key, bool[] value) => Set(key, value);
        public void PutIntArray(string key, int[] value) => Set(key, value);
        public void PutLongArray(string key, long[] value) => Set(key, value);
        public void PutFloatArray(string key, float[] value) => Set(key, value);
        public void PutDoubleArray(string key, double[] value) => Set(key, value);
        public void PutStringArray(string key, string[] value) => Set(key, value);
        public void PutByteArray(string key, byte[] value) => Set(key, value);
        public void PutStringArrayList(string key, IList<string> value) => Set(key, value == null ? null : new List<string>(value));
        public void PutIntegerArrayList(string key, IList<Integer> value) => Set(key, value == null ? null : new List<Integer>(value));
        public void PutParcelable(string key, IParcelable value) => Set(key, value);
        public void PutParcelableArray(string key, IParcelable[] value) => Set(key, value);
        public void PutSerializable(string key, Java.IO.ISerializable value) => Set(key, value);
        public void PutBundle(string key, Bundle value) => Set(key, value);

        public bool GetBoolean(string key) => Get(key, false);
        public bool GetBoolean(string key, bool defaultValue) => Get(key, defaultValue);
        public sbyte GetByte(string key) => Get(key, (sbyte)0);
        public char GetChar(string key) => Get(key, '\0');
        public char GetChar(string key, char defaultValue) => Get(key, defaultValue);
        public short GetShort(string key) => Get(key, (short)0);
        public int GetInt(string key) => Get(key, 0);
        public int GetInt(string key, int defaultValue) => Get(key, defaultValue);
        public long GetLong(string key) => Get(key, 0L);
        public long GetLong(string key, long defaultValue) => Get(key, defaultValue);
        public float GetFloat(string key) => Get(key, 0f);
        public float GetFloat(string key, float defaultValue) => Get(key, defaultValue);
        public double GetDouble(string key) => Get(key, 0d);
        public double GetDouble(string key, double defaultValue) => Get(key, defaultValue);
        public string GetString(string key) => Get<string>(key, null);
        public string GetString(string key, string defaultValue) => Get<string>(key, null) ?? defaultValue;
        public ICharSequence GetCharSequence(string key)
        {
            var v = key != null && map.TryGetValue(key, out var o) ? o : null;
            return v as ICharSequence ?? (v is string s ? new Java.Lang.String(s) : null);
        }
        public bool[] GetBooleanArray(string key) => Get<bool[]>(key, null);
        public int[] GetIntArray(string key) => Get<int[]>(key, null);
        public long[] GetLongArray(string key) => Get<long[]>(key, null);
        public float[] GetFloatArray(string key) => Get<float[]>(key, null);
        public double[] GetDoubleArray(string key) => Get<double[]>(key, null);
        public string[] GetStringArray(string key) => Get<string[]>(key, null);
        public byte[] GetByteArray(string key) => Get<byte[]>(key, null);
        public IList<string> GetStringArrayList(string key) => Get<List<string>>(key, null);
        public IList<Integer> GetIntegerArrayList(string key) => Get<List<Integer>>(key, null);
        public Java.Lang.Object GetParcelable(string key) => Get<IParcelable>(key, null) as Java.Lang.Object;
        public IParcelable[] GetParcelableArray(string key) => Get<IParcelable[]>(key, null);
        public Java.IO.ISerializable GetSerializable(string key) => Get<Java.IO.ISerializable>(key, null);
        public Bundle GetBundle(string key) => Get<Bundle>(key, null);

        public override string ToString() => "Bundle[{" + string.Join(", ", map.Select(kv => kv.Key + "=" + kv.Value)) + "}]";
    }

    public sealed class MessageQueue : Java.Lang.Object
    {
        readonly List<Message> messages = new List<Message>();
        long sequence;

        internal void Enqueue(Message msg, long when)
        {
            lock (messages)
            {
                msg.When = when;
                msg.Sequence = sequence++;
                // Messages with equal When keep their send order. Since SendMessageAtFrontOfQueue
                // uses When 0, several front-of-queue messages run oldest first here, while
                // Android puts each new one at the very front.
                int i = messages.FindIndex(m => m.When > when);
                if (i < 0) messages.Add(msg); else messages.Insert(i, msg);
                Monitor.PulseAll(messages);
            }
        }

        internal void Remove(Predicate<Message> match)
        {
            lock (messages) messages.RemoveAll(match);
        }

        internal bool Has(Predicate<Message> match)
        {
            lock (messages) return messages.Exists(match);
        }

        // Takes the first message that is due at `now`, or null.
        internal Message TakeDue(long now)
        {
            lock (messages)
            {
                if (messages.Count == 0 || messages[0].When > now) return null;
                var msg = messages[0];
                messages.RemoveAt(0);
                return msg;
            }
        }

        // Waits until a message is due (or the queue is woken) and takes it; null when quitting.
        internal Message Next(Func<bool> quitting)
        {
            lock (messages)
            {
                while (!quitting())
                {
                    long now = SystemClock.UptimeMillis();
                    if (messages.Count > 0 && messages[0].When <= now)
                    {
                        var msg = messages[0];
                        messages.RemoveAt(0);
                        return msg;
                    }
                    int wait = messages.Count > 0 ? (int)System.Math.Min(int.MaxValue, messages[0].When - now) : Timeout.Infinite;
                    Monitor.Wait(messages, wait);
                }
                return null;
            }
        }

        // Waits at most maxWaitMs for a message to be due and takes it; null on timeout or when woken.
        internal Message Poll(int maxWaitMs)
        {
            lock (messages)
            {
                long now = SystemClock.UptimeMillis();
                if (messages.Count > 0 && messages[0].When <= now)
                {
                    var msg = messages[0];
                    messages.RemoveAt(0);
                    return msg;
                }
                int wait = messages.Count > 0 ? (int)System.Math.Min(maxWaitMs, messages[0].When - now) : maxWaitMs;
                Monitor.Wait(messages, System.Math.Max(1, wait));
                return null;
            }
        }

        internal void Wake()
        {
            lock (messages) Monitor.PulseAll(messages);
        }

        public bool IsIdle
        {
            get { lock (messages) return messages.Count == 0 || messages[0].When > SystemClock.UptimeMillis(); }
        }

        // When the earliest pending message is due (uptime milliseconds), or null when the queue is empty.
        public long? NextWhen
        {
            get { lock (messages) return messages.Count == 0 ? (long?)null : messages[0].When; }
        }
    }

    public sealed class Looper : Java.Lang.Object
    {
        static readonly object sync = new object();
        static Looper mainLooper;
        [ThreadStatic] static Looper threadLooper;
        volatile bool quitting;

        Looper(System.Threading.Thread thread) { OwnerThread = thread; Queue = new MessageQueue(); }

        public MessageQueue Queue { get; }
        internal System.Threading.Thread OwnerThread { get; private set; }
        public bool IsCurrentThread => OwnerThread == System.Threading.Thread.CurrentThread;

        // The UI thread's looper. Until the host prepares it, the first thread to ask owns it.
        public static Looper MainLooper
        {
            get
            {
                lock (sync)
                {
                    if (mainLooper == null)
                    {
                        mainLooper = new Looper(System.Threading.Thread.CurrentThread);
                        if (threadLooper == null) threadLooper = mainLooper;
                    }
                    return mainLooper;
                }
            }
        }

        public static Looper MyLooper() => threadLooper ?? (mainLooper != null && mainLooper.IsCurrentThread ? mainLooper : null);

        public static void Prepare()
        {
            if (threadLooper != null) throw new RuntimeException("Only one Looper may be created per thread");
            threadLooper = new Looper(System.Threading.Thread.CurrentThread);
        }

        public static void PrepareMainLooper()
        {
            lock (sync)
            {
                // A second call here only moves ownership to the calling thread, whereas Android
                // throws IllegalStateException when the main looper is already prepared.
                if (mainLooper == null) mainLooper = new Looper(System.Threading.Thread.CurrentThread);
                else mainLooper.OwnerThread = System.Threading.Thread.CurrentThread;
                threadLooper = mainLooper;
            }
        }

        public static MessageQueue MyQueue() => MyLooper()?.Queue;

        // Runs the message loop of the current thread until Quit.
        public static void Loop()
        {
            var me = MyLooper() ?? throw new RuntimeException("No Looper; Looper.prepare() wasn't called on this thread.");
            // Clearing the flag lets a looper loop again after Quit, whereas on Android the loop
            // of a quit looper returns at once.
            me.quitting = false;
            Message msg;
            while ((msg = me.Queue.Next(() => me.quitting)) != null)
                msg.Target?.DispatchMessage(msg);
        }

        // Runs the messages already due, in order; returns how many ran. A host hook for driving the queue in steps.
        public int DispatchPending()
        {
            int count = 0;
            Message msg;
            while ((msg = Queue.TakeDue(SystemClock.UptimeMillis())) != null)
            {
                msg.Target?.DispatchMessage(msg);
                count++;
            }
            return count;
        }

        /// <summary>
        /// Pending messages stay queued here, whereas Android's quit discards all of them.
        /// </summary>
        public void Quit() { quitting = true; Queue.Wake(); }
        /// <summary>
        /// This is the same as Quit here. Android's quitSafely still delivers the messages already
        /// due and drops only later ones.
        /// </summary>
        public void QuitSafely() => Quit();
    }

    public sealed class Message : Java.Lang.Object, IParcelable
    {
        public Message() { }

        public int What { get; set; }
        public int Arg1 { get; set; }
        public int Arg2 { get; set; }
        public Java.Lang.Object Obj { get; set; }
        public Handler Target { get; set; }
        public long When { get; internal set; }
        internal long Sequence { get; set; }
        internal Action Callback { get; set; }
        internal object CallbackToken { get; set; }
        Bundle data;
        public Bundle Data { get => data ??= new Bundle(); set => data = value; }
        public Bundle PeekData() => data;

        public static Message Obtain() => new Message();
        public static Message Obtain(Message orig) => new Message { What = orig.What, Arg1 = orig.Arg1, Arg2 = orig.Arg2, Obj = orig.Obj, Target = orig.Target, Callback = orig.Callback, CallbackToken = orig.CallbackToken, data = orig.data == null ? null : new Bundle(orig.data) };
        public static Message Obtain(Handler h) => new Message { Target = h };
        public static Message Obtain(Handler h, int what) => new Message { Target = h, What = what };
        public static Message Obtain(Handler h, int what, Java.Lang.Object obj) => new Message { Target = h, What = what, Obj = obj };
        public static Message Obtain(Handler h, int what, int arg1, int arg2) => new Message { Target = h, What = what, Arg1 = arg1, Arg2 = arg2 };
        public static Message Obtain(Handler h, int what, int arg1, int arg2, Java.Lang.Object obj) => new Message { Target = h, What = what, Arg1 = arg1, Arg2 = arg2, Obj = obj };
        public static Message Obtain(Handler h, Action callback) => new Message { Target = h, Callback = callback, CallbackToken = callback };

        public void SendToTarget() => Target.SendMessage(this);
        public void Recycle() { }
        public override string ToString() => "{ what=" + What + " arg1=" + Arg1 + " arg2=" + Arg2 + " obj=" + Obj + " }";
    }

    public class Handler : Java.Lang.Object
    {
        readonly Action<Message> handler;
        readonly ICallback callback;

        /// <summary>
        /// Without a looper on this thread, the main looper is used here; Android's constructor
        /// throws RuntimeException instead.
        /// </summary>
        public Handler() : this(Looper.MyLooper() ?? Looper.MainLooper) { }
        public Handler(Looper looper) { Looper = looper ?? throw new ArgumentNullException(nameof(looper)); }
        public Handler(Action<Message> handler) : this() { this.handler = handler; }
        public Handler(Looper looper, Action<Message> handler) : this(looper) { this.handler = handler; }
        public Handler(ICallback callback) : this() { this.callback = callback; }
        public Handler(Looper looper, ICallback callback) : this(looper) { this.callback = callback; }
        protected Handler(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { Looper = Looper.MyLooper() ?? Looper.MainLooper; }

        public Looper Looper { get; }

        public interface ICallback : IJavaObject, IDisposable
        {
            bool HandleMessage(Message msg);
        }

        public virtual void HandleMessage(Message msg) => handler?.Invoke(msg);

        public virtual void DispatchMessage(Message msg)
        {
            if (msg.Callback != null) { msg.Callback(); return; }
            if (callback != null && callback.HandleMessage(msg)) return;
            HandleMessage(msg);
        }

        public Message ObtainMessage() => Message.Obtain(this);
        public Message ObtainMessage(int what) => Message.Obtain(this, what);
        public Message ObtainMessage(int what, Java.Lang.Object obj) => Message.Obtain(this, what, obj);
        public Message ObtainMessage(int what, int arg1, int arg2) => Message.Obtain(this, what, arg1, arg2);
        public Message ObtainMessage(int what, int arg1, int arg2, Java.Lang.Object obj) => Message.Obtain(this, what, arg1, arg2, obj);

        public bool SendMessage(Message msg) => SendMessageAtTime(msg, SystemClock.UptimeMillis());
        public bool SendMessageDelayed(Message msg, long delayMillis) => SendMessageAtTime(msg, SystemClock.UptimeMillis() + System.Math.Max(0, delayMillis));
        public virtual bool SendMessageAtTime(Message msg, long uptimeMillis)
        {
            msg.Target = this;
            Looper.Queue.Enqueue(msg, uptimeMillis);
            // Always true here, even after Quit, whereas Android returns false when the target
            // looper is quitting.
            return true;
        }
        public bool SendMessageAtFrontOfQueue(Message msg) => SendMessageAtTime(msg, 0);
        public bool SendEmptyMessage(int what) => SendMessage(ObtainMessage(what));
        public bool SendEmptyMessageDelayed(int what, long delayMillis) => SendMessageDelayed(ObtainMessage(what), delayMillis);

        public bool Post(Action action) => SendMessage(Message.Obtain(this, action));
        public bool Post(IRunnable r) => SendMessage(RunnableMessage(r));
        public bool PostDelayed(Action action, long delayMillis) => SendMessageDelayed(Message.Obtain(this, action), delayMillis);
        public bool PostDelayed(IRunnable r, long delayMillis) => SendMessageDelayed(RunnableMessage(r), delayMillis);
        public bool PostAtTime(Action action, long uptimeMillis) => SendMessageAtTime(Message.Obtain(this, action), uptimeMillis);
        public bool PostAtTime(IRunnable r, long uptimeMillis) => SendMessageAtTime(RunnableMessage(r), uptimeMillis);
        public bool PostAtFrontOfQueue(Action action) => SendMessageAtFrontOfQueue(Message.Obtain(this, action));

        Message RunnableMessage(IRunnable r)
        {
            var msg = Message.Obtain(this, r.Run);
            msg.CallbackToken = r;
            return msg;
        }

        public void RemoveCallbacks(Action action) => Looper.Queue.Remove(m => m.Target == this && Equals(m.CallbackToken, action));
        public void RemoveCallbacks(IRunnable r) => Looper.Queue.Remove(m => m.Target == this && ReferenceEquals(m.CallbackToken, r));
        /// <summary>
        /// Posted callbacks are excluded here. Android's removeMessages and hasMessages match on
        /// target, what and obj only, so a posted runnable with what 0 can match there.
        /// </summary>
        public void RemoveMessages(int what) => Looper.Queue.Remove(m => m.Target == this && m.Callback == null && m.What == what);
        public void RemoveMessages(int what, Java.Lang.Object obj) => Looper.Queue.Remove(m => m.Target == this && m.Callback == null && m.What == what && (obj == null || ReferenceEquals(m.Obj, obj)));
        public void RemoveCallbacksAndMessages(Java.Lang.Object token) => Looper.Queue.Remove(m => m.Target == this && (token == null || ReferenceEquals(m.Obj, token)));
        public bool HasMessages(int what) => Looper.Queue.Has(m => m.Target == this && m.Callback == null && m.What == what);
        public bool HasMessages(int what, Java.Lang.Object obj) => Looper.Queue.Has(m => m.Target == this && m.Callback == null && m.What == what && (obj == null || ReferenceEquals(m.Obj, obj)));
    }

    public static class SystemClock
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();
        /// <summary>
        /// One stopwatch drives every clock here; it starts at the first use of SystemClock, not at
        /// boot, and never pauses. Android's uptime excludes deep sleep.
        /// </summary>
        public static long UptimeMillis() => clock.ElapsedMilliseconds;
        public static long ElapsedRealtime() => clock.ElapsedMilliseconds;
        public static long ElapsedRealtimeNanos() => clock.ElapsedTicks * (1000000000L / Stopwatch.Frequency);
        /// <summary>
        /// This gives wall time since start here, whereas Android gives the calling thread's CPU
        /// time.
        /// </summary>
        public static long CurrentThreadTimeMillis() => clock.ElapsedMilliseconds;
        /// <summary>
        /// This uses Thread.Sleep, so an interrupt ends it with ThreadInterruptedException;
        /// Android's sleep ignores interrupts and keeps waiting.
        /// </summary>
        public static void Sleep(long ms) => System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(System.Math.Max(0, ms)));
    }

    public enum BuildVersionCodes
    {
        Base = 1, Base11 = 2, Cupcake = 3, Donut = 4, Eclair = 5, Eclair01 = 6, EclairMr1 = 7, Froyo = 8,
        Gingerbread = 9, GingerbreadMr1 = 10, Honeycomb = 11, HoneycombMr1 = 12, HoneycombMr2 = 13,
        IceCreamSandwich = 14, IceCreamSandwichMr1 = 15, JellyBean = 16, JellyBeanMr1 = 17, JellyBeanMr2 = 18,
        Kitkat = 19, KitkatWatch = 20, Lollipop = 21, LollipopMr1 = 22, M = 23, N = 24, NMr1 = 25, O = 26, OMr1 = 27,
        P = 28, Q = 29, CurDevelopment = 10000,
    }

    public class Build : Java.Lang.Object
    {
        public static readonly string Board = "standin";
        public static readonly string Brand = "standin";
        public static readonly string Device = "standin";
        public static readonly string Hardware = "standin";
        public static readonly string Manufacturer = "standin";
        public static readonly string Model = "Android stand-in";
        public static readonly string Product = "standin";
        public static readonly string Serial = "unknown";

        public class VERSION : Java.Lang.Object
        {
            /// <summary>
            /// These are fixed values: the stub always reports API level 28, Android 9.
            /// </summary>
            public static readonly BuildVersionCodes SdkInt = BuildVersionCodes.P;
            public static readonly string Sdk = "28";
            public static readonly string Release = "9";
            public static readonly string Codename = "REL";
            public static readonly string Incremental = "0";
        }
    }

    public class Environment : Java.Lang.Object
    {
        public const string MediaMounted = "mounted";
        public const string MediaUnmounted = "unmounted";
        public static readonly string DirectoryAlarms = "Alarms";
        public static readonly string DirectoryDcim = "DCIM";
        public static readonly string DirectoryDocuments = "Documents";
        public static readonly string DirectoryDownloads = "Download";
        public static readonly string DirectoryMovies = "Movies";
        public static readonly string DirectoryMusic = "Music";
        public static readonly string DirectoryNotifications = "Notifications";
        public static readonly string DirectoryPictures = "Pictures";
        public static readonly string DirectoryPodcasts = "Podcasts";
        public static readonly string DirectoryRingtones = "Ringtones";

        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(Android.App.ContextImpl.ExternalStorageRoot);
        public static Java.IO.File DataDirectory => new Java.IO.File(Android.App.ContextImpl.DataRoot);
        public static Java.IO.File RootDirectory => new Java.IO.File("/system");
        /// <summary>
        /// Always mounted here, so storage-state checks always pass.
        /// </summary>
        public static string ExternalStorageState => MediaMounted;
        public static bool IsExternalStorageEmulated => true;
        public static bool IsExternalStorageRemovable => false;
        public static Java.IO.File GetExternalStoragePublicDirectory(string type) => new Java.IO.File(ExternalStorageDirectory, type ?? "");
    }

    public class Process : Java.Lang.Object
    {
        public static int MyPid() => System.Diagnostics.Process.GetCurrentProcess().Id;
        public static int MyTid() => System.Threading.Thread.CurrentThread.ManagedThreadId;
        /// <summary>
        /// A fixed uid here, the same for every app.
        /// </summary>
        public static int MyUid() => 10000;

        // As on Android, killing the own process ends it.
        public static void KillProcess(int pid)
        {
            // Any other pid is ignored here, whereas Android can also kill other processes of the
            // same uid.
            if (pid != MyPid()) return;
            Console.WriteLine("Process killed.");
            System.Environment.Exit(0);
        }

        /// <summary>
        /// Ignored here, whereas Android changes the calling thread's Linux priority.
        /// </summary>
        public static void SetThreadPriority(ThreadPriority priority) { }
    }

    public enum ThreadPriority
    {
        Audio = -16, Background = 10, Default = 0, Display = -4, Foreground = -2, Lowest = 19,
        MoreFavorable = -1, LessFavorable = 1, UrgentAudio = -19, UrgentDisplay = -8,
    }

    public class Vibrator : Java.Lang.Object
    {
        /// <summary>
        /// Every vibration call below is ignored, even though HasVibrator reports true.
        /// </summary>
        public virtual bool HasVibrator => true;
        public virtual void Vibrate(long milliseconds) { }
        public virtual void Vibrate(long[] pattern, int repeat) { }
        public virtual void Vibrate(VibrationEffect vibe) { }
        public virtual void Cancel() { }
    }

    public abstract class VibrationEffect : Java.Lang.Object, IParcelable
    {
        public const int DefaultAmplitude = -1;
        sealed class OneShot : VibrationEffect { public long Milliseconds; public int Amplitude; }
        public static VibrationEffect CreateOneShot(long milliseconds, int amplitude) => new OneShot { Milliseconds = milliseconds, Amplitude = amplitude };
    }

    public class OperationCanceledException : Java.Lang.RuntimeException
    {
        public OperationCanceledException() { }
        public OperationCanceledException(string message) : base(message) { }
    }
}
