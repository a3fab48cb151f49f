// Stand-in for Xamarin.Android (Mono.Android): Android.Views — the layout inflater's XML part (android's LayoutInflater /
// PhoneLayoutInflater and the XML attribute set): builds the views of a layout registered in Resources, each created by
// its class name with its (Context, IAttributeSet) constructor, with its id, the common attributes and layout params.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Util;
using Android.Widget;

namespace Android.Views
{
    public partial class LayoutInflater
    {
        static readonly Dictionary<string, Type> viewTypes = new Dictionary<string, Type>();

        public virtual View Inflate(int resource, ViewGroup root, bool attachToRoot) => Inflate(Context.Resources.Xml(resource, "layout"), root, attachToRoot);
        public virtual View Inflate(XmlReader parser, ViewGroup root, bool attachToRoot) => Inflate(XDocument.Load(parser, LoadOptions.SetLineInfo).Root, root, attachToRoot);

        View Inflate(XElement xml, ViewGroup root, bool attachToRoot)
        {
            if (xml.Name.LocalName == "merge")
            {
                if (root == null || !attachToRoot) throw new InflateException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
                InflateChildren(xml, root, false);
                return root;
            }
            var attrs = new XmlAttributeSet(xml, Context.Resources);
            var view = CreateView(root, xml, attrs);
            ViewGroup.LayoutParams lp = root == null ? null : LayoutParams(root, attrs);
            if (lp != null && !attachToRoot) view.LayoutParameters = lp;
            InflateChildren(xml, view, true);
            if (root == null || !attachToRoot) return view;
            root.AddView(view, lp);
            return root;
        }

        // The child elements into the parent view, then the parent's OnFinishInflate (as rInflate does).
        void InflateChildren(XElement xml, View parent, bool finishInflate)
        {
            foreach (var child in xml.Elements())
            {
                string tag = child.Name.LocalName;
                // The requestFocus and tag children are dropped. On Android, requestFocus makes
                // the parent request focus, and tag sets a keyed tag on the parent.
                if (tag == "requestFocus" || tag == "tag") continue;
                var group = parent as ViewGroup ?? throw new InflateException(Position(child) + ": " + parent.GetType().FullName + " cannot have children");
                if (tag == "merge") throw new InflateException("<merge /> must be the root element");
                if (tag == "include") { Include(child, group); continue; }
                var attrs = new XmlAttributeSet(child, Context.Resources);
                var view = CreateView(group, child, attrs);
                var lp = LayoutParams(group, attrs);
                InflateChildren(child, view, true);
                group.AddView(view, lp);
            }
            if (finishInflate) parent.DispatchFinishInflate();
        }

        // <include layout="@layout/x">: the included layout's root (or its <merge> children) in the parent; the include's
        // id, visibility and layout params (when it sets both layout_width and layout_height) win.
        void Include(XElement include, ViewGroup parent)
        {
            var includeAttrs = new XmlAttributeSet(include, Context.Resources);
            int layout = includeAttrs.GetAttributeResourceValue(null, "layout", 0);
            if (layout == 0) throw new InflateException(Position(include) + ": You must specify a valid layout reference. The layout ID " + includeAttrs.GetAttributeValue(null, "layout") + " is not valid.");
            var xml = Context.Resources.Xml(layout, "layout");
            if (xml.Name.LocalName == "merge") { InflateChildren(xml, parent, false); return; }
            var attrs = new XmlAttributeSet(xml, Context.Resources);
            var view = CreateView(parent, xml, attrs);
            bool sized = includeAttrs.GetAttributeValue(Resources.AndroidNs, "layout_width") != null && includeAttrs.GetAttributeValue(Resources.AndroidNs, "layout_height") != null;
            var lp = LayoutParams(parent, sized ? includeAttrs : attrs);
            InflateChildren(xml, view, true);
            ApplyAttributes(view, new XmlAttributeSet(new XElement(include.Name, include.Attributes().Where(a => a.Name.LocalName == "id" || a.Name.LocalName == "visibility")), Context.Resources));
            parent.AddView(view, lp);
        }

