// Stand-in for Xamarin.Android (Mono.Android): Android.Util. Log writes a line to standard error.
using System;
using System.Collections.Generic;
using Android.Runtime;

namespace Android.Util
{
    public interface IAttributeSet : IJavaObject, IDisposable
    {
        int AttributeCount { get; }
        string GetAttributeName(int index);
        string GetAttributeValue(int index);
        string GetAttributeValue(string namespaceUri, string name);
        int GetAttributeResourceValue(string namespaceUri, string attribute, int defaultValue);
        int GetAttributeIntValue(string namespaceUri, string attribute, int defaultValue);
        bool GetAttributeBooleanValue(string namespaceUri, string attribute, bool defaultValue);
        float GetAttributeFloatValue(string namespaceUri, string attribute, float defaultValue);
        int GetAttributeNameResource(int index);
        string IdAttribute { get; }
        int IdAttributeResourceValue(int defaultValue);
        string PositionDescription { get; }
        int StyleAttribute { get; }
    }

    public enum LogPriority
    {
        Verbose = 2, Debug = 3, Info = 4, Warn = 5, Error = 6, Assert = 7,
    }

    public sealed class Log : Java.Lang.Object
    {
        static readonly object sync = new object();

        static int Write(LogPriority priority, string tag, string msg, Java.Lang.Throwable tr = null)
        {
            lock (sync)
            {
                Console.Error.WriteLine(priority.ToString().Substring(0, 1) + "/" + tag + ": " + msg);
                if (tr != null) Console.Error.WriteLine(tr);
            }
            // Returns the message length in characters, whereas Android's Log returns the number
            // of bytes written.
            return msg?.Length ?? 0;
        }

        static string Format(string format, object[] args) => args == null || args.Length == 0 ? format : string.Format(format, args);

        public static int Println(LogPriority priority, string tag, string msg) => Write(priority, tag, msg);
        /// <summary>
        /// Always true in this stub. Android checks the tag's configured level, which by default
        /// leaves out Verbose and Debug.
        /// </summary>
        public static bool IsLoggable(string tag, LogPriority level) => true;
        public static string GetStackTraceString(Java.Lang.Throwable tr) => tr?.ToString() ?? "";

        public static int Verbose(string tag, string msg) => Write(LogPriority.Verbose, tag, msg);
        public static int Verbose(string tag, string format, params object[] args) => Write(LogPriority.Verbose, tag, Format(format, args));
        public static int Verbose(string tag, string msg, Java.Lang.Throwable tr) => Write(LogPriority.Verbose, tag, msg, tr);
        public static int Debug(string tag, string msg) => Write(LogPriority.Debug, tag, msg);
        public static int Debug(string tag, string format, params object[] args) => Write(LogPriority.Debug, tag, Format(format, args));
        public static int Debug(string tag, string msg, Java.Lang.Throwable tr) => Write(LogPriority.Debug, tag, msg, tr);
        public static int Info(string tag, string msg) => Write(LogPriority.Info, tag, msg);
        public static int Info(string tag, string format, params object[] args) => Write(LogPriority.Info, tag, Format(format, args));
        public static int Info(string tag, string msg, Java.Lang.Throwable tr) => Write(LogPriority.Info, tag, msg, tr);
        public static int Warn(string tag, string msg) => Write(LogPriority.Warn, tag, msg);
        public static int Warn(string tag, string format, params object[] args) => Write(LogPriority.Warn, tag, Format(format, args));
        public static int Warn(string tag, string msg, Java.Lang.Throwable tr) => Write(LogPriority.Warn, tag, msg, tr);
        public static int Error(string tag, string msg) => Write(LogPriority.Error, tag, msg);
        public static int Error(string tag, string format, params object[] args) => Write(LogPriority.Error, tag, Format(format, args));
        public static int Error(string tag, string msg, Java.Lang.Throwable tr) => Write(LogPriority.Error, tag, msg, tr);
        public static int Wtf(string tag, string msg) => Write(LogPriority.Assert, tag, msg);
    }

    public enum ComplexUnitType
    {
        Px = 0, Dip = 1, Sp = 2, Pt = 3, In = 4, Mm = 5,
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        public const int DensityDefault = 160;

        public DisplayMetrics() { SetToDefaults(); }

        public float Density { get; set; }
        public int DensityDpi { get; set; }
        public float ScaledDensity { get; set; }
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
        public float Xdpi { get; set; }
        public float Ydpi { get; set; }

