// Stand-in for Xamarin.Android (Mono.Android): Java.Lang. Java objects are plain .NET objects here; Handle is a
// per-instance non-zero number until the object is disposed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Android.Runtime;

namespace Java.Lang
{
    public class Object : IJavaObject, IDisposable
    {
        static long nextHandle;
        IntPtr handle;

        public Object() { handle = new IntPtr(Interlocked.Increment(ref nextHandle)); }
        public Object(IntPtr handle, JniHandleOwnership transfer)
        {
            this.handle = handle != IntPtr.Zero ? handle : new IntPtr(Interlocked.Increment(ref nextHandle));
        }

        public IntPtr Handle => handle;
        public Class Class => Class.FromType(GetType());
        public virtual Type ThresholdType => GetType();

        public void Dispose()
        {
            Dispose(true);
            handle = IntPtr.Zero;
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) { }

        public virtual bool Equals(Object obj) => Equals((object)obj);
        public override bool Equals(object obj) => base.Equals(obj);
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => base.ToString();

        /// <summary>
        /// Always gives null in this stub; in Xamarin.Android GetObject returns the managed wrapper
        /// for the given JNI handle.
        /// </summary>
        public static T GetObject<T>(IntPtr handle, JniHandleOwnership transfer) where T : class, IJavaObject => null;

        public static implicit operator Object(string value) => value == null ? null : new String(value);
        public static implicit operator Object(bool value) => new Boolean(value);
        public static implicit operator Object(int value) => new Integer(value);
        public static implicit operator Object(long value) => new Long(value);
        public static implicit operator Object(float value) => new Float(value);
        public static implicit operator Object(double value) => new Double(value);
        public static implicit operator Object(char value) => new Character(value);

        public static explicit operator string(Object value) => value?.ToString();
        public static explicit operator bool(Object value) => ((Boolean)value).BooleanValue();
        public static explicit operator int(Object value) => ((Number)value).IntValue();
        public static explicit operator long(Object value) => ((Number)value).LongValue();
        public static explicit operator float(Object value) => ((Number)value).FloatValue();
        public static explicit operator double(Object value) => ((Number)value).DoubleValue();
        public static explicit operator char(Object value) => ((Character)value).CharValue();
    }

    public interface ICharSequence : IJavaObject, IDisposable, IEnumerable<char>
    {
        char CharAt(int index);
        int Length();
        ICharSequence SubSequenceFormatted(int start, int end);
        string ToString();
    }

    public static class ICharSequenceExtensions
    {
        public static string SubSequence(this ICharSequence text, int start, int end) => text?.SubSequenceFormatted(start, end)?.ToString();
    }

    public sealed class String : Object, ICharSequence, IComparable
    {
        readonly string value;

        public String() { value = ""; }
        public String(string value) { this.value = value ?? ""; }
        public String(char[] value) { this.value = new string(value); }
        public String(char[] value, int offset, int count) { this.value = new string(value, offset, count); }

        public char CharAt(int index) => value[index];
        public int Length() => value.Length;
        public ICharSequence SubSequenceFormatted(int start, int end) => new String(value.Substring(start, end - start));
        public bool IsEmpty => value.Length == 0;
        public override string ToString() => value;
        public override bool Equals(object obj) => obj is String s ? s.value == value : obj is string t && t == value;
        public override int GetHashCode() => value.GetHashCode();
        public int CompareTo(object obj) => string.CompareOrdinal(value, obj?.ToString());
        public IEnumerator<char> GetEnumerator() => value.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => value.GetEnumerator();

        public static string ValueOf(int value) => value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        public static string ValueOf(long value) => value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        public static string ValueOf(bool value) => value ? "true" : "false";
        public static string ValueOf(char value) => value.ToString();
        public static string ValueOf(double value) => value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        public static string ValueOf(float value) => value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        public static string ValueOf(Object value) => value?.ToString() ?? "null";

        public static implicit operator string(String value) => value?.value;
    }

    public abstract class Number : Object
    {
        public abstract int IntValue();
        public abstract long LongValue();
        public abstract float FloatValue();
        public abstract double DoubleValue();
    }

