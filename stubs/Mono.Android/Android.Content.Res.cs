// Stand-in for Xamarin.Android (Mono.Android): Android.Content.Res. Resources answers from a table of entries
// (id, type, name, value): the framework's (Android.Resource), the app package's (LoadPackage: the generated Resource class
// and the Resources/ folder) and any the host registers (Register); an id it does not hold throws NotFoundException as on
// Android. Themes and ObtainStyledAttributes read the styles. Assets are read from a directory.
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
            public bool Framework;
        }

        // A <style>: its parent (as written, or implied by a dotted name) and its items by attribute key
        // ("android:WindowBackground" for the framework's attributes, the plain name for the app's).
        internal sealed class Style
        {
            public string Name, Parent;
            public Dictionary<string, string> Items = new Dictionary<string, string>();
        }

        internal const string AndroidNs = "http://schemas.android.com/apk/res/android";
        static readonly Dictionary<string, string> TypeNames = new Dictionary<string, string>
        {
            ["Animation"] = "anim", ["Animator"] = "animator", ["Array"] = "array", ["Attribute"] = "attr", ["Boolean"] = "bool",
            ["Color"] = "color", ["Dimension"] = "dimen", ["Drawable"] = "drawable", ["Font"] = "font", ["Fraction"] = "fraction",
            ["Id"] = "id", ["Integer"] = "integer", ["Interpolator"] = "interpolator", ["Layout"] = "layout", ["Menu"] = "menu",
            ["Mipmap"] = "mipmap", ["Plurals"] = "plurals", ["Raw"] = "raw", ["String"] = "string", ["Style"] = "style",
            ["Transition"] = "transition", ["Xml"] = "xml",
        };
        static readonly Dictionary<string, global::System.Xml.Linq.XElement> xmlCache = new Dictionary<string, global::System.Xml.Linq.XElement>();
        static Resources system, package;
        readonly Dictionary<int, Entry> byId = new Dictionary<int, Entry>();
        readonly Dictionary<string, int> byName = new Dictionary<string, int>(StringComparer.Ordinal);
        bool framework;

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

        // Host hook: loads the app package's resources. The ids come from the generated resource class (its nested Layout,
        // Id, String… classes of aapt's constants), the values from resDir (values/*.xml; layout, anim, xml files by path;
        // image drawables as blank bitmaps, drawable XML as below); assets are read from assetsDir. Unqualified folders win.
        public static void LoadPackage(Type resourceClass, string resDir, string assetsDir)
        {
            if (assetsDir != null) AssetManager.DefaultRoot = assetsDir;
            var p = new Resources(new AssetManager(), null, null);
            p.RegisterClass(resourceClass);
            // Unlike Android, the current Configuration (locale, orientation, night mode, density)
            // never chooses a folder: a qualified folder only fills values that an unqualified
            // folder left empty, since Set keeps an entry that already has a value.
            if (resDir != null && Directory.Exists(resDir))
                foreach (var dir in Directory.GetDirectories(resDir).OrderBy(d => global::System.IO.Path.GetFileName(d).Contains("-")).ThenBy(d => d, StringComparer.Ordinal))
                {
                    string kind = global::System.IO.Path.GetFileName(dir).Split('-')[0];
                    foreach (var file in Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal))
                    {
                        if (kind == "values") { p.LoadValues(file); continue; }
                        string name = global::System.IO.Path.GetFileName(file).Split('.')[0];
                        object value = file;
                        if (kind == "drawable" || kind == "mipmap")
                            value = file.EndsWith(".xml") ? (Func<Drawable>)(() => p.XmlDrawable(global::System.Xml.Linq.XDocument.Load(file).Root))
                                : () => new BitmapDrawable(p, BitmapFactory.DecodeFile(file) ?? Bitmap.CreateBitmap(1, 1, Bitmap.Config.Argb8888));
                        p.Set(kind, name, value);
                    }
                }
            package = p;
        }

        // The framework's own resources: the ids of Android.Resource, a few values and the simple list layouts.
        public static Resources System
        {
            get
            {
                if (system != null) return system;
                var s = new Resources(new AssetManager(), new DisplayMetrics(), new Configuration()) { framework = true };
                s.RegisterClass(typeof(global::Android.Resource));
                // Framework ids other than these few colors and list layouts carry no value here,
                // so GetString on one gives "" and GetDrawable or GetColor throws
                // NotFoundException, whereas Android returns the framework's own string, drawable
                // or color.
                s.Set("color", "black", Color.Black); s.Set("color", "white", Color.White); s.Set("color", "transparent", Color.Transparent);
                const string ns = "xmlns:android=\"" + AndroidNs + "\"";
                string text1 = "<TextView " + ns + " android:id=\"@android:id/text1\" android:layout_width=\"match_parent\" />";
                s.Set("layout", "simpleListItem1", text1);
                s.Set("layout", "simpleSpinnerItem", text1);
                s.Set("layout", "simpleSpinnerDropDownItem", text1.Replace("<TextView", "<CheckedTextView"));
                s.Set("layout", "simpleListItem2", "<LinearLayout " + ns + " android:orientation=\"vertical\" android:layout_width=\"match_parent\">" +
                    "<TextView android:id=\"@android:id/text1\" /><TextView android:id=\"@android:id/text2\" /></LinearLayout>");
                return system = s;
            }
        }

        public AssetManager Assets { get; }
        public virtual DisplayMetrics DisplayMetrics { get; }
        public virtual Configuration Configuration { get; }

        // Host hook: registers one resource value. `type` is the resource type name (string, color, dimen, bool,
        // integer, drawable, layout, id, array, …); `value` is its value (string, Color/int, a dimension as float pixels
        // or as written ("16dp"), bool, int, Drawable or Func<Drawable>, string[], a file path or XML text for layout/xml/anim,
        // a "@type/name" reference …) or null where the value is only the id.
        public void Register(int id, string type, string name, object value)
        {
            byId[id] = new Entry { Id = id, Type = type, Name = name, Value = value, Framework = framework };
            byName[Key(type, name)] = id;
        }

        // Names as the resource class spells them: Xamarin's PascalCase for the framework's (text1 → Text1, simple_list_item_1
        // → SimpleListItem1), aapt's '_' for '.' in the app's (Theme.App → Theme_App). The app's names are case-sensitive as
        // on Android (progressBar and progressbar are two ids); the framework's are matched in any case.
        string Key(string type, string name) => type + "/" + (framework ? Pascal(name).ToLowerInvariant() : name.Replace('.', '_'));
        internal static string Pascal(string name) =>
            string.Concat(name.Split('_', '.').Where(s => s.Length > 0).Select(s => char.ToUpperInvariant(s[0]) + s.Substring(1)));

        void RegisterClass(Type resourceClass)
        {
            if (resourceClass == null) return;
            foreach (var nested in resourceClass.GetNestedTypes())
                if (TypeNames.TryGetValue(nested.Name, out var type))
                    foreach (var f in nested.GetFields(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Static))
                        if (f.IsLiteral && f.FieldType == typeof(int))
                            Register((int)f.GetRawConstantValue(), type, framework ? char.ToLowerInvariant(f.Name[0]) + f.Name.Substring(1) : f.Name, null);
        }

        void Set(string type, string name, object value)
        {
            if (byName.TryGetValue(Key(type, name), out var id) && byId[id].Value == null) byId[id].Value = value;
        }

        void LoadValues(string file)
        {
            var root = global::System.Xml.Linq.XDocument.Load(file).Root;
            foreach (var e in root.Elements())
            {
                string name = (string)e.Attribute("name"), tag = e.Name.LocalName;
                if (name == null) continue;
                string type = tag == "item" ? (string)e.Attribute("type") : tag.EndsWith("array") ? "array" : tag;
                switch (tag)
                {
                    case "string": Set(type, name, Unescape(e.Value)); break;
                    case "color": Set(type, name, ColorValue(e.Value)); break;
                    case "integer": Set(type, name, int.TryParse(e.Value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var i) ? i : (object)e.Value.Trim()); break;
                    case "bool": Set(type, name, bool.TryParse(e.Value.Trim(), out var b) ? b : (object)e.Value.Trim()); break;
                    case "dimen": case "item": Set(type, name, e.Value.Trim() == "" ? null : e.Value.Trim()); break;
                    case "string-array": case "array": Set(type, name, e.Elements("item").Select(x => Unescape(x.Value)).ToArray()); break;
                    case "integer-array": Set(type, name, e.Elements("item").Select(x => int.Parse(x.Value.Trim(), CultureInfo.InvariantCulture)).ToArray()); break;
                    case "style":
                        var style = new Style { Name = name, Parent = (string)e.Attribute("parent") };
                        if (style.Parent == null && name.Contains(".")) style.Parent = name.Substring(0, name.LastIndexOf('.'));
                        foreach (var item in e.Elements("item")) style.Items[StyleKey((string)item.Attribute("name"))] = item.Value.Trim();
                        Set(type, name, style);
                        break;
                }
            }
        }

        // aapt's string rules: quotes keep the text as is, otherwise white space collapses; backslash escapes.
        static string Unescape(string s)
        {
            s = s.Trim();
            if (s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"') s = s.Substring(1, s.Length - 2);
            else s = global::System.Text.RegularExpressions.Regex.Replace(s, @"\s+", " ");
            var sb = new global::System.Text.StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 == s.Length) { sb.Append(s[i]); continue; }
                char c = s[++i];
                if (c == 'u' && i + 4 < s.Length) { sb.Append((char)Convert.ToInt32(s.Substring(i + 1, 4), 16)); i += 4; }
                else sb.Append(c == 'n' ? '\n' : c == 't' ? '\t' : c);
            }
            return sb.ToString();
        }

        static object ColorValue(string s)
        {
            s = s.Trim();
            if (!s.StartsWith("#")) return s;
            string h = s.Substring(1);
            if (h.Length == 3 || h.Length == 4) h = string.Concat(h.Select(c => new string(c, 2)));
            if (h.Length == 6) h = "ff" + h;
            return new Color((int)uint.Parse(h, NumberStyles.HexNumber, CultureInfo.InvariantCulture));
        }

        Entry TryFind(int id)
        {
            if (byId.TryGetValue(id, out var e)) return e;
            if (package != null && package != this && package.byId.TryGetValue(id, out e)) return e;
            return this != system && System.byId.TryGetValue(id, out e) ? e : null;
        }

        Entry Find(int id, params string[] types)
        {
            var e = TryFind(id) ?? throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
            if (types.Length > 0 && !types.Contains(e.Type))
                throw new NotFoundException("Resource ID #0x" + id.ToString("x") + " type " + e.Type + " is not valid");
            return e;
        }

        // The entry's value with "@type/name" references followed.
        object Value(Entry e)
        {
            object v = e.Value;
            for (int depth = 0; depth < 10 && v is string s && s.StartsWith("@") && s.Contains("/"); depth++)
            {
                int id = GetIdentifier(s, null, null);
                if (id == 0) break;
                v = Find(id).Value;
            }
            return v as string == "@null" ? null : v;
        }

        object Value(int id, params string[] types) => Value(Find(id, types));

        // "@[+][package:]type/name", "?[package:][attr/]name" or "name" with defType: the id, 0 if there is none.
        public virtual int GetIdentifier(string name, string defType, string defPackage)
        {
            if (string.IsNullOrEmpty(name)) return 0;
            bool attr = name.StartsWith("?");
            string n = name.TrimStart('@', '?', '+'), pkg = defPackage;
            int colon = n.IndexOf(':');
            if (colon >= 0) { pkg = n.Substring(0, colon); n = n.Substring(colon + 1); }
            if (!n.Contains("/")) { if (attr) defType = "attr"; if (defType == null) return 0; n = defType + "/" + n; }
            n = n.Replace("+id/", "id/");
            int slash = n.IndexOf('/');
            string type = n.Substring(0, slash), entry = n.Substring(slash + 1);
            var tables = pkg == "android" ? new[] { System } : new[] { this, package };
            foreach (var t in tables)
                if (t != null && t.byName.TryGetValue(t.Key(type, entry), out var id)) return id;
            return 0;
        }

        public virtual string GetResourceEntryName(int resid) => Find(resid).Name;
        public virtual string GetResourceTypeName(int resid) => Find(resid).Type;
        public virtual string GetResourceName(int resid) { var e = Find(resid); return (e.Framework ? "android" : Android.App.ContextImpl.Default.PackageName) + ":" + e.Type + "/" + e.Name; }

        // As Android's getText: a value of another type (a color, an integer…) comes back coerced to its string.
        public virtual string GetString(int id) => Value(Find(id)) is Color c ? "#" + c.ToArgb().ToString("x8") : Value(Find(id))?.ToString() ?? "";
        public virtual string GetString(int id, params Java.Lang.Object[] formatArgs) => JavaFormat(GetString(id), formatArgs);
        public virtual string GetText(int id) => GetString(id);
        public virtual ICharSequence GetTextFormatted(int id) => new Java.Lang.String(GetString(id));
        public virtual string[] GetStringArray(int id) => (string[])Value(id, "array");
        public virtual int[] GetIntArray(int id) => (int[])Value(id, "array");
        /// <summary>
        /// quantity is ignored and the resource's one stored value comes back as a string; plurals
        /// elements in values files are not loaded, so those give "" unless the host registers
        /// them, whereas Android picks the form by the locale's plural rules.
        /// </summary>
        public virtual string GetQuantityString(int id, int quantity) => GetString(id);
        public virtual string GetQuantityString(int id, int quantity, params Java.Lang.Object[] formatArgs) => GetString(id, formatArgs);

        public virtual bool GetBoolean(int id) => Convert.ToBoolean(Value(id, "bool"), CultureInfo.InvariantCulture);
        public virtual int GetInteger(int id) => Convert.ToInt32(Value(id, "integer"), CultureInfo.InvariantCulture);
        public virtual float GetDimension(int id)
        {
            var v = Value(id, "dimen");
            if (v is string s) return TypedArray.ParseDimension(s, DisplayMetrics, out var f) ? f : throw new NotFoundException("Resource ID #0x" + id.ToString("x") + " is not a dimension: " + s);
            return Convert.ToSingle(v, CultureInfo.InvariantCulture);
        }
        public virtual int GetDimensionPixelOffset(int id) => (int)GetDimension(id);
        public virtual int GetDimensionPixelSize(int id)
        {
            float f = GetDimension(id);
            int res = (int)(f >= 0 ? f + 0.5f : f - 0.5f);
            return res != 0 || f == 0 ? res : f > 0 ? 1 : -1;
        }

        // A dimension as written in a layout or style ("16dp", "@dimen/x"), in pixels; null if it is none.
        internal float? Dimension(string s)
        {
            if (s == null) return null;
            if (s.StartsWith("@")) { int id = GetIdentifier(s, null, null); return id == 0 ? (float?)null : GetDimension(id); }
            return TypedArray.ParseDimension(s, DisplayMetrics, out var f) ? f : (float?)null;
        }

        public virtual Color GetColor(int id) => GetColor(id, null);
        public virtual Color GetColor(int id, Theme theme)
        {
            // theme is ignored. A color defined as a file under res/color is stored as its path,
            // so it reaches the default case and throws NotFoundException here, unlike Android,
            // which inflates it as a color state list.
            switch (Value(id, "color"))
            {
                case Color c: return c;
                case int i: return new Color(i);
                case ColorStateList l: return new Color(l.DefaultColor);
                default: throw new NotFoundException("Resource ID #0x" + id.ToString("x") + " is not a color");
            }
        }

        public virtual ColorStateList GetColorStateList(int id) => GetColorStateList(id, null);
        public virtual ColorStateList GetColorStateList(int id, Theme theme) => Value(id, "color") as ColorStateList ?? ColorStateList.ValueOf(GetColor(id, theme));

        public virtual Drawable GetDrawable(int id) => GetDrawable(id, null);
        public virtual Drawable GetDrawable(int id, Theme theme)
        {
            // theme is ignored here, unlike Android, which resolves theme attributes inside the
            // drawable against it.
            switch (Value(id, "drawable", "mipmap", "color"))
            {
                case Drawable d: return d;
                case Func<Drawable> make: return make();
                case Color c: return new ColorDrawable(c);
                default: throw new NotFoundException("Resource ID #0x" + id.ToString("x") + " has no drawable value");
            }
        }

        public virtual object GetValue(int id) => Value(Find(id));

        // A drawable XML: layer-list (with the items' ids), shape (solid color, corners, stroke), selector, color;
        // anything else is blank.
        Drawable XmlDrawable(global::System.Xml.Linq.XElement e)
        {
            string A(global::System.Xml.Linq.XElement x, string n) => x?.Attribute(global::System.Xml.Linq.XName.Get(n, AndroidNs))?.Value;
            int Argb(string v) => v == null ? 0 : v.StartsWith("#") ? ((Color)ColorValue(v)).ToArgb() : GetColor(GetIdentifier(v, "color", null)).ToArgb();
            Drawable Item(global::System.Xml.Linq.XElement item) =>
                A(item, "drawable") is string d ? (d.StartsWith("#") ? new ColorDrawable((Color)ColorValue(d)) : GetDrawable(GetIdentifier(d, "drawable", null)))
                : item.Elements().FirstOrDefault() is global::System.Xml.Linq.XElement child ? XmlDrawable(child) : new ColorDrawable(Android.Graphics.Color.Transparent);
            switch (e.Name.LocalName)
            {
                case "layer-list":
                    var items = e.Elements().Where(x => x.Name.LocalName == "item").ToList();
                    var layers = new LayerDrawable(items.Select(Item).ToArray());
                    for (int i = 0; i < items.Count; i++) if (A(items[i], "id") is string id) layers.SetId(i, GetIdentifier(id, "id", null));
                    return layers;
                case "shape":
                    var g = new GradientDrawable();
                    var solid = e.Elements().FirstOrDefault(x => x.Name.LocalName == "solid");
                    var corners = e.Elements().FirstOrDefault(x => x.Name.LocalName == "corners");
                    var stroke = e.Elements().FirstOrDefault(x => x.Name.LocalName == "stroke");
                    if (solid != null) g.SetColor(Argb(A(solid, "color")));
                    if (Dimension(A(corners, "radius")) is float r) g.SetCornerRadius(r);
                    if (stroke != null) g.SetStroke((int)(Dimension(A(stroke, "width")) ?? 0), Argb(A(stroke, "color")));
                    return g;
                case "selector":
                    var list = new StateListDrawable();
                    foreach (var item in e.Elements().Where(x => x.Name.LocalName == "item"))
                        list.AddState(item.Attributes().Where(a => a.Name.NamespaceName == AndroidNs && a.Name.LocalName.StartsWith("state_"))
                            .Select(a => GetIdentifier("android:attr/" + a.Name.LocalName, null, null) * (a.Value == "true" ? 1 : -1)).Where(x => x != 0).ToArray(), Item(item));
                    return list;
                case "color": return new ColorDrawable(new Color(Argb(A(e, "color"))));
                default: return new ColorDrawable(Android.Graphics.Color.Transparent);
            }
        }

        public virtual void GetValue(int id, TypedValue outValue, bool resolveRefs)
        {
            var e = Find(id);
            // resolveRefs is ignored: references are always followed to the final value, where
            // Android with false reports TypeReference.
            var v = Value(e);
            if (e.Type == "dimen" && v is string s && TypedArray.ParseDimension(s, DisplayMetrics, out var f)) v = f;
            outValue.ResourceId = id;
            Fill(v, outValue);
        }

        // The XML of a layout, xml or anim resource (registered as a file path or as XML text).
        internal global::System.Xml.Linq.XElement Xml(int id, params string[] types)
        {
            string v = Value(id, types) as string ?? throw new NotFoundException("Resource ID #0x" + id.ToString("x") + " has no XML");
            lock (xmlCache)
            {
                if (!xmlCache.TryGetValue(v, out var x))
                    xmlCache[v] = x = (v.TrimStart().StartsWith("<") ? global::System.Xml.Linq.XDocument.Parse(v, global::System.Xml.Linq.LoadOptions.SetLineInfo)
                        : global::System.Xml.Linq.XDocument.Load(v, global::System.Xml.Linq.LoadOptions.SetLineInfo)).Root;
                return x;
            }
        }

        public virtual global::System.Xml.XmlReader GetLayout(int id) => Xml(id, "layout").CreateReader();
        public virtual global::System.Xml.XmlReader GetXml(int id) => Xml(id, "xml").CreateReader();
        public virtual global::System.Xml.XmlReader GetAnimation(int id) => Xml(id, "anim", "animator").CreateReader();

        // Attributes by key: "android:Name" (Xamarin's name) for the framework's, the plain name for the app's.
        internal string AttrKey(int attr)
        {
            var e = TryFind(attr);
            return e == null || e.Type != "attr" ? null : e.Framework ? "android:" + Pascal(e.Name) : e.Name;
        }

        internal static string StyleKey(string itemName) =>
            itemName.StartsWith("android:") ? "android:" + Pascal(itemName.Substring(8)) : itemName.Substring(itemName.IndexOf(':') + 1);

        internal int AttrId(string namespaceUri, string name) =>
            namespaceUri == AndroidNs ? GetIdentifier("android:attr/" + name, null, null) : namespaceUri == "" ? 0 : GetIdentifier("attr/" + name, null, null);

        // A style's item (following its parents), the raw value as written.
        internal bool StyleItem(int styleId, string key, out string value)
        {
            value = null;
            for (int depth = 0; depth < 20 && key != null && TryFind(styleId)?.Value is Style s; depth++)
            {
                if (s.Items.TryGetValue(key, out value)) return true;
                if (string.IsNullOrEmpty(s.Parent)) break;
                styleId = GetIdentifier(s.Parent.StartsWith("@") ? s.Parent : (s.Parent.StartsWith("android:") ? "@" : "@style/") + s.Parent, "style", null);
            }
            return false;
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
                    // A dimension in pixels, encoded as a complex value with unit px and radix 16p7 (mantissa = value * 128).
                    outValue.Type = TypedValue.TypeDimension;
                    outValue.Data = (((int)global::System.Math.Round(f * 128)) << TypedValue.ComplexMantissaShift) | (1 << TypedValue.ComplexRadixShift) | ((int)ComplexUnitType.Px);
                    break;
                default: outValue.Type = TypedValue.TypeString; outValue.String = new Java.Lang.String(value.ToString()); break;
            }
        }

        public virtual global::System.IO.Stream OpenRawResource(int id)
        {
            var v = Value(id, "raw");
            if (v is byte[] bytes) return new MemoryStream(bytes, false);
            if (v is string path) return File.OpenRead(path);
            throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
        }

        public virtual TypedArray ObtainAttributes(IAttributeSet set, int[] attrs) => TypedArray.From(this, set, attrs);
        public virtual TypedArray ObtainTypedArray(int id) => new TypedArray(this, (Value(id, "array") as global::System.Collections.IEnumerable)?.Cast<object>().ToArray() ?? new object[0]);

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

            /// <summary>
            /// force is ignored: each style applied later takes precedence over earlier ones,
            /// because TryGetAttribute searches the styles from last to first, whereas Android with
            /// force false keeps the values the theme already has.
            /// </summary>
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
                if (!TryGetAttribute(resid, out var value)) return false;
                outValue.ResourceId = 0;
                int id = value is string s && s.StartsWith("@") ? resources.GetIdentifier(s, null, null) : 0;
                if (id != 0)
                {
                    outValue.ResourceId = id;
                    if (!resolveRefs) { outValue.Type = TypedValue.TypeReference; outValue.Data = id; return true; }
                    resources.GetValue(id, outValue, true);
                    return true;
                }
                Fill(value, outValue);
                return true;
            }

            // The theme's value of an attribute: one set by SetAttribute, else the item of the last applied style that has it;
            // "?attr" values are followed.
            internal bool TryGetAttribute(int attr, out object value)
            {
                value = null;
                for (int depth = 0; depth < 10; depth++)
                {
                    if (!attributes.TryGetValue(attr, out value))
                    {
                        string key = resources.AttrKey(attr), s = null;
                        if (key == null || !Enumerable.Range(0, styles.Count).Any(i => resources.StyleItem(styles[styles.Count - 1 - i], key, out s))) return false;
                        value = s;
                    }
                    if (!(value is string r && r.StartsWith("?"))) return true;
                    attr = resources.GetIdentifier(r, "attr", null);
                }
                return false;
            }

            object Resolve(object value) =>
                value is string s && s.StartsWith("?") ? (TryGetAttribute(resources.GetIdentifier(s, "attr", null), out var v) ? v : null) : value;

            public TypedArray ObtainStyledAttributes(int[] attrs) => ObtainStyledAttributes(null, attrs, 0, 0);
            public TypedArray ObtainStyledAttributes(int resid, int[] attrs) => ObtainStyledAttributes(null, attrs, 0, resid);

            // As Android: a value from the XML, else from its style="@style/…", else from the default style (the theme's
            // defStyleAttr, or defStyleRes), else from the theme. Indexes follow `attrs`.
            public TypedArray ObtainStyledAttributes(IAttributeSet set, int[] attrs, int defStyleAttr, int defStyleRes)
            {
                int xmlStyle = set?.StyleAttribute ?? 0, defStyle = 0;
                if (defStyleAttr != 0 && TryGetAttribute(defStyleAttr, out var ds))
                    defStyle = ds is int i ? i : ds is string r ? resources.GetIdentifier(r, "style", null) : 0;
                if (defStyle == 0) defStyle = defStyleRes;
                var values = new object[attrs.Length];
                for (int a = 0; a < attrs.Length; a++)
                {
                    object v = null;
                    for (int j = 0; set != null && j < set.AttributeCount && v == null; j++)
                        if (set.GetAttributeNameResource(j) == attrs[a]) v = set.GetAttributeValue(j);
                    string key = resources.AttrKey(attrs[a]), s;
                    if (v == null && xmlStyle != 0 && resources.StyleItem(xmlStyle, key, out s)) v = s;
                    if (v == null && defStyle != 0 && resources.StyleItem(defStyle, key, out s)) v = s;
                    if (v == null) TryGetAttribute(attrs[a], out v);
                    values[a] = Resolve(v);
                }
                return new TypedArray(resources, values);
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
            if (v is Color c) return new ColorDrawable(c);
            if (v is string s2 && s2.StartsWith("#")) return new ColorDrawable(Color.ParseColor(s2));
            return v as Drawable;
        }

        public bool GetValue(int index, TypedValue outValue)
        {
            if (!HasValue(index)) return false;
            Resources.Fill(Resolve(index), outValue);
            return true;
        }

        /// <summary>
        /// A no-op: the array stays usable after Recycle, whereas Android throws on calls to a
        /// recycled TypedArray.
        /// </summary>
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

        /// <summary>
        /// Android's SetToDefaults leaves most fields undefined (zero) and the locale null; here
        /// they describe a fixed normal-size, long, portrait, day-mode screen of 360 by 640 dp at
        /// 480 dpi in the default locale.
        /// </summary>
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
        string root;
        public AssetManager() { }
        public AssetManager(string rootDirectory) { RootDirectory = rootDirectory; }

        // The directory that holds the app's assets (by default the package's, see Resources.LoadPackage).
        public string RootDirectory { get => root ?? DefaultRoot; set => root = value; }
        internal static string DefaultRoot = global::System.IO.Path.Combine(AppContext.BaseDirectory, "Assets");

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