        // A 1080 x 1920 phone screen at 480 dpi (xxhdpi).
        public void SetToDefaults()
        {
            // Android's SetToDefaults sets both pixel sizes to zero and takes density and dpi from
            // the device, not from fixed values.
            WidthPixels = 1080;
            HeightPixels = 1920;
            DensityDpi = 480;
            Density = DensityDpi / (float)DensityDefault;
            ScaledDensity = Density;
            Xdpi = Ydpi = DensityDpi;
        }

        public void SetTo(DisplayMetrics o)
        {
            WidthPixels = o.WidthPixels; HeightPixels = o.HeightPixels; DensityDpi = o.DensityDpi; Density = o.Density;
            ScaledDensity = o.ScaledDensity; Xdpi = o.Xdpi; Ydpi = o.Ydpi;
        }
    }

    public class TypedValue : Java.Lang.Object
    {
        public const int TypeNull = 0, TypeReference = 1, TypeAttribute = 2, TypeString = 3, TypeFloat = 4, TypeDimension = 5,
            TypeFraction = 6, TypeFirstInt = 16, TypeIntDec = 16, TypeIntHex = 17, TypeIntBoolean = 18,
            TypeFirstColorInt = 28, TypeIntColorArgb8 = 28, TypeIntColorRgb8 = 29, TypeIntColorArgb4 = 30, TypeIntColorRgb4 = 31,
            TypeLastColorInt = 31, TypeLastInt = 31;
        public const int ComplexUnitShift = 0, ComplexUnitMask = 15, ComplexRadixShift = 4, ComplexRadixMask = 3,
            ComplexMantissaShift = 8, ComplexMantissaMask = 0xffffff;

        public int Type;
        public int Data;
        public int AssetCookie;
        public int ResourceId;
        public int ChangingConfigurations;
        public int Density;
        public Java.Lang.ICharSequence String;

        public float Float => BitConverter.ToSingle(BitConverter.GetBytes(Data), 0);
        /// <summary>
        /// Android's CoerceToString formats the data by its type: float, dimension, fraction, hex,
        /// boolean or color. This stub gives the raw data as a decimal for every non-null type that
        /// has no string.
        /// </summary>
        public string CoerceToString() => String?.ToString() ?? (Type == TypeNull ? null : Data.ToString());
        public float GetDimension(DisplayMetrics metrics) => ComplexToDimension(Data, metrics);

        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics)
        {
            switch (unit)
            {
                case ComplexUnitType.Px: return value;
                case ComplexUnitType.Dip: return value * metrics.Density;
                case ComplexUnitType.Sp: return value * metrics.ScaledDensity;
                case ComplexUnitType.Pt: return value * metrics.Xdpi * (1.0f / 72);
                case ComplexUnitType.In: return value * metrics.Xdpi;
                case ComplexUnitType.Mm: return value * metrics.Xdpi * (1.0f / 25.4f);
                default: return 0;
            }
        }

        static readonly float[] RadixMults = { 1.0f / (1 << 8), 1.0f / (1 << 15), 1.0f / (1 << 23), 1.0f / (1 << 31) };

        public static float ComplexToFloat(int complex) =>
            (complex & (ComplexMantissaMask << ComplexMantissaShift)) * RadixMults[(complex >> ComplexRadixShift) & ComplexRadixMask];

        public static float ComplexToDimension(int data, DisplayMetrics metrics) =>
            ApplyDimension((ComplexUnitType)((data >> ComplexUnitShift) & ComplexUnitMask), ComplexToFloat(data), metrics);

        public static int ComplexToDimensionPixelOffset(int data, DisplayMetrics metrics) => (int)ComplexToDimension(data, metrics);