        View CreateView(ViewGroup parent, XElement xml, XmlAttributeSet attrs)
        {
            string name = xml.Name.LocalName == "view" ? (string)xml.Attribute("class") : xml.Name.LocalName;
            View view = Factory2?.OnCreateView(parent, name, Context, attrs) ?? Factory?.OnCreateView(name, Context, attrs);
            if (view == null)
            {
                var type = ViewType(name) ?? throw new InflateException(Position(xml) + ": Error inflating class " + name + ": no such view class");
                var ctor = type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) })
                    ?? throw new InflateException(Position(xml) + ": Error inflating class " + name + ": no constructor " + type.Name + "(Context, IAttributeSet)");
                try { view = (View)ctor.Invoke(new object[] { Context, attrs }); }
                catch (TargetInvocationException e)
                {
                    var inner = e.InnerException;
                    throw new InflateException(Position(xml) + ": Error inflating class " + name + ": " + (inner is InflateException ? inner.Message : inner.ToString()), inner as Java.Lang.Throwable);
                }
            }
            ApplyAttributes(view, attrs);
            return view;
        }

        // The attributes the stand-in views' constructors don't read: id, visibility, enabled, text, hint, singleLine, imeOptions, orientation, checked.
        void ApplyAttributes(View view, XmlAttributeSet attrs)
        {
            var res = Context.Resources;
            string Get(string n) => attrs.GetAttributeValue(Resources.AndroidNs, n);
            string Text(string v) => v != null && v.StartsWith("@") && v.Contains("/") ? res.GetString(res.GetIdentifier(v, "string", null)) : v;
            bool? Bool(string v) => v == null ? (bool?)null : v.StartsWith("@") ? res.GetBoolean(res.GetIdentifier(v, "bool", null)) : v == "true";
            if (Get("id") is string id)
            {
                int value = res.GetIdentifier(id, "id", null);
                view.Id = value != 0 ? value : throw new InflateException(Position(attrs.Element) + ": no resource id for " + id);
            }
            switch (Get("visibility"))
            {
                case "invisible": case "1": view.Visibility = ViewStates.Invisible; break;
                case "gone": case "2": view.Visibility = ViewStates.Gone; break;
            }
            if (Bool(Get("enabled")) is bool enabled) view.Enabled = enabled;
            if (view is TextView tv)
            {
                if (Get("text") is string text) tv.Text = Text(text);
                if (Get("hint") is string hint) tv.Hint = Text(hint);
                if (Bool(Get("singleLine")) == true) tv.SetSingleLine(true);
                // Only the first token before '|' is read, and only when it names an ImeAction, so
                // flags such as flagNoExtractUi are lost. Example: "actionDone|flagNoExtractUi"
                // gives Done alone, where Android combines the action with the flag.
                if (Enum.TryParse(Resources.Pascal(Get("imeOptions")?.Split('|')[0].Replace("action", "") ?? ""), out Android.Views.InputMethods.ImeAction ime)) tv.ImeOptions = ime;
            }
            if (view is LinearLayout ll && Get("orientation") is string o) ll.Orientation = o == "vertical" || o == "1" ? Android.Widget.Orientation.Vertical : Android.Widget.Orientation.Horizontal;
            if (view is ICheckable c && Bool(Get("checked")) is bool isChecked) c.Checked = isChecked;
            if (view is ViewGroup g && Bool(Get("animateLayoutChanges")) == true) g.LayoutTransition = new Android.Animation.LayoutTransition();
        }

        // The parent's layout params for the child, with the sizes (wrap_content where not given), margins, weight and gravity.
        ViewGroup.LayoutParams LayoutParams(ViewGroup parent, XmlAttributeSet attrs)
        {
            var res = Context.Resources;
            string Get(string n) => attrs.GetAttributeValue(Resources.AndroidNs, n);
            // A missing size gives WrapContent, and so does a dimension that does not resolve.
            // Android throws when layout_width or layout_height is missing.
            int Size(string v) => v == null || v == "wrap_content" ? ViewGroup.LayoutParams.WrapContent
                : v == "match_parent" || v == "fill_parent" ? ViewGroup.LayoutParams.MatchParent : (int)(res.Dimension(v) ?? ViewGroup.LayoutParams.WrapContent);
            int Px(string n, int def) => res.Dimension(Get(n)) is float f ? (int)Math.Round(f) : def;
            GravityFlags? Gravity(string v) => v == null ? (GravityFlags?)null
                : v.Split('|').Aggregate((GravityFlags)0, (g, p) => g | (Enum.TryParse<GravityFlags>(Resources.Pascal(p.Trim()), true, out var flag) ? flag : 0));
            var lp = parent.GenerateLayoutParams(attrs);
            lp.Width = Size(Get("layout_width"));
            lp.Height = Size(Get("layout_height"));
            if (lp is ViewGroup.MarginLayoutParams m)
            {
                int all = Px("layout_margin", 0);
                m.SetMargins(Px("layout_marginStart", Px("layout_marginLeft", all)), Px("layout_marginTop", all),
                    Px("layout_marginEnd", Px("layout_marginRight", all)), Px("layout_marginBottom", all));
            }
            var gravity = Gravity(Get("layout_gravity"));
            if (lp is LinearLayout.LayoutParams l)
            {
                if (float.TryParse(Get("layout_weight"), NumberStyles.Float, CultureInfo.InvariantCulture, out var weight)) l.Weight = weight;
                if (gravity != null) l.Gravity = gravity.Value;
            }
            if (lp is FrameLayout.LayoutParams fl && gravity != null) fl.Gravity = gravity.Value;
            return lp;
        }

        static string Position(XElement xml) => "Binary XML file line #" + ((IXmlLineInfo)xml).LineNumber;

        // A tag's view class: a framework simple name (View, TextView, WebView…) in Android.Widget, Android.Webkit or
        // Android.Views; a Java class name (android.support.v7.widget.RecyclerView) as Xamarin names it
        // (Android.Support.V7.Widget.RecyclerView); or a C# full name; searched in the loaded assemblies and those they reference.
        static Type ViewType(string name)
        {
            lock (viewTypes)
            {
                if (viewTypes.TryGetValue(name, out var type)) return type;
                var parts = name.Split('.');
                // Simple names are searched only in Android.Widget, Android.Webkit and
                // Android.Views. Android's PhoneLayoutInflater also tries android.app.
                var names = parts.Length == 1 ? new[] { "Android.Widget." + name, "Android.Webkit." + name, "Android.Views." + name }
                    : new[] { name, string.Join(".", parts.Select((p, i) => i < parts.Length - 1 && p.Length > 0 ? char.ToUpperInvariant(p[0]) + p.Substring(1) : p)) };
                type = Search(names, AppDomain.CurrentDomain.GetAssemblies()) ?? Search(names, ReferencedAssemblies());
                if (type != null) viewTypes[name] = type;
                return type;
            }
        }

        static Type Search(string[] names, IEnumerable<Assembly> assemblies)
        {
            foreach (var a in assemblies)
                foreach (var n in names)
                    if (a.GetType(n, false) is Type t && typeof(View).IsAssignableFrom(t)) return t;
            return null;
        }

        static IEnumerable<Assembly> ReferencedAssemblies()
        {
            var seen = new HashSet<string>();
            var queue = new Queue<Assembly>(AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic));
            while (queue.Count > 0)
            {
                var a = queue.Dequeue();
                if (!seen.Add(a.GetName().Name)) continue;
                yield return a;
                foreach (var r in a.GetReferencedAssemblies())
                {
                    if (seen.Contains(r.Name) || r.Name.StartsWith("System") || r.Name.StartsWith("Microsoft") || r.Name == "netstandard" || r.Name == "mscorlib") continue;
                    Assembly loaded = null;
                    try { loaded = Assembly.Load(r); } catch (Exception) { }
                    if (loaded != null) queue.Enqueue(loaded);
                }
            }
        }
    }

    public class InflateException : Java.Lang.RuntimeException
    {
        public InflateException() { }
        public InflateException(string message) : base(message) { }
        public InflateException(string message, Java.Lang.Throwable cause) : base(message, cause) { }
    }

    // The attributes of a layout element (android's XmlBlock.Parser as an AttributeSet). Names are the local names;
    // GetAttributeNameResource answers the attribute's id (framework attributes in the android namespace, the app's
    // in res-auto or its own package namespace).
    internal sealed class XmlAttributeSet : Java.Lang.Object, IAttributeSet
    {
        readonly XAttribute[] attributes;
        readonly Resources resources;

        public XmlAttributeSet(XElement element, Resources resources)
        {
            Element = element;
            this.resources = resources;
            attributes = element.Attributes().Where(a => !a.IsNamespaceDeclaration).ToArray();
        }

        public XElement Element { get; }
        public int AttributeCount => attributes.Length;
        public string GetAttributeName(int index) => attributes[index].Name.LocalName;
        public string GetAttributeValue(int index) => attributes[index].Value;
        public int GetAttributeNameResource(int index) => resources.AttrId(attributes[index].Name.NamespaceName, attributes[index].Name.LocalName);
        public string GetAttributeValue(string namespaceUri, string name) => Element.Attribute(XName.Get(name, namespaceUri ?? ""))?.Value;

        int Reference(string value) => value != null && value.StartsWith("@") ? resources.GetIdentifier(value, null, null) : 0;

        public int GetAttributeResourceValue(string namespaceUri, string attribute, int defaultValue)
        {
            int id = Reference(GetAttributeValue(namespaceUri, attribute));
            return id != 0 ? id : defaultValue;
        }

        public int GetAttributeIntValue(string namespaceUri, string attribute, int defaultValue)
        {
            var v = GetAttributeValue(namespaceUri, attribute);
            if (v == null) return defaultValue;
            if (v.StartsWith("#")) return Android.Graphics.Color.ParseColor(v).ToArgb();
            if (v.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) return int.TryParse(v.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var h) ? h : defaultValue;
            return int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i) ? i : defaultValue;
        }

        public bool GetAttributeBooleanValue(string namespaceUri, string attribute, bool defaultValue)
        {
            var v = GetAttributeValue(namespaceUri, attribute);
            return v == null ? defaultValue : v == "true" || v == "1";
        }

        public float GetAttributeFloatValue(string namespaceUri, string attribute, float defaultValue) =>
            float.TryParse(GetAttributeValue(namespaceUri, attribute), NumberStyles.Float, CultureInfo.InvariantCulture, out var f) ? f : defaultValue;

        public string IdAttribute => GetAttributeValue(null, "id");
        public int IdAttributeResourceValue(int defaultValue) { int id = Reference(IdAttribute); return id != 0 ? id : defaultValue; }
        public string PositionDescription => "Binary XML file line #" + ((IXmlLineInfo)Element).LineNumber;
        public int StyleAttribute => Reference(GetAttributeValue(null, "style"));
    }
}