    public sealed class Integer : Number, IComparable
    {
        public const int MaxValue = int.MaxValue, MinValue = int.MinValue;
        readonly int value;
        public Integer(int value) { this.value = value; }
        public override int IntValue() => value;
        public override long LongValue() => value;
        public override float FloatValue() => value;
        public override double DoubleValue() => value;
        /// <summary>
        /// Uses int.Parse, so bad input throws .NET's FormatException or OverflowException rather
        /// than Java's NumberFormatException. Surrounding whitespace is also accepted here, which
        /// Integer.parseInt rejects.
        /// </summary>
        public static int ParseInt(string s) => int.Parse(s, System.Globalization.CultureInfo.InvariantCulture);
        public static Integer ValueOf(int value) => new Integer(value);
        public static string ToString(int value) => value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        public override string ToString() => ToString(value);
        public override bool Equals(object obj) => obj is Integer i && i.value == value;
        public override int GetHashCode() => value;
        public int CompareTo(object obj) => value.CompareTo(((Integer)obj).value);
    }

    public sealed class Long : Number
    {
        readonly long value;
        public Long(long value) { this.value = value; }
        public override int IntValue() => (int)value;
        public override long LongValue() => value;
        public override float FloatValue() => value;
        public override double DoubleValue() => value;
        public override string ToString() => value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        public override bool Equals(object obj) => obj is Long l && l.value == value;
        public override int GetHashCode() => value.GetHashCode();
    }

    public sealed class Float : Number
    {
        readonly float value;
        public Float(float value) { this.value = value; }
        public override int IntValue() => (int)value;
        public override long LongValue() => (long)value;
        public override float FloatValue() => value;
        public override double DoubleValue() => value;
        public override string ToString() => value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        public override bool Equals(object obj) => obj is Float f && f.value.Equals(value);
        public override int GetHashCode() => value.GetHashCode();
    }

    public sealed class Double : Number
    {
        readonly double value;
        public Double(double value) { this.value = value; }
        public override int IntValue() => (int)value;
        public override long LongValue() => (long)value;
        public override float FloatValue() => (float)value;
        public override double DoubleValue() => value;
        public override string ToString() => value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        public override bool Equals(object obj) => obj is Double d && d.value.Equals(value);
        public override int GetHashCode() => value.GetHashCode();
    }

    public sealed class Boolean : Object
    {
        public static readonly Boolean True = new Boolean(true), False = new Boolean(false);
        readonly bool value;
        public Boolean(bool value) { this.value = value; }
        public bool BooleanValue() => value;
        public static Boolean ValueOf(bool value) => value ? True : False;
        public static bool ParseBoolean(string s) => string.Equals(s, "true", StringComparison.OrdinalIgnoreCase);
        public override string ToString() => value ? "true" : "false";
        public override bool Equals(object obj) => obj is Boolean b && b.value == value;
        public override int GetHashCode() => value.GetHashCode();
    }

    public sealed class Character : Object
    {
        readonly char value;
        public Character(char value) { this.value = value; }
        public char CharValue() => value;
        public static bool IsLowerCase(char c) => char.IsLower(c);
        public static bool IsUpperCase(char c) => char.IsUpper(c);
        public static bool IsLetter(char c) => char.IsLetter(c);
        public static bool IsDigit(char c) => char.IsDigit(c);
        public static bool IsLetterOrDigit(char c) => char.IsLetterOrDigit(c);
        public static bool IsWhitespace(char c) => char.IsWhiteSpace(c);
        public static char ToUpperCase(char c) => char.ToUpperInvariant(c);
        public static char ToLowerCase(char c) => char.ToLowerInvariant(c);
        public static string ToString(char c) => c.ToString();
        public override string ToString() => value.ToString();
        public override bool Equals(object obj) => obj is Character c && c.value == value;
        public override int GetHashCode() => value.GetHashCode();
    }

    public static class Math
    {
        public static int Max(int a, int b) => System.Math.Max(a, b);
        public static long Max(long a, long b) => System.Math.Max(a, b);
        public static float Max(float a, float b) => System.Math.Max(a, b);
        public static double Max(double a, double b) => System.Math.Max(a, b);
        public static int Min(int a, int b) => System.Math.Min(a, b);
        public static long Min(long a, long b) => System.Math.Min(a, b);
        public static float Min(float a, float b) => System.Math.Min(a, b);
        public static double Min(double a, double b) => System.Math.Min(a, b);
        public static double Floor(double a) => System.Math.Floor(a);
        public static double Ceil(double a) => System.Math.Ceiling(a);
        public static int Round(float a) => (int)System.Math.Floor(a + 0.5f);
        public static long Round(double a) => (long)System.Math.Floor(a + 0.5d);
        public static int Abs(int a) => System.Math.Abs(a);
        public static float Abs(float a) => System.Math.Abs(a);
        public static double Abs(double a) => System.Math.Abs(a);
        public static double Sqrt(double a) => System.Math.Sqrt(a);
        public static double Pow(double a, double b) => System.Math.Pow(a, b);
    }