        public static int ComplexToDimensionPixelSize(int data, DisplayMetrics metrics)
        {
            float value = ComplexToFloat(data);
            float f = ApplyDimension((ComplexUnitType)((data >> ComplexUnitShift) & ComplexUnitMask), value, metrics);
            int res = (int)(f >= 0 ? f + 0.5f : f - 0.5f);
            if (res != 0) return res;
            if (value == 0) return 0;
            return value > 0 ? 1 : -1;
        }
    }

    [Flags]
    public enum Base64Flags
    {
        Default = 0, NoPadding = 1, NoWrap = 2, Crlf = 4, UrlSafe = 8, NoClose = 16,
    }

    public class Base64 : Java.Lang.Object
    {
        public static byte[] Encode(byte[] input, Base64Flags flags) => System.Text.Encoding.ASCII.GetBytes(EncodeToString(input, flags));

        public static string EncodeToString(byte[] input, Base64Flags flags) => EncodeToString(input, 0, input.Length, flags);

        public static string EncodeToString(byte[] input, int offset, int len, Base64Flags flags)
        {
            string s = Convert.ToBase64String(input, offset, len);
            if ((flags & Base64Flags.UrlSafe) != 0) s = s.Replace('+', '-').Replace('/', '_');
            if ((flags & Base64Flags.NoPadding) != 0) s = s.TrimEnd('=');
            if ((flags & Base64Flags.NoWrap) == 0)
            {
                string nl = (flags & Base64Flags.Crlf) != 0 ? "\r\n" : "\n";
                var sb = new System.Text.StringBuilder();
                for (int i = 0; i < s.Length; i += 76)
                    sb.Append(s, i, Math.Min(76, s.Length - i)).Append(nl);
                s = sb.ToString();
            }
            return s;
        }

        public static byte[] Decode(string str, Base64Flags flags)
        {
            // The flags argument is ignored here, so the standard and URL-safe alphabets are both
            // accepted, even mixed. Android decodes only the alphabet that the flags select.
            string s = str.Replace("\r", "").Replace("\n", "").Replace(" ", "").Replace('-', '+').Replace('_', '/');
            s = s.PadRight(s.Length + (4 - s.Length % 4) % 4, '=');
            try { return Convert.FromBase64String(s); }
            catch (FormatException e) { throw new Java.Lang.IllegalArgumentException("bad base-64: " + e.Message); }
        }

        public static byte[] Decode(byte[] input, Base64Flags flags) => Decode(System.Text.Encoding.ASCII.GetString(input), flags);
    }

    public class Patterns : Java.Lang.Object
    {
        public static readonly Java.Util.Regex.Pattern EmailAddress = Java.Util.Regex.Pattern.Compile(
            "[a-zA-Z0-9+._%\\-+]{1,256}" +
            "@" +
            "[a-zA-Z0-9][a-zA-Z0-9\\-]{0,64}" +
            "(" +
                "\\." +
                "[a-zA-Z0-9][a-zA-Z0-9\\-]{0,25}" +
            ")+");
        public static readonly Java.Util.Regex.Pattern Phone = Java.Util.Regex.Pattern.Compile(
            "(\\+[0-9]+[\\- \\.]*)?(\\([0-9]+\\)[\\- \\.]*)?([0-9][0-9\\- \\.]+[0-9])");
    }

    public class StateSet : Java.Lang.Object
    {
        public static readonly IList<int> WildCard = Array.AsReadOnly(new int[0]);
        public static readonly IList<int> Nothing = Array.AsReadOnly(new[] { 0 });

        public static bool IsWildCard(int[] stateSetOrSpec) => stateSetOrSpec.Length == 0 || stateSetOrSpec[0] == 0;

        public static bool StateSetMatches(int[] stateSpec, int[] stateSet)
        {
            foreach (int spec in stateSpec)
            {
                if (spec == 0) return true;
                bool mustMatch = spec > 0;
                int state = mustMatch ? spec : -spec;
                bool found = stateSet != null && Array.IndexOf(stateSet, state) >= 0;
                if (found != mustMatch) return false;
            }
            return true;
        }
    }

    public class SparseArray : Java.Lang.Object
    {
        readonly SortedDictionary<int, Java.Lang.Object> map = new SortedDictionary<int, Java.Lang.Object>();
        public SparseArray() { }
        public SparseArray(int initialCapacity) { }
        public Java.Lang.Object Get(int key) => map.TryGetValue(key, out var v) ? v : null;
        public void Put(int key, Java.Lang.Object value) => map[key] = value;
        public void Remove(int key) => map.Remove(key);
        public void Clear() => map.Clear();
        public int Size() => map.Count;
    }

    public class AndroidException : Java.Lang.Exception
    {
        public AndroidException() { }
        public AndroidException(string message) : base(message) { }
    }

    public class AndroidRuntimeException : Java.Lang.RuntimeException
    {
        public AndroidRuntimeException() { }
        public AndroidRuntimeException(string message) : base(message) { }
    }
}
