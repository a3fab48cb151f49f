// Stand-in for Xamarin.Android (Mono.Android): Android.Content.Res. Resources answers from a table of entries
// (id, type, name, value) that the host registers (Register); an id it does not hold throws NotFoundException as on
// Android. Assets are read from a directory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Java.Lang;

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        sealed class Entry
        {
            public int Id;
            public string Type;
            public string Name;
            public object Value;
        }

        static Resources system;
        readonly Dictionary<int, Entry> byId = new Dictionary<int, Entry>();
        readonly Dictionary<string, int> byName = new Dictionary<string, int>();

        public Resources(AssetManager assets, DisplayMetrics metrics, Configuration config)
        {
            Assets = assets;
            DisplayMetrics = metrics ?? new DisplayMetrics();
            Configuration = config ?? new Configuration();
        }

        protected Resources(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            DisplayMetrics = new DisplayMetrics();
            Configuration = new Configuration();
        }

        // The framework's own resources.
        public static Resources System => system ??= new Resources(new AssetManager(), new DisplayMetrics(), new Configuration());

        public AssetManager Assets { get; }
        public virtual DisplayMetrics DisplayMetrics { get; }
        public virtual Configuration Configuration { get; }

        // Host hook: registers one resource value. `type` is the resource type name (string, color, dimen, bool,
        // integer, drawable, layout, id, array, …); `value` is its resolved value (string, Color/int, float pixels,
        // bool, int, Drawable, string[] …) or null where the value is only the id.
        public void Register(int id, string type, string name, object value)
        {
            byId[id] = new Entry { Id = id, Type = type, Name = name, Value = value };
            byName[type + "/" + name] = id;
        }

        Entry Find(int id, params string[] types)
        {
            if (!byId.TryGetValue(id, out var e) && (this == system || !System.byId.TryGetValue(id, out e)))
                throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
            if (types.Length > 0 && !types.Contains(e.Type))
                throw new NotFoundException("Resource ID #0x" + id.ToString("x") + " type " + e.Type + " is not valid");
            return e;
        }

        public virtual int GetIdentifier(string name, string defType, string defPackage)
        {
            if (string.IsNullOrEmpty(name)) return 0;
            string n = name.TrimStart('@');
            int colon = n.IndexOf(':');
            if (colon >= 0) n = n.Substring(colon + 1);
            if (!n.Contains("/")) n = defType + "/" + n;
            return byName.TryGetValue(n, out var id) ? id : 0;
        }

        public virtual string GetResourceEntryName(int resid) => Find(resid).Name;
        public virtual string GetResourceTypeName(int resid) => Find(resid).Type;
        public virtual string GetResourceName(int resid) { var e = Find(resid); return (this == system ? "android" : "app") + ":" + e.Type + "/" + e.Name; }

        public virtual string GetString(int id) => Find(id, "string").Value?.ToString() ?? "";
        public virtual string GetString(int id, params Java.Lang.Object[] formatArgs) => JavaFormat(GetString(id), formatArgs);
        public virtual string GetText(int id) => GetString(id);
        public virtual ICharSequence GetTextFormatted(int id) => new Java.Lang.String(GetString(id));
        public virtual string[] GetStringArray(int id) => (string[])Find(id, "array").Value;
        public virtual int[] GetIntArray(int id) => (int[])Find(id, "array").Value;
        public virtual string GetQuantityString(int id, int quantity) => GetString(id);
        public virtual string GetQuantityString(int id, int quantity, params Java.Lang.Object[] formatArgs) => GetString(id, formatArgs);

        public virtual bool GetBoolean(int id) => Convert.ToBoolean(Find(id, "bool").Value, CultureInfo.InvariantCulture);
        public virtual int GetInteger(int id) => Convert.ToInt32(Find(id, "integer").Value, CultureInfo.InvariantCulture);
        public virtual float GetDimension(int id) => Convert.ToSingle(Find(id, "dimen").Value, CultureInfo.InvariantCulture);
        public virtual int GetDimensionPixelOffset(int id) => (int)GetDimension(id);
        public virtual int GetDimensionPixelSize(int id)
        {
            float f = GetDimension(id);
            int res = (int)(f >= 0 ? f + 0.5f : f - 0.5f);
            return res != 0 || f == 0 ? res : f > 0 ? 1 : -1;
        }

        public virtual Color GetColor(int id) => GetColor(id, null);
        public virtual Color GetColor(int id, Theme theme)
        {
            var v = Find(id, "color").Value;
            switch (v)
            {
                case Color c: return c;
                case int i: return new Color(i);
                case ColorStateList l: return new Color(l.DefaultColor);
                default: throw new NotFoundException("Resource ID #0x" + id.ToString("x") + " is not a color");
            }
        }

        public virtual ColorStateList GetColorStateList(int id) => GetColorStateList(id, null);
        public virtual ColorStateList GetColorStateList(int id, Theme theme)
        {
            var v = Find(id, "color").Value;
            return v as ColorStateList ?? ColorStateList.ValueOf(GetColor(id, theme));
        }

        public virtual Drawable GetDrawable(int id) => GetDrawable(id, null);
        public virtual Drawable GetDrawable(int id, Theme theme)
        {
            var v = Find(id, "drawable", "mipmap", "color").Value;
            if (v is Drawable d) return d;
            if (v is Func<Drawable> make) return make();
            throw new NotFoundException("Resource ID #0x" + id.ToString("x") + " has no drawable value");
        }

        public virtual object GetValue(int id) => Find(id).Value;

        public virtual void GetValue(int id, TypedValue outValue, bool resolveRefs)
        {
            var e = Find(id);
            outValue.ResourceId = id;
            Fill(e.Value, outValue);
        }

        internal static void Fill(object value, TypedValue outValue)
        {
            switch (value)
            {
                case null: outValue.Type = TypedValue.TypeNull; outValue.Data = 0; break;
                case bool b: outValue.Type = TypedValue.TypeIntBoolean; outValue.Data = b ? -1 : 0; break;
                case int i: outValue.Type = TypedValue.TypeIntDec; outValue.Data = i; break;
                case Color c: outValue.Type = TypedValue.TypeIntColorArgb8; outValue.Data = c.ToArgb(); break;
                case float f:
                    // A dimension in pixels, encoded as a complex value with unit px.
                    outValue.Type = TypedValue.TypeDimension;
                    outValue.Data = (((int)global::System.Math.Round(f * 256)) << TypedValue.ComplexMantissaShift) | ((int)ComplexUnitType.Px);
                    break;
                default: outValue.Type = TypedValue.TypeString; outValue.String = new Java.Lang.String(value.ToString()); break;
            }
        }

        public virtual global::System.IO.Stream OpenRawResource(int id)
        {
            var v = Find(id, "raw").Value;
            if (v is byte[] bytes) return new MemoryStream(bytes, false);
            if (v is string path) return File.OpenRead(path);
            throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
        }

        public virtual TypedArray ObtainAttributes(IAttributeSet set, int[] attrs) => TypedArray.From(this, set, attrs);
        public virtual TypedArray ObtainTypedArray(int id) => new TypedArray(this, ((object[])Find(id, "array").Value) ?? new object[0]);

        public virtual void UpdateConfiguration(Configuration config, DisplayMetrics metrics)
        {
            if (config != null && config != Configuration) Configuration.SetTo(config);
            if (metrics != null && metrics != DisplayMetrics) DisplayMetrics.SetTo(metrics);
        }

        public Theme NewTheme() => new Theme(this);

        // Formats Java style (%s, %d, %1$s, %%) with the given arguments.
        internal static string JavaFormat(string format, object[] args)
        {
            if (args == null || args.Length == 0) return format;
            var sb = new global::System.Text.StringBuilder();
            int next = 0;
            for (int i = 0; i < format.Length; i++)
            {
                char ch = format[i];
                if (ch != '%' || i + 1 >= format.Length) { sb.Append(ch); continue; }
                int j = i + 1;
                int argIndex = -1;
                int start = j;
                while (j < format.Length && char.IsDigit(format[j])) j++;
                if (j < format.Length && format[j] == '$' && j > start) { argIndex = int.Parse(format.Substring(start, j - start)) - 1; j++; }
                else j = start;
                while (j < format.Length && "-#+ 0,(.0123456789".IndexOf(format[j]) >= 0) j++;
                if (j >= format.Length) { sb.Append(format, i, format.Length - i); break; }
                char conv = format[j];
                if (conv == '%') { sb.Append('%'); i = j; continue; }
                if (conv == 'n') { sb.Append('\n'); i = j; continue; }
                int idx = argIndex >= 0 ? argIndex : next++;
                object arg = idx < args.Length ? args[idx] : null;
                sb.Append(Convert.ToString(arg, CultureInfo.InvariantCulture));
                i = j;
            }
            return sb.ToString();
        }

        public class NotFoundException : AndroidRuntimeException
        {
            public NotFoundException() { }
            public NotFoundException(string name) : base(name) { }
        }

        public sealed class Theme : Java.Lang.Object
        {
            readonly Resources resources;
            readonly Dictionary<int, object> attributes = new Dictionary<int, object>();
            readonly List<int> styles = new List<int>();

            internal Theme(Resources resources) { this.resources = resources; }

            public Resources Resources => resources;

            // Host hook: the value of a theme attribute (after its styles are applied).
            public void SetAttribute(int attr, object value) => attributes[attr] = value;

            public void ApplyStyle(int resId, bool force) => styles.Add(resId);
            public void SetTo(Theme other)
            {
                attributes.Clear();
                foreach (var kv in other.attributes) attributes[kv.Key] = kv.Value;
                styles.Clear();
                styles.AddRange(other.styles);
            }

            public bool ResolveAttribute(int resid, TypedValue outValue, bool resolveRefs)
            {
                if (!attributes.TryGetValue(resid, out var value)) return false;
                outValue.ResourceId = 0;
                Fill(value, outValue);
                return true;
            }

            public TypedArray ObtainStyledAttributes(int[] attrs) => new TypedArray(resources, attrs.Select(a => attributes.TryGetValue(a, out var v) ? v : null).ToArray());
            public TypedArray ObtainStyledAttributes(int resid, int[] attrs) => ObtainStyledAttributes(attrs);
            public TypedArray ObtainStyledAttributes(IAttributeSet set, int[] attrs, int defStyleAttr, int defStyleRes)
            {
                var fromTheme = attrs.Select(a => attributes.TryGetValue(a, out var v) ? v : null).ToArray();
                return TypedArray.From(resources, set, attrs, fromTheme);
            }
        }
    }

    public class TypedArray : Java.Lang.Object
    {
        readonly Resources resources;
        readonly object[] values;

        internal TypedArray(Resources resources, object[] values) { this.resources = resources; this.values = values; }

        // The attribute set's values (raw XML strings) for the requested attributes, by the attributes' resource ids;
        // theme values fill the gaps.
        internal static TypedArray From(Resources resources, IAttributeSet set, int[] attrs, object[] fallback = null)
        {
            var values = new object[attrs.Length];
            for (int i = 0; i < attrs.Length; i++)
            {
                if (set != null)
                    for (int j = 0; j < set.AttributeCount; j++)
                        if (set.GetAttributeNameResource(j) == attrs[i]) { values[i] = set.GetAttributeValue(j); break; }
                if (values[i] == null && fallback != null) values[i] = fallback[i];
            }
            return new TypedArray(resources, values);
        }

        public Resources Resources => resources;
        public int Length() => values.Length;
        public int IndexCount => values.Count(v => v != null);

        public int GetIndex(int at)
        {
            int n = 0;
            for (int i = 0; i < values.Length; i++)
                if (values[i] != null && n++ == at) return i;
            return -1;
        }

        public bool HasValue(int index) => index >= 0 && index < values.Length && values[index] != null;
        object Raw(int index) => HasValue(index) ? values[index] : null;

        // A "@type/name" reference resolves to its resource id.
        int Reference(string s) => s != null && s.StartsWith("@") && s.Contains("/") ? resources.GetIdentifier(s, null, null) : 0;

        object Resolve(int index)
        {
            var v = Raw(index);
            if (v is string s && s.StartsWith("@"))
            {
                int id = Reference(s);
                if (id != 0) return resources.GetValue(id);
            }
            return v;
        }

        public string GetString(int index) => Resolve(index)?.ToString();
        public ICharSequence GetText(int index) { var s = GetString(index); return s == null ? null : new Java.Lang.String(s); }
        public string GetNonResourceString(int index) => Raw(index) as string;

        public bool GetBoolean(int index, bool defValue)
        {
            var v = Resolve(index);
            if (v is bool b) return b;
            return v is string s && bool.TryParse(s, out b) ? b : defValue;
        }

        public int GetInt(int index, int defValue)
        {
            var v = Resolve(index);
            if (v is int i) return i;
            return v is string s && ParseInt(s, out i) ? i : defValue;
        }

        public int GetInteger(int index, int defValue) => GetInt(index, defValue);

        public float GetFloat(int index, float defValue)
        {
            var v = Resolve(index);
            if (v is float f) return f;
            if (v is int i) return i;
            return v is string s && float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out f) ? f : defValue;
        }

        public Color GetColor(int index, int defValue)
        {
            var v = Resolve(index);
            if (v is Color c) return c;
            if (v is int i) return new Color(i);
            if (v is ColorStateList l) return new Color(l.DefaultColor);
            if (v is string s && s.StartsWith("#")) return Color.ParseColor(s);
            return new Color(defValue);
        }

        public ColorStateList GetColorStateList(int index)
        {
            var v = Resolve(index);
            if (v is ColorStateList l) return l;
            return HasValue(index) ? ColorStateList.ValueOf(GetColor(index, 0)) : null;
        }

        public float GetDimension(int index, float defValue)
        {
            var v = Resolve(index);
            if (v is float f) return f;
            return v is string s && ParseDimension(s, resources.DisplayMetrics, out f) ? f : defValue;
        }

        public int GetDimensionPixelOffset(int index, int defValue) => HasValue(index) ? (int)GetDimension(index, defValue) : defValue;

        public int GetDimensionPixelSize(int index, int defValue)
        {
            if (!HasValue(index)) return defValue;
            float f = GetDimension(index, defValue);
            int res = (int)(f >= 0 ? f + 0.5f : f - 0.5f);
            return res != 0 || f == 0 ? res : f > 0 ? 1 : -1;
        }

        public int GetLayoutDimension(int index, int defValue)
        {
            var s = Raw(index) as string;
            if (s == "match_parent" || s == "fill_parent") return -1;
            if (s == "wrap_content") return -2;
            return GetDimensionPixelSize(index, defValue);
        }

        public int GetResourceId(int index, int defValue)
        {
            var v = Raw(index);
            int id = v is string s ? Reference(s) : 0;
            return id != 0 ? id : defValue;
        }

        public Drawable GetDrawable(int index)
        {
            var v = Raw(index);
            int id = v is string s ? Reference(s) : 0;
            if (id != 0) return resources.GetDrawable(id);
            return v as Drawable;
        }

        public bool GetValue(int index, TypedValue outValue)
        {
            if (!HasValue(index)) return false;
            Resources.Fill(Resolve(index), outValue);
            return true;
        }

        public void Recycle() { }

        static bool ParseInt(string s, out int value)
        {
            if (s.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                return int.TryParse(s.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value);
            return int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
        }

        internal static bool ParseDimension(string s, DisplayMetrics metrics, out float value)
        {
            value = 0;
            string[] units = { "dip", "dp", "sp", "px", "pt", "in", "mm" };
            foreach (var unit in units)
            {
                if (!s.EndsWith(unit)) continue;
                if (!float.TryParse(s.Substring(0, s.Length - unit.Length), NumberStyles.Float, CultureInfo.InvariantCulture, out var f)) return false;
                ComplexUnitType type = unit == "dip" || unit == "dp" ? ComplexUnitType.Dip : unit == "sp" ? ComplexUnitType.Sp :
                    unit == "px" ? ComplexUnitType.Px : unit == "pt" ? ComplexUnitType.Pt : unit == "in" ? ComplexUnitType.In : ComplexUnitType.Mm;
                value = TypedValue.ApplyDimension(type, f, metrics);
                return true;
            }
            return false;
        }
    }

    public class Configuration : Java.Lang.Object
    {
        public const int OrientationUndefined = 0, OrientationPortrait = 1, OrientationLandscape = 2;

        public Configuration() { SetToDefaults(); }
        public Configuration(Configuration o) { SetTo(o); }

        public float FontScale { get; set; }
        public Java.Util.Locale Locale { get; set; }
        public Orientation Orientation { get; set; }
        public ScreenLayout ScreenLayout { get; set; }
        public UiMode UiMode { get; set; }
        public int ScreenWidthDp { get; set; }
        public int ScreenHeightDp { get; set; }
        public int SmallestScreenWidthDp { get; set; }
        public int DensityDpi { get; set; }
        public int Mcc { get; set; }
        public int Mnc { get; set; }

        public void SetLocale(Java.Util.Locale loc) => Locale = loc;

        public void SetToDefaults()
        {
            FontScale = 1f;
            Locale = Java.Util.Locale.Default;
            Orientation = Orientation.Portrait;
            ScreenLayout = ScreenLayout.SizeNormal | ScreenLayout.LongYes;
            UiMode = UiMode.TypeNormal | UiMode.NightNo;
            ScreenWidthDp = 360;
            ScreenHeightDp = 640;
            SmallestScreenWidthDp = 360;
            DensityDpi = 480;
        }

        public void SetTo(Configuration o)
        {
            FontScale = o.FontScale; Locale = o.Locale; Orientation = o.Orientation; ScreenLayout = o.ScreenLayout; UiMode = o.UiMode;
            ScreenWidthDp = o.ScreenWidthDp; ScreenHeightDp = o.ScreenHeightDp; SmallestScreenWidthDp = o.SmallestScreenWidthDp;
            DensityDpi = o.DensityDpi; Mcc = o.Mcc; Mnc = o.Mnc;
        }
    }

    public enum Orientation
    {
        Undefined = 0, Portrait = 1, Landscape = 2, Square = 3,
    }

    [Flags]
    public enum ScreenLayout
    {
        SizeUndefined = 0, SizeSmall = 1, SizeNormal = 2, SizeLarge = 3, SizeXlarge = 4, SizeMask = 15,
        LongNo = 16, LongYes = 32, LongMask = 48,
    }

    [Flags]
    public enum UiMode
    {
        TypeUndefined = 0, TypeNormal = 1, TypeDesk = 2, TypeCar = 3, TypeTelevision = 4, TypeMask = 15,
        NightUndefined = 0, NightNo = 16, NightYes = 32, NightMask = 48,
    }

    public sealed class AssetManager : Java.Lang.Object
    {
        public AssetManager() : this(global::System.IO.Path.Combine(AppContext.BaseDirectory, "Assets")) { }
        public AssetManager(string rootDirectory) { RootDirectory = rootDirectory; }

        // The directory that holds the app's assets.
        public string RootDirectory { get; set; }

        string Resolve(string fileName) => global::System.IO.Path.Combine(RootDirectory ?? "", (fileName ?? "").TrimStart('/'));

        public global::System.IO.Stream Open(string fileName) => Open(fileName, Access.Streaming);

        public global::System.IO.Stream Open(string fileName, Access accessMode)
        {
            string path = Resolve(fileName);
            if (!File.Exists(path)) throw new Java.IO.FileNotFoundException(fileName);
            return File.OpenRead(path);
        }

        public string[] List(string path)
        {
            string dir = Resolve(path);
            if (!Directory.Exists(dir)) return new string[0];
            return Directory.GetFileSystemEntries(dir).Select(global::System.IO.Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
        }

        public void Close() { }

        public enum Access
        {
            Unknown = 0, Random = 1, Streaming = 2, Buffer = 3,
        }
    }

    public class ColorStateList : Java.Lang.Object, Android.OS.IParcelable
    {
        readonly int[][] states;
        readonly int[] colors;

        public ColorStateList(int[][] states, int[] colors)
        {
            this.states = states ?? new int[0][];
            this.colors = colors ?? new int[0];
            DefaultColor = this.colors.Length > 0 ? this.colors[0] : 0;
            for (int i = 0; i < this.states.Length && i < this.colors.Length; i++)
                if (this.states[i] == null || this.states[i].Length == 0) { DefaultColor = this.colors[i]; break; }
        }

        public int DefaultColor { get; }
        public bool IsStateful => states.Any(s => s != null && s.Length > 0);
        public bool IsOpaque => colors.All(c => ((uint)c >> 24) == 0xff);

        public int GetColorForState(int[] stateSet, int defaultColor)
        {
            for (int i = 0; i < states.Length && i < colors.Length; i++)
                if (StateSet.StateSetMatches(states[i] ?? new int[0], stateSet)) return colors[i];
            return defaultColor;
        }

        public ColorStateList WithAlpha(int alpha) => new ColorStateList(states, colors.Select(c => (c & 0xffffff) | (alpha << 24)).ToArray());

        public static ColorStateList ValueOf(Color color) => new ColorStateList(new[] { new int[0] }, new[] { color.ToArgb() });
    }
}
