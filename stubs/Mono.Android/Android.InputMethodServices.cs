// Stand-in for Xamarin.Android (Mono.Android): Android.InputMethodServices. Plain: Keyboard reads its <Keyboard>/<Row>/<Key>
// XML from the resources and lays the keys out as Android does (sizes in px, dp or % of the screen width); keys keep their
// pressed/on state; KeyboardView holds a keyboard and its listener and draws nothing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Java.Lang;

namespace Android.InputMethodServices
{
    public class Keyboard : Java.Lang.Object
    {
        public const int EdgeLeft = 1, EdgeRight = 2, EdgeTop = 4, EdgeBottom = 8;
        public const int KeycodeShift = -1, KeycodeModeChange = -2, KeycodeCancel = -3, KeycodeDone = -4, KeycodeDelete = -5, KeycodeAlt = -6;
        readonly List<Key> keys = new List<Key>();
        readonly List<Key> modifierKeys = new List<Key>();
        readonly int displayWidth;
        int totalWidth, totalHeight;
        bool shifted;

        public Keyboard(Context context, int xmlLayoutResId) : this(context, xmlLayoutResId, 0) { }
        public Keyboard(Context context, int xmlLayoutResId, int modeId)
        {
            var dm = context.Resources.DisplayMetrics;
            displayWidth = dm.WidthPixels;
            KeyWidth = displayWidth / 10; KeyHeight = KeyWidth;
            var root = Android.Views.Animations.AnimationUtils.ReadXml(context.Resources.GetValue(xmlLayoutResId));
            if (root == null) throw new Resources.NotFoundException("Resource ID #0x" + xmlLayoutResId.ToString("x") + " is not a keyboard");
            Load(context.Resources, root, modeId);
        }
        // A popup keyboard of the given characters, in rows of `columns` keys.
        public Keyboard(Context context, int layoutTemplateResId, ICharSequence characters, int columns, int horizontalPadding) : this(context, layoutTemplateResId)
        {
            keys.Clear(); modifierKeys.Clear();
            int x = 0, y = 0, column = 0;
            totalWidth = 0;
            var row = new Row(this) { DefaultHeight = KeyHeight, DefaultWidth = KeyWidth, DefaultHorizontalGap = HorizontalGap, VerticalGap = VerticalGap, RowEdgeFlags = EdgeTop | EdgeBottom };
            int maxColumns = columns == -1 ? int.MaxValue : columns;
            var text = characters?.ToString() ?? "";
            foreach (char c in text)
            {
                if (column >= maxColumns || x + KeyWidth + horizontalPadding > displayWidth) { x = 0; y += VerticalGap + KeyHeight; column = 0; }
                var key = new Key(row) { X = x, Y = y, Label = new Java.Lang.String(c.ToString()), Codes = new[] { (int)c } };
                column++;
                x += key.Width + key.Gap;
                keys.Add(key);
                totalWidth = System.Math.Max(totalWidth, x);
            }
            totalHeight = y + KeyHeight;
        }
        protected Keyboard(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        static string Attr(XElement e, string name) => e.Attributes().FirstOrDefault(a => a.Name.LocalName == name)?.Value;

        internal static int Dimension(Resources res, string value, int baseSize, int def)
        {
            if (string.IsNullOrEmpty(value)) return def;
            value = value.Trim();
            if (value.StartsWith("@"))
            {
                int id = res.GetIdentifier(value, "dimen", null);
                if (id != 0) return res.GetDimensionPixelOffset(id);
                return def;
            }
            float Num(string s) => float.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
            var dm = res.DisplayMetrics;
            if (value.EndsWith("%p")) return (int)System.Math.Round(baseSize * Num(value.Substring(0, value.Length - 2)) / 100f);
            if (value.EndsWith("%")) return (int)System.Math.Round(baseSize * Num(value.Substring(0, value.Length - 1)) / 100f);
            if (value.EndsWith("dip")) return (int)System.Math.Round(Num(value.Substring(0, value.Length - 3)) * dm.Density);
            if (value.EndsWith("dp")) return (int)System.Math.Round(Num(value.Substring(0, value.Length - 2)) * dm.Density);
            if (value.EndsWith("sp")) return (int)System.Math.Round(Num(value.Substring(0, value.Length - 2)) * dm.ScaledDensity);
            if (value.EndsWith("px")) return (int)System.Math.Round(Num(value.Substring(0, value.Length - 2)));
            return float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var f) ? (int)f : def;
        }