    public static class JavaSystem
    {
        static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        public static long CurrentTimeMillis() => (long)(DateTime.UtcNow - Epoch).TotalMilliseconds;
        public static long NanoTime() => System.Diagnostics.Stopwatch.GetTimestamp() * (1000000000L / System.Diagnostics.Stopwatch.Frequency);
        /// <summary>
        /// Every key gives null in this stub, whereas Java's System.getProperty returns the
        /// platform's values for keys such as line.separator.
        /// </summary>
        public static string GetProperty(string key) => null;
        public static string LineSeparator() => "\n";
        public static void Gc() => GC.Collect();
    }

    public class Runtime : Object
    {
        static readonly Runtime runtime = new Runtime();
        Runtime() { }
        public static Runtime GetRuntime() => runtime;
        /// <summary>
        /// A fixed 256 MiB here; on Android maxMemory reports the heap limit the runtime grants the
        /// process.
        /// </summary>
        public long MaxMemory() => 256L * 1024 * 1024;
        /// <summary>
        /// Counts bytes currently allocated on the .NET heap, not Java's current heap size.
        /// FreeMemory below is therefore the fixed maximum minus that count, not free space within
        /// the heap.
        /// </summary>
        public long TotalMemory() => GC.GetTotalMemory(false);
        public long FreeMemory() => System.Math.Max(0, MaxMemory() - TotalMemory());
        public int AvailableProcessors() => Environment.ProcessorCount;
        public void Gc() => GC.Collect();
    }

    public sealed class Class : Object
    {
        static readonly Dictionary<Type, Class> classes = new Dictionary<Type, Class>();
        Class(Type type) { Type = type; }
        public Type Type { get; }
        /// <summary>
        /// Gives the .NET type name, such as Java.Lang.String, where Java's getName gives the Java
        /// class name, such as java.lang.String.
        /// </summary>
        public string Name => Type.FullName;
        public string SimpleName => Type.Name;
        public string CanonicalName => Type.FullName;
        public static Class FromType(Type type)
        {
            lock (classes)
            {
                if (!classes.TryGetValue(type, out var c))
                    classes[type] = c = new Class(type);
                return c;
            }
        }
        public bool IsInstance(Object obj) => obj != null && Type.IsInstanceOfType(obj);
        public override string ToString() => "class " + Name;
    }

    public interface IRunnable : IJavaObject, IDisposable
    {
        void Run();
    }

    public class Runnable : Object, IRunnable
    {
        readonly Action action;
        public Runnable() { }
        public Runnable(Action handler) { action = handler; }
        public virtual void Run() => action?.Invoke();
    }

    public class Thread : Object, IRunnable
    {
        readonly IRunnable target;
        readonly Action action;
        System.Threading.Thread thread;

        public Thread() { }
        public Thread(IRunnable runnable) { target = runnable; }
        public Thread(Action runHandler) { action = runHandler; }

        public string Name { get; set; }
        public bool Daemon { get; set; }
        public bool IsAlive => thread != null && thread.IsAlive;
        public bool IsInterrupted { get; private set; }

        public virtual void Run()
        {
            if (target != null) target.Run();
            else action?.Invoke();
        }

        public virtual void Start()
        {
            if (thread != null) throw new IllegalThreadStateException();
            // The thread is always a background thread and Daemon is never consulted; in Java a
            // thread that is not a daemon keeps the process running until it ends.
            thread = new System.Threading.Thread(() =>
            {
                try { Run(); }
                catch (ThreadInterruptedException) { }
            }) { IsBackground = true, Name = Name };
            thread.Start();
        }

        public virtual void Interrupt()
        {
            // The flag set here is never cleared, while Java clears a thread's interrupt status
            // when a blocking call throws InterruptedException.
            IsInterrupted = true;
            thread?.Interrupt();
        }