        void Load(Resources res, XElement root, int modeId)
        {
            KeyWidth = Dimension(res, Attr(root, "keyWidth"), displayWidth, displayWidth / 10);
            // Heights given as a percentage are scaled against the screen width here, because
            // every call passes displayWidth as the base, also for rows and keys. Android's
            // Keyboard scales key heights against the screen height instead.
            KeyHeight = Dimension(res, Attr(root, "keyHeight"), displayWidth, 50);
            HorizontalGap = Dimension(res, Attr(root, "horizontalGap"), displayWidth, 0);
            VerticalGap = Dimension(res, Attr(root, "verticalGap"), displayWidth, 0);
            int y = 0;
            foreach (var rowEl in root.Elements().Where(e => e.Name.LocalName == "Row"))
            {
                var row = new Row(this)
                {
                    DefaultWidth = Dimension(res, Attr(rowEl, "keyWidth"), displayWidth, KeyWidth),
                    DefaultHeight = Dimension(res, Attr(rowEl, "keyHeight"), displayWidth, KeyHeight),
                    DefaultHorizontalGap = Dimension(res, Attr(rowEl, "horizontalGap"), displayWidth, HorizontalGap),
                    VerticalGap = Dimension(res, Attr(rowEl, "verticalGap"), displayWidth, VerticalGap),
                    RowEdgeFlags = EdgeFlags(Attr(rowEl, "rowEdgeFlags")),
                    Mode = int.TryParse(Attr(rowEl, "keyboardMode"), out var m) ? m : 0,
                };
                if (row.Mode != 0 && row.Mode != modeId) continue;
                int x = 0;
                foreach (var keyEl in rowEl.Elements().Where(e => e.Name.LocalName == "Key"))
                {
                    var key = new Key(res, row, x, y, keyEl);
                    keys.Add(key);
                    if (key.Codes.Count > 0 && key.Codes[0] == KeycodeShift) { ShiftKey = key; ShiftKeyIndex = keys.Count - 1; modifierKeys.Add(key); }
                    else if (key.Codes.Count > 0 && key.Codes[0] == KeycodeAlt) modifierKeys.Add(key);
                    x += key.Gap + key.Width;
                    if (x > totalWidth) totalWidth = x;
                }
                y += row.DefaultHeight + row.VerticalGap;
            }
            totalHeight = System.Math.Max(0, y - VerticalGap);
        }

        internal static int EdgeFlags(string value)
        {
            int flags = 0;
            foreach (var part in (value ?? "").Split('|'))
                switch (part.Trim()) { case "left": flags |= EdgeLeft; break; case "right": flags |= EdgeRight; break; case "top": flags |= EdgeTop; break; case "bottom": flags |= EdgeBottom; break; }
            return flags;
        }

        protected int HorizontalGap { get; set; }
        protected int VerticalGap { get; set; }
        protected int KeyHeight { get; set; }
        protected int KeyWidth { get; set; }
        public IList<Key> Keys => keys;
        public IList<Key> ModifierKeys => modifierKeys;
        public int Height => totalHeight;
        public int MinWidth => totalWidth;
        public bool IsShifted => shifted;
        public int ShiftKeyIndex { get; private set; } = -1;
        Key ShiftKey;
        public virtual bool SetShifted(bool shiftState)
        {
            if (ShiftKey != null) ShiftKey.On = shiftState;
            if (shifted == shiftState) return false;
            shifted = shiftState;
            return true;
        }
        // Indices of the keys near the point (within 1.4 key widths of a key's centre, or touching it).
        public virtual int[] GetNearestKeys(int x, int y)
        {
            // Android answers this from a grid of cells built in advance and returns the keys
            // listed for the cell that holds the point. This stub measures from the point itself
            // on every call, so the lists can differ from Android's.
            if (x < 0 || x >= MinWidth || y < 0 || y >= Height) return new int[0];
            int proximity = (int)(KeyWidth * 1.4f);
            int threshold = proximity * proximity;
            var result = new List<int>();
            for (int i = 0; i < keys.Count; i++)
            {
                var k = keys[i];
                if (k.SquaredDistanceFrom(x, y) < threshold || k.IsInside(x, y)) result.Add(i);
            }
            return result.ToArray();
        }

        public class Row : Java.Lang.Object
        {
            public Row(Keyboard parent) { Parent = parent; }
            /// <summary>
            /// The parser is ignored, so every default of such a row stays zero or false. Android's
            /// Row reads keyWidth, keyHeight, the gaps, the edge flags and the mode from it.
            /// </summary>
            public Row(Resources res, Keyboard parent, System.Xml.XmlReader parser) : this(parent) { }
            internal Keyboard Parent { get; }
            public int DefaultWidth { get; set; }
            public int DefaultHeight { get; set; }
            public int DefaultHorizontalGap { get; set; }
            public int VerticalGap { get; set; }
            public int RowEdgeFlags { get; set; }
            public int Mode { get; set; }
        }

        public class Key : Java.Lang.Object
        {
            // android.R.attr.state_checkable / state_checked / state_pressed.
            const int Checkable = 16842911, CheckedState = 16842912, PressedState = 16842919;
            static readonly int[] NormalOn = { Checkable, CheckedState }, PressedOn = { PressedState, Checkable, CheckedState },
                NormalOff = { Checkable }, PressedOff = { PressedState, Checkable }, Normal = new int[0], PressedOnly = { PressedState };
            readonly Keyboard keyboard;
            public Key(Row parent)
            {
                keyboard = parent.Parent;
                Height = parent.DefaultHeight; Width = parent.DefaultWidth; Gap = parent.DefaultHorizontalGap; EdgeFlags = parent.RowEdgeFlags;
            }
            internal Key(Resources res, Row parent, int x, int y, XElement e) : this(parent)
            {
                X = x; Y = y;
                int baseSize = parent.Parent.displayWidth;
                Width = Dimension(res, Attr(e, "keyWidth"), baseSize, parent.DefaultWidth);
                Height = Dimension(res, Attr(e, "keyHeight"), baseSize, parent.DefaultHeight);
                Gap = Dimension(res, Attr(e, "horizontalGap"), baseSize, parent.DefaultHorizontalGap);
                X += Gap;
                var codes = Attr(e, "codes");
                var label = Attr(e, "keyLabel");
                if (label != null) Label = new Java.Lang.String(ResolveString(res, label));
                if (!string.IsNullOrEmpty(codes))
                {
                    if (int.TryParse(codes.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var single)) Codes = new[] { single };
                    else if (codes.Contains(",")) Codes = codes.Split(',').Select(s => int.Parse(s.Trim(), CultureInfo.InvariantCulture)).ToArray();
                    else Codes = codes.Select(ch => (int)ch).ToArray();
                }
                else if (Label != null && Label.Length() > 0) Codes = new[] { (int)Label.CharAt(0) };
                var icon = Attr(e, "keyIcon");
                if (icon != null) { int id = res.GetIdentifier(icon, "drawable", null); if (id != 0) { Icon = res.GetDrawable(id); Icon.SetBounds(0, 0, System.Math.Max(0, Icon.IntrinsicWidth), System.Math.Max(0, Icon.IntrinsicHeight)); } }
                var output = Attr(e, "keyOutputText");
                if (output != null) Text = new Java.Lang.String(ResolveString(res, output));
                var popupChars = Attr(e, "popupCharacters");
                if (popupChars != null) PopupCharacters = new Java.Lang.String(ResolveString(res, popupChars));
                var popup = Attr(e, "popupKeyboard");
                if (popup != null) PopupResId = res.GetIdentifier(popup, "xml", null);
                Repeatable = Attr(e, "isRepeatable") == "true";
                Modifier = Attr(e, "isModifier") == "true";
                Sticky = Attr(e, "isSticky") == "true";
                var edges = Attr(e, "keyEdgeFlags");
                if (edges != null) EdgeFlags |= Keyboard.EdgeFlags(edges);
            }
            static string ResolveString(Resources res, string value)
            {
                if (!value.StartsWith("@")) return value.Replace("\\'", "'").Replace("\\\"", "\"");
                int id = res.GetIdentifier(value, "string", null);
                return id != 0 ? res.GetString(id) : value;
            }
            protected Key(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
            public IList<int> Codes { get; set; } = new int[0];
            public ICharSequence Label { get; set; }
            public ICharSequence Text { get; set; }
            public Drawable Icon { get; set; }
            public Drawable IconPreview { get; set; }
            public ICharSequence PopupCharacters { get; set; }
            public int PopupResId { get; set; }
            public int X { get; set; }
            public int Y { get; set; }
            public int Width { get; set; }
            public int Height { get; set; }
            public int Gap { get; set; }
            public int EdgeFlags { get; set; }
            public bool Sticky { get; set; }
            public bool Modifier { get; set; }
            public bool Repeatable { get; set; }
            public bool On { get; set; }
            public bool Pressed { get; set; }
            public virtual void OnPressed() { Pressed = !Pressed; }
            public virtual void OnReleased(bool inside) { Pressed = !Pressed; if (Sticky && inside) On = !On; }
            public virtual bool IsInside(int x, int y)
            {
                bool left = (EdgeFlags & EdgeLeft) > 0, right = (EdgeFlags & EdgeRight) > 0, top = (EdgeFlags & EdgeTop) > 0, bottom = (EdgeFlags & EdgeBottom) > 0;
                return (x >= X || (left && x <= X + Width)) && (x < X + Width || (right && x >= X)) && (y >= Y || (top && y <= Y + Height)) && (y < Y + Height || (bottom && y >= Y));
            }
            public virtual int SquaredDistanceFrom(int x, int y) { int xDist = X + Width / 2 - x, yDist = Y + Height / 2 - y; return xDist * xDist + yDist * yDist; }
            public virtual int[] GetCurrentDrawableState()
            {
                if (On) return Pressed ? PressedOn : NormalOn;
                if (Sticky) return Pressed ? PressedOff : NormalOff;
                return Pressed ? PressedOnly : Normal;
            }
        }
    }