        public void Join()
        {
            if (thread == null) return;
            try { thread.Join(); }
            catch (ThreadInterruptedException) { throw new InterruptedException(); }
        }

        public void Join(long millis)
        {
            if (thread == null) return;
            // A zero timeout returns at once here, whereas Java's join(0) waits until the thread
            // ends.
            try { thread.Join(TimeSpan.FromMilliseconds(millis)); }
            catch (ThreadInterruptedException) { throw new InterruptedException(); }
        }

        public static void Sleep(long millis)
        {
            // Negative durations are clamped to zero, where Java's Thread.sleep throws
            // IllegalArgumentException.
            try { System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(System.Math.Max(0, millis))); }
            catch (ThreadInterruptedException) { throw new InterruptedException(); }
        }

        /// <summary>
        /// Returns a new unstarted wrapper on each call, so it is not the running thread's object:
        /// IsAlive on it is false and Interrupt on it reaches no thread. Java returns the running
        /// thread's own object.
        /// </summary>
        public static Thread CurrentThread() => new Thread { Name = System.Threading.Thread.CurrentThread.Name };
    }

    public class Throwable : System.Exception, IJavaObject, IDisposable
    {
        static long nextHandle;
        IntPtr handle = new IntPtr(Interlocked.Increment(ref nextHandle));

        public Throwable() { }
        public Throwable(string message) : base(message) { }
        public Throwable(string message, Throwable cause) : base(message, cause) { }
        public Throwable(Throwable cause) : base(cause?.Message, cause) { }
        /// <summary>
        /// The Java reference and ownership arguments are ignored; Handle still gets a fresh
        /// counter value from its field initializer.
        /// </summary>
        public Throwable(IntPtr javaReference, JniHandleOwnership transfer) { }

        public IntPtr Handle => handle;
        public virtual string LocalizedMessage => Message;
        public Throwable Cause => InnerException as Throwable;
        public Class Class => Class.FromType(GetType());
        public void PrintStackTrace() => Console.Error.WriteLine(ToString());
        public static Throwable FromException(System.Exception e) => e as Throwable ?? new Throwable(e?.Message);
        public void Dispose() { Dispose(true); handle = IntPtr.Zero; }
        protected virtual void Dispose(bool disposing) { }
    }

    public class Exception : Throwable
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
        public Exception(string message, Throwable cause) : base(message, cause) { }
        public Exception(Throwable cause) : base(cause) { }
        public Exception(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class Error : Throwable
    {
        public Error() { }
        public Error(string message) : base(message) { }
    }

    public class OutOfMemoryError : Error
    {
        public OutOfMemoryError() { }
        public OutOfMemoryError(string message) : base(message) { }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException() { }
        public RuntimeException(string message) : base(message) { }
        public RuntimeException(string message, Throwable cause) : base(message, cause) { }
        public RuntimeException(Throwable cause) : base(cause) { }
    }

    public class InterruptedException : Exception
    {
        public InterruptedException() { }
        public InterruptedException(string message) : base(message) { }
    }

    public class IllegalArgumentException : RuntimeException
    {
        public IllegalArgumentException() { }
        public IllegalArgumentException(string message) : base(message) { }
    }

    public class IllegalStateException : RuntimeException
    {
        public IllegalStateException() { }
        public IllegalStateException(string message) : base(message) { }
    }

    public class IllegalThreadStateException : IllegalArgumentException
    {
        public IllegalThreadStateException() { }
        public IllegalThreadStateException(string message) : base(message) { }
    }

    public class IndexOutOfBoundsException : RuntimeException
    {
        public IndexOutOfBoundsException() { }
        public IndexOutOfBoundsException(string message) : base(message) { }
    }

    public class NullPointerException : RuntimeException
    {
        public NullPointerException() { }
        public NullPointerException(string message) : base(message) { }
    }

    public class SecurityException : RuntimeException
    {
        public SecurityException() { }
        public SecurityException(string message) : base(message) { }
    }

    public class UnsupportedOperationException : RuntimeException
    {
        public UnsupportedOperationException() { }
        public UnsupportedOperationException(string message) : base(message) { }
    }

    public class ClassCastException : RuntimeException
    {
        public ClassCastException() { }
        public ClassCastException(string message) : base(message) { }
    }
}