    public class KeyboardView : View
    {
        Keyboard keyboard;
        IOnKeyboardActionListener listener;
        public KeyboardView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public KeyboardView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public KeyboardView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        protected KeyboardView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public virtual Keyboard Keyboard { get => keyboard; set { keyboard = value; RequestLayout(); InvalidateAllKeys(); } }
        public virtual IOnKeyboardActionListener OnKeyboardActionListener { get => listener; set => listener = value; }
        public virtual bool PreviewEnabled { get; set; } = true;
        public virtual bool ProximityCorrectionEnabled { get; set; }
        public virtual bool IsShifted => keyboard?.IsShifted ?? false;
        public virtual bool SetShifted(bool shifted) { if (keyboard != null && keyboard.SetShifted(shifted)) { InvalidateAllKeys(); return true; } return false; }
        public virtual void InvalidateAllKeys() => Invalidate();
        /// <summary>
        /// Redraws the whole view, while Android redraws only that key's area.
        /// </summary>
        public virtual void InvalidateKey(int keyIndex) => Invalidate();
        public virtual void Closing() { }
        /// <summary>
        /// This always returns false, since this stub never opens a popup keyboard. Android returns
        /// true after it dismisses a popup that is showing.
        /// </summary>
        public virtual bool HandleBack() => false;
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            if (keyboard == null) { SetMeasuredDimension(PaddingLeft + PaddingRight, PaddingTop + PaddingBottom); return; }
            int width = keyboard.MinWidth + PaddingLeft + PaddingRight;
            if (MeasureSpec.GetSize(widthMeasureSpec) < width + 10) width = MeasureSpec.GetSize(widthMeasureSpec);
            SetMeasuredDimension(width, keyboard.Height + PaddingTop + PaddingBottom);
        }
        // A tap on a key sends its codes (or its text) to the listener.
        public override bool OnTouchEvent(MotionEvent me)
        {
            if (keyboard == null || listener == null) return true;
            int x = (int)me.GetX() - PaddingLeft, y = (int)me.GetY() - PaddingTop;
            var key = keyboard.Keys.FirstOrDefault(k => k.IsInside(x, y));
            if (key == null) return true;
            var code = key.Codes.Count > 0 ? (Keycode)key.Codes[0] : Keycode.Unknown;
            // Only a single Down and Up on the key under the pointer are handled. There is no key
            // repeat, no long-press popup, no swipe detection (the Swipe methods are never
            // called), no proximity correction and no key preview, all of which Android's
            // KeyboardView provides.
            switch (me.ActionMasked)
            {
                case MotionEventActions.Down: key.OnPressed(); listener.OnPress(code); break;
                case MotionEventActions.Up:
                    key.OnReleased(true);
                    if (key.Text != null) listener.OnText(key.Text);
                    else listener.OnKey(code, key.Codes.Select(c => (Keycode)c).ToArray());
                    listener.OnRelease(code);
                    break;
            }
            return true;
        }

        public interface IOnKeyboardActionListener : IJavaObject, IDisposable
        {
            void OnKey([GeneratedEnum] Keycode primaryCode, [GeneratedEnum] Keycode[] keyCodes);
            void OnPress([GeneratedEnum] Keycode primaryCode);
            void OnRelease([GeneratedEnum] Keycode primaryCode);
            void OnText(ICharSequence text);
            void SwipeDown();
            void SwipeLeft();
            void SwipeRight();
            void SwipeUp();
        }
    }
}
