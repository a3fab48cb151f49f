// Stand-in for Xamarin.Android (Mono.Android): Android.Widget. Plain: widgets keep their values; TextView keeps spanned
// text and raises the text watchers (TextChanged …) on every change, as Android does; the Checked setter raises
// CheckedChange; adapter views build one child per adapter item (headers and footers around them) when their children
// are read or laid out, and rebuild them when the adapter tells its observers; layouts measure and place children with
// plain rules (LinearLayout stacks, FrameLayout and RelativeLayout by gravity and rules); nothing is drawn. Toast.Show
// writes a line; PopupWindow keeps the list of popups that are showing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Java.Lang;

namespace Android.Widget
{
    public enum Orientation { Horizontal = 0, Vertical = 1 }
    public enum ChoiceMode { None = 0, Single = 1, Multiple = 2, MultipleModal = 3 }
    public enum ToastLength { Short = 0, Long = 1 }
    public enum ScrollState { Idle = 0, TouchScroll = 1, Fling = 2 }
    public enum StretchMode { NoStretch = 0, StretchSpacing = 1, StretchColumnWidth = 2, StretchSpacingUniform = 3 }
    public enum TranscriptMode { Disabled = 0, Normal = 1, AlwaysScroll = 2 }
    public enum ShowDividers { None = 0, Beginning = 1, Middle = 2, End = 4 }
    public enum LayoutRules
    {
        LeftOf = 0, RightOf = 1, Above = 2, Below = 3, AlignBaseline = 4, AlignLeft = 5, AlignTop = 6, AlignRight = 7, AlignBottom = 8,
        AlignParentLeft = 9, AlignParentTop = 10, AlignParentRight = 11, AlignParentBottom = 12, CenterInParent = 13, CenterHorizontal = 14,
        CenterVertical = 15, StartOf = 16, EndOf = 17, AlignStart = 18, AlignEnd = 19, AlignParentStart = 20, AlignParentEnd = 21,
    }

    public interface ICheckable : IJavaObject, IDisposable
    {
        bool Checked { get; set; }
        void Toggle();
    }

    // Gravity arithmetic shared by the layouts (android.view.Gravity.apply).
    internal static class GravityHelper
    {
        public static int Horizontal(GravityFlags g, int containerLeft, int containerRight, int width, int marginL, int marginR)
        {
            switch (g & GravityFlags.HorizontalGravityMask)
            {
                case GravityFlags.CenterHorizontal: return containerLeft + (containerRight - containerLeft - width) / 2 + marginL - marginR;
                case GravityFlags.Right: return containerRight - width - marginR;
                default: return containerLeft + marginL;
            }
        }
        public static int Vertical(GravityFlags g, int containerTop, int containerBottom, int height, int marginT, int marginB)
        {
            switch (g & GravityFlags.VerticalGravityMask)
            {
                case GravityFlags.CenterVertical: return containerTop + (containerBottom - containerTop - height) / 2 + marginT - marginB;
                case GravityFlags.Bottom: return containerBottom - height - marginB;
                default: return containerTop + marginT;
            }
        }
        public static GravityFlags Absolute(GravityFlags g)
        {
            // START / END mean LEFT / RIGHT for a left-to-right layout.
            if ((g & GravityFlags.RelativeLayoutDirection) != 0) g &= ~GravityFlags.RelativeLayoutDirection;
            return g;
        }
        public static void Margins(ViewGroup.LayoutParams lp, out int l, out int t, out int r, out int b)
        {
            var m = lp as ViewGroup.MarginLayoutParams;
            l = m?.LeftMargin ?? 0; t = m?.TopMargin ?? 0; r = m?.RightMargin ?? 0; b = m?.BottomMargin ?? 0;
        }
    }

    // ---------- Text ----------

    public class TextView : View
    {
        ICharSequence text = new Java.Lang.String("");
        ICharSequence hint, error;
        readonly List<ITextWatcher> listeners = new List<ITextWatcher>();
        ChangeWatcher changeWatcher;
        EventWatcher eventWatcher;
        IMovementMethod movement;
        ITransformationMethod transformation;
        IKeyListener keyListener;
        IInputFilter[] filters = new IInputFilter[0];
        ColorStateList textColor = ColorStateList.ValueOf(Color.Black), hintTextColor, linkTextColor;
        Layout layout;
        int layoutWidth = -1;
        Drawable[] compound = new Drawable[4];
        IOnEditorActionListener editorActionListener;

        public TextView(Context context) : this(context, null) { }
        public TextView(Context context, IAttributeSet attrs) : this(context, attrs, 0) { }
        public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs, defStyleAttr, 0) { }
        public TextView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { Init(); }
        protected TextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { Init(); }
        void Init()
        {
            Paint = new TextPaint(PaintFlags.AntiAlias) { TextSize = 14 * ScaledDensity, Density = Resources.DisplayMetrics.Density };
            if (DefaultEditable) { Focusable = true; FocusableInTouchMode = true; Clickable = true; LongClickable = true; }
            movement = DefaultMovementMethod;
            keyListener = DefaultEditable ? TextKeyListener.Instance : null;
            SetText(text, DefaultEditable ? BufferType.Editable : BufferType.Normal);
        }
        float ScaledDensity => Resources.DisplayMetrics.ScaledDensity;

        protected virtual bool DefaultEditable => false;
        protected virtual IMovementMethod DefaultMovementMethod => null;

        // Text
        public ICharSequence TextFormatted { get => text; set => SetText(value, BufferType.Normal); }
        public string Text { get => text?.ToString(); set => SetText(value == null ? null : (ICharSequence)new Java.Lang.String(value), BufferType.Normal); }
        public void SetText(ICharSequence text) => SetText(text, BufferType.Normal);
        public void SetText(string text) => Text = text;
        public void SetText(string text, BufferType type) => SetText(text == null ? null : (ICharSequence)new Java.Lang.String(text), type);
        public void SetText(int resid) => SetText(Context.Resources.GetTextFormatted(resid), BufferType.Normal);
        public void SetText(int resid, BufferType type) => SetText(Context.Resources.GetTextFormatted(resid), type);
        public void SetText(char[] text, int start, int len) => SetText((ICharSequence)new Java.Lang.String(new string(text, start, len)), BufferType.Normal);
        public virtual void SetText(ICharSequence text, BufferType type)
        {
            if (text == null) text = new Java.Lang.String("");
            foreach (var f in filters)
            {
                var o = f.FilterFormatted(text, 0, text.Length(), new SpannedString(""), 0, 0);
                if (o != null) text = o;
            }
            var old = this.text;
            int oldLen = old?.Length() ?? 0;
            if (old != null) SendBeforeTextChanged(old, 0, oldLen, text.Length());
            bool needEditable = listeners.Count > 0;
            if (old is ISpannable oldSp && changeWatcher != null) oldSp.RemoveSpan(changeWatcher);
            if (type == BufferType.Editable || DefaultEditable || keyListener != null || needEditable)
            {
                var sb = new SpannableStringBuilder(text);
                sb.SetFilters(filters);
                text = sb;
            }
            else if (type == BufferType.Spannable || movement != null) text = new SpannableString(text);
            else if (!(text is Java.Lang.String)) text = text is ISpanned ? (ICharSequence)new SpannedString(text) : new Java.Lang.String(text.ToString());
            this.text = text;
            if (text is ISpannable sp)
            {
                if (changeWatcher == null) changeWatcher = new ChangeWatcher(this);
                sp.SetSpan(changeWatcher, 0, text.Length(), SpanTypes.InclusiveInclusive | (SpanTypes)(100 << (int)SpanTypes.PriorityShift));
                movement?.Initialize(this, sp);
            }
            layout = null;
            RequestLayout();
            Invalidate();
            SendOnTextChanged(text, 0, oldLen, text.Length());
            if (needEditable) SendAfterTextChanged((IEditable)text);
        }
        public void Append(ICharSequence text) => Append(text, 0, text.Length());
        public void Append(string text) => Append((ICharSequence)new Java.Lang.String(text ?? ""));
        public virtual void Append(ICharSequence text, int start, int end)
        {
            if (!(this.text is IEditable)) SetText(this.text, BufferType.Editable);
            ((IEditable)this.text).Append(text, start, end);
        }
        public int Length() => text.Length();
        public IEditable EditableText => text as IEditable;
        public virtual bool FreezesText { get; set; }

        void SendBeforeTextChanged(ICharSequence s, int start, int before, int after) { foreach (var l in listeners.ToArray()) l.BeforeTextChanged(s, start, before, after); }
        void SendOnTextChanged(ICharSequence s, int start, int before, int after)
        {
            layout = null;
            OnTextChanged(s, start, before, after);
            foreach (var l in listeners.ToArray()) l.OnTextChanged(s, start, before, after);
        }
        void SendAfterTextChanged(IEditable s) { foreach (var l in listeners.ToArray()) l.AfterTextChanged(s); }
        protected virtual void OnTextChanged(ICharSequence text, int start, int lengthBefore, int lengthAfter) { }
        protected virtual void OnSelectionChanged(int selStart, int selEnd) { }
        public virtual void AddTextChangedListener(ITextWatcher watcher) { listeners.Add(watcher); }
        public virtual void RemoveTextChangedListener(ITextWatcher watcher) { listeners.Remove(watcher); }

        public event EventHandler<TextChangedEventArgs> BeforeTextChanged { add { Events.Before += value; } remove { Events.Before -= value; } }
        public event EventHandler<TextChangedEventArgs> TextChanged { add { Events.On += value; } remove { Events.On -= value; } }
        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged { add { Events.After += value; } remove { Events.After -= value; } }
        EventWatcher Events { get { if (eventWatcher == null) { eventWatcher = new EventWatcher(this); AddTextChangedListener(eventWatcher); } return eventWatcher; } }

        // Bridges the Xamarin events onto a text watcher, as Xamarin's TextWatcherImplementor does.
        sealed class EventWatcher : Java.Lang.Object, ITextWatcher
        {
            readonly TextView owner;
            public EventHandler<TextChangedEventArgs> Before, On;
            public EventHandler<AfterTextChangedEventArgs> After;
            public EventWatcher(TextView owner) { this.owner = owner; }
            public void BeforeTextChanged(ICharSequence s, int start, int count, int after) => Before?.Invoke(owner, new TextChangedEventArgs(s, start, count, after));
            public void OnTextChanged(ICharSequence s, int start, int before, int count) => On?.Invoke(owner, new TextChangedEventArgs(s, start, before, count));
            public void AfterTextChanged(IEditable s) => After?.Invoke(owner, new AfterTextChangedEventArgs(s));
        }

        // Attached to the text as a span (android.widget.TextView.ChangeWatcher): edits of the text reach the watchers,
        // selection moves reach OnSelectionChanged.
        sealed class ChangeWatcher : Java.Lang.Object, ITextWatcher, ISpanWatcher
        {
            readonly TextView owner;
            public ChangeWatcher(TextView owner) { this.owner = owner; }
            public void BeforeTextChanged(ICharSequence s, int start, int count, int after) { if (s == owner.text) owner.SendBeforeTextChanged(s, start, count, after); }
            public void OnTextChanged(ICharSequence s, int start, int before, int count) { if (s == owner.text) { owner.SendOnTextChanged(s, start, before, count); owner.RequestLayout(); owner.Invalidate(); } }
            public void AfterTextChanged(IEditable s) { if (s == owner.text) owner.SendAfterTextChanged(s); }
            public void OnSpanAdded(ISpannable text, Java.Lang.Object what, int start, int end) => Span(text, what);
            public void OnSpanChanged(ISpannable text, Java.Lang.Object what, int ostart, int oend, int nstart, int nend) => Span(text, what);
            public void OnSpanRemoved(ISpannable text, Java.Lang.Object what, int start, int end) => Span(text, what);
            void Span(ISpannable text, Java.Lang.Object what)
            {
                if (text != owner.text) return;
                if (what == Selection.SelectionStart || what == Selection.SelectionEnd)
                {
                    if ((text.GetSpanFlags(what) & SpanTypes.Intermediate) != 0) return;
                    owner.OnSelectionChanged(Selection.GetSelectionStart(text), Selection.GetSelectionEnd(text));
                }
                owner.Invalidate();
            }
        }

        // Selection
        public int SelectionStart => Selection.GetSelectionStart(text);
        public int SelectionEnd => Selection.GetSelectionEnd(text);
        public bool HasSelection { get { int s = SelectionStart, e = SelectionEnd; return s >= 0 && s != e; } }
        public virtual bool IsTextSelectable { get; private set; }
        public virtual void SetTextIsSelectable(bool selectable)
        {
            IsTextSelectable = selectable;
            FocusableInTouchMode = selectable; Focusable = selectable; Clickable = selectable; LongClickable = selectable;
            if (selectable && movement == null) MovementMethod = ArrowKeyMovementMethod.Instance;
        }
        public virtual void SetCursorVisible(bool visible) { IsCursorVisible = visible; }
        public virtual bool IsCursorVisible { get; private set; } = true;
        public virtual ActionMode.ICallback CustomSelectionActionModeCallback { get; set; }
        public virtual ActionMode.ICallback CustomInsertionActionModeCallback { get; set; }

        // Hint and error
        public ICharSequence HintFormatted { get => hint; set { hint = value; Invalidate(); } }
        public string Hint { get => hint?.ToString(); set => HintFormatted = value == null ? null : (ICharSequence)new Java.Lang.String(value); }
        public void SetHint(int resid) => HintFormatted = Context.Resources.GetTextFormatted(resid);
        public ICharSequence ErrorFormatted { get => error; set => SetError(value, null); }
        public string Error { get => error?.ToString(); set => ErrorFormatted = value == null ? null : (ICharSequence)new Java.Lang.String(value); }
        public virtual void SetError(ICharSequence error, Drawable icon) { this.error = error; if (error != null && !IsFocused) RequestFocus(); Invalidate(); }
        public void SetError(string error, Drawable icon) => SetError(error == null ? null : (ICharSequence)new Java.Lang.String(error), icon);

        // Appearance
        public TextPaint Paint { get; private set; }
        public PaintFlags PaintFlags { get => Paint.Flags; set { if (Paint.Flags == value) return; Paint.Flags = value; layout = null; RequestLayout(); Invalidate(); } }
        public float TextSize { get => Paint.TextSize; set => SetTextSize(ComplexUnitType.Sp, value); }
        public virtual void SetTextSize(ComplexUnitType unit, float size) { Paint.TextSize = TypedValue.ApplyDimension(unit, size, Resources.DisplayMetrics); layout = null; RequestLayout(); Invalidate(); }
        public float TextScaleX { get => Paint.TextScaleX; set { Paint.TextScaleX = value; layout = null; RequestLayout(); } }
        public virtual Typeface Typeface { get => Paint.Typeface; set => SetTypeface(value); }
        public virtual void SetTypeface(Typeface tf) { if (Paint.Typeface == tf) return; Paint.SetTypeface(tf); layout = null; RequestLayout(); Invalidate(); }
        public virtual void SetTypeface(Typeface tf, TypefaceStyle style)
        {
            if (style > 0)
            {
                tf = tf == null ? Typeface.DefaultFromStyle(style) : Typeface.Create(tf, style);
                SetTypeface(tf);
                var need = style & ~(tf?.Style ?? 0);
                Paint.FakeBoldText = (need & TypefaceStyle.Bold) != 0;
                Paint.TextSkewX = (need & TypefaceStyle.Italic) != 0 ? -0.25f : 0;
            }
            else { Paint.FakeBoldText = false; Paint.TextSkewX = 0; SetTypeface(tf); }
        }
        public virtual void SetTextColor(Color color) { textColor = ColorStateList.ValueOf(color); UpdateTextColors(); }
        public virtual void SetTextColor(ColorStateList colors) { textColor = colors ?? throw new NullPointerException(); UpdateTextColors(); }
        public ColorStateList TextColors => textColor;
        public int CurrentTextColor => textColor.GetColorForState(GetDrawableState(), textColor.DefaultColor);
        void UpdateTextColors() { Paint.Color = new Color(CurrentTextColor); Invalidate(); }
        public virtual void SetHintTextColor(Color color) { hintTextColor = ColorStateList.ValueOf(color); Invalidate(); }
        public virtual void SetHintTextColor(ColorStateList colors) { hintTextColor = colors; Invalidate(); }
        public ColorStateList HintTextColors => hintTextColor;
        public int CurrentHintTextColor => hintTextColor?.DefaultColor ?? CurrentTextColor;
        public virtual void SetLinkTextColor(Color color) { linkTextColor = ColorStateList.ValueOf(color); Paint.LinkColor = color.ToArgb(); }
        public virtual void SetLinkTextColor(ColorStateList colors) { linkTextColor = colors; Paint.LinkColor = colors?.DefaultColor ?? Paint.LinkColor; }
        public ColorStateList LinkTextColors => linkTextColor;
        public virtual int HighlightColor { get; private set; } = 0x6633B5E5;
        public virtual void SetHighlightColor(Color color) { HighlightColor = color.ToArgb(); Invalidate(); }
        public virtual void SetShadowLayer(float radius, float dx, float dy, Color color) { ShadowRadius = radius; ShadowDx = dx; ShadowDy = dy; ShadowColor = color.ToArgb(); Paint.SetShadowLayer(radius, dx, dy, color); }
        public float ShadowRadius { get; private set; }
        public float ShadowDx { get; private set; }
        public float ShadowDy { get; private set; }
        public int ShadowColor { get; private set; }
        public virtual void SetAllCaps(bool allCaps) { IsAllCaps = allCaps; }
        public bool IsAllCaps { get; private set; }
        public virtual void SetIncludeFontPadding(bool includepad) { IncludeFontPadding = includepad; layout = null; RequestLayout(); }
        public bool IncludeFontPadding { get; private set; } = true;
        public virtual void SetLineSpacing(float add, float mult) { LineSpacingExtra = add; LineSpacingMultiplier = mult; layout = null; RequestLayout(); }
        public float LineSpacingExtra { get; private set; }
        public float LineSpacingMultiplier { get; private set; } = 1f;
        public int LineHeight => (int)System.Math.Round((Paint.Descent() - Paint.Ascent()) * LineSpacingMultiplier + LineSpacingExtra);
        /// <summary>
        /// Both SetTextAppearance overloads ignore the style here, so colour, size and typeface
        /// stay as they were. Android copies those attributes from the style resource into the
        /// view.
        /// </summary>
        public virtual void SetTextAppearance(Context context, int resId) { }
        public virtual void SetTextAppearance(int resId) { }
        public virtual GravityFlags Gravity { get; set; } = GravityFlags.Top | GravityFlags.Start;
        /// <summary>
        /// The value is kept but never passed to StaticLayout in Layout or OnMeasure. So text
        /// longer than the width or MaxLines is not shortened with an ellipsis, as Android does.
        /// </summary>
        public virtual TextUtils.TruncateAt Ellipsize { get; set; }
        public virtual void SetSingleLine() => SetSingleLine(true);
        public virtual void SetSingleLine(bool singleLine) { IsSingleLine = singleLine; if (singleLine) { SetLines(1); HorizontallyScrolling = true; } else { MaxLines = int.MaxValue; HorizontallyScrolling = false; } }
        internal bool IsSingleLine { get; private set; }
        public virtual void SetLines(int lines) { MaxLines = MinLines = lines; }
        public virtual void SetMaxLines(int maxLines) { MaxLines = maxLines; }
        public virtual void SetMinLines(int minLines) { MinLines = minLines; }
        public virtual int MaxLines { get; private set; } = int.MaxValue;
        public virtual int MinLines { get; private set; }
        public virtual void SetMaxWidth(int maxpixels) { MaxWidth = maxpixels; RequestLayout(); }
        public virtual int MaxWidth { get; private set; } = int.MaxValue;
        public virtual void SetMaxHeight(int maxpixels) { MaxHeight = maxpixels; RequestLayout(); }
        public virtual int MaxHeight { get; private set; } = int.MaxValue;
        public virtual void SetMinWidth(int minpixels) { SetMinimumWidth(minpixels); }
        public virtual void SetMinHeight(int minpixels) { SetMinimumHeight(minpixels); }
        /// <summary>
        /// Ems are ignored here, so the width is not fixed by them. Android sets both the minimum
        /// and maximum width to that many ems of the current text size.
        /// </summary>
        public virtual void SetEms(int ems) { }
        public virtual void SetHorizontallyScrolling(bool whether) { HorizontallyScrolling = whether; }
        internal bool HorizontallyScrolling;
        public virtual int AutoLinkMask { get; set; }
        public virtual bool LinksClickable { get; set; } = true;

        // Input
        public virtual InputTypes InputType
        {
            get => inputType;
            set
            {
                inputType = value;
                bool multi = (value & InputTypes.TextFlagMultiLine) != 0 || (value & InputTypes.MaskClass) == 0;
                if ((value & InputTypes.MaskClass) != 0) SetSingleLine(!multi);
                var variation = value & (InputTypes.MaskClass | InputTypes.MaskVariation);
                TransformationMethod = variation == (InputTypes.ClassText | InputTypes.TextVariationPassword) || variation == (InputTypes.ClassText | InputTypes.TextVariationWebPassword) || variation == (InputTypes.ClassNumber | InputTypes.NumberVariationPassword)
                    ? PasswordTransformationMethod.Instance : (multi ? null : (ITransformationMethod)SingleLineTransformationMethod.Instance);
                if ((value & InputTypes.MaskClass) == InputTypes.ClassNumber) KeyListener = DigitsKeyListener.GetInstance((value & InputTypes.NumberFlagSigned) != 0, (value & InputTypes.NumberFlagDecimal) != 0);
                else if ((value & InputTypes.MaskClass) == InputTypes.ClassPhone) KeyListener = DigitsKeyListener.GetInstance("0123456789+-() #*");
                else if (value != InputTypes.Null && keyListener != null) KeyListener = TextKeyListener.Instance;
            }
        }
        InputTypes inputType = InputTypes.Null;
        public virtual void SetRawInputType(InputTypes type) { inputType = type; }
        public virtual ImeAction ImeOptions { get; set; }
        public virtual ICharSequence ImeActionLabelFormatted { get; private set; }
        public string ImeActionLabel => ImeActionLabelFormatted?.ToString();
        public virtual ImeAction ImeActionId { get; private set; }
        public virtual void SetImeActionLabel(ICharSequence label, ImeAction actionId) { ImeActionLabelFormatted = label; ImeActionId = actionId; }
        public void SetImeActionLabel(string label, ImeAction actionId) => SetImeActionLabel(label == null ? null : (ICharSequence)new Java.Lang.String(label), actionId);
        public virtual IKeyListener KeyListener
        {
            get => keyListener;
            set
            {
                keyListener = value;
                if (value != null && !(text is IEditable)) SetText(text, BufferType.Editable);
                if (value != null) { inputType = value.InputType; Focusable = true; FocusableInTouchMode = true; Clickable = true; }
            }
        }
        public virtual void SetFilters(IInputFilter[] filters)
        {
            this.filters = filters ?? throw new IllegalArgumentException();
            (text as IEditable)?.SetFilters(filters);
        }
        public virtual IInputFilter[] GetFilters() => filters;
        public virtual IMovementMethod MovementMethod
        {
            get => movement;
            set
            {
                if (movement == value) return;
                movement = value;
                if (value != null && !(text is ISpannable)) SetText(text, BufferType.Spannable);
                else if (value != null) value.Initialize(this, (ISpannable)text);
                if (value != null) { Focusable = true; Clickable = true; LongClickable = true; }
            }
        }
        public virtual ITransformationMethod TransformationMethod { get => transformation; set { transformation = value; layout = null; RequestLayout(); } }
        public override bool OnCheckIsTextEditor() => text is IEditable && keyListener != null;
        public override IInputConnection OnCreateInputConnection(EditorInfo outAttrs)
        {
            if (!OnCheckIsTextEditor() || outAttrs == null) return null;
            outAttrs.InputType = InputType; outAttrs.ImeOptions = (ImeFlags) ImeOptions; outAttrs.ActionLabel = ImeActionLabelFormatted; outAttrs.ActionId = ImeActionId;
            outAttrs.InitialSelStart = SelectionStart; outAttrs.InitialSelEnd = SelectionEnd; outAttrs.HintText = hint;
            return new BaseInputConnection(this, true);
        }

        // Editor actions
        public event EventHandler<EditorActionEventArgs> EditorAction;
        public virtual void SetOnEditorActionListener(IOnEditorActionListener l) { editorActionListener = l; }
        public virtual void OnEditorAction(ImeAction actionCode)
        {
            if (editorActionListener != null && editorActionListener.OnEditorAction(this, actionCode, null)) return;
            if (EditorAction != null) { var args = new EditorActionEventArgs(true, actionCode, null); EditorAction(this, args); if (args.Handled) return; }
            // Next moves focus to the first visible focusable view after this one in depth-first
            // child order (Collect), not by Android's geometric focus search. Previous does
            // nothing here, while Android moves focus backward for it.
            if (actionCode == ImeAction.Next)
            {
                var all = new List<View>();
                Collect(RootView, all);
                int i = all.IndexOf(this);
                for (int k = i + 1; k < all.Count; k++) if (all[k].RequestFocus()) return;
            }
            else if (actionCode == ImeAction.Done) InputMethodManager.Instance.HideSoftInputFromWindow(WindowToken, 0);
        }
        static void Collect(View v, List<View> into)
        {
            if (v.Visibility != ViewStates.Visible) return;
            if (v.Focusable || v.FocusableInTouchMode) into.Add(v);
            if (v is ViewGroup g) for (int i = 0; i < g.ChildCount; i++) Collect(g.GetChildAt(i), into);
        }
        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Enter && text is IEditable && (IsSingleLine || (ImeOptions & ImeAction.ImeMaskAction) > ImeAction.None))
            {
                var action = ImeOptions & ImeAction.ImeMaskAction;
                OnEditorAction(action == ImeAction.Unspecified ? (IsSingleLine ? ImeAction.Done : ImeAction.Unspecified) : action);
                return true;
            }
            if (keyListener != null && text is IEditable ed && Enabled && keyListener.OnKeyDown(this, ed, keyCode, e)) return true;
            return base.OnKeyDown(keyCode, e);
        }

        // Compound drawables
        public virtual int CompoundDrawablePadding { get; set; }
        public virtual void SetCompoundDrawables(Drawable left, Drawable top, Drawable right, Drawable bottom) { compound = new[] { left, top, right, bottom }; RequestLayout(); Invalidate(); }
        public virtual void SetCompoundDrawablesWithIntrinsicBounds(Drawable left, Drawable top, Drawable right, Drawable bottom)
        {
            foreach (var d in new[] { left, top, right, bottom }) d?.SetBounds(0, 0, System.Math.Max(0, d.IntrinsicWidth), System.Math.Max(0, d.IntrinsicHeight));
            SetCompoundDrawables(left, top, right, bottom);
        }
        public virtual void SetCompoundDrawablesWithIntrinsicBounds(int left, int top, int right, int bottom)
        {
            Drawable D(int id) => id == 0 ? null : Context.Resources.GetDrawable(id, Context.Theme);
            SetCompoundDrawablesWithIntrinsicBounds(D(left), D(top), D(right), D(bottom));
        }
        public virtual void SetCompoundDrawablesRelativeWithIntrinsicBounds(Drawable start, Drawable top, Drawable end, Drawable bottom) => SetCompoundDrawablesWithIntrinsicBounds(start, top, end, bottom);
        public Drawable[] GetCompoundDrawables() => (Drawable[])compound.Clone();
        int CompoundW(int i) => compound[i] == null ? 0 : compound[i].Bounds.Width() + CompoundDrawablePadding;
        int CompoundH(int i) => compound[i] == null ? 0 : compound[i].Bounds.Height() + CompoundDrawablePadding;
        public int CompoundPaddingLeft => PaddingLeft + CompoundW(0);
        public int CompoundPaddingTop => PaddingTop + CompoundH(1);
        public int CompoundPaddingRight => PaddingRight + CompoundW(2);
        public int CompoundPaddingBottom => PaddingBottom + CompoundH(3);
        /// <summary>
        /// The total paddings equal the compound paddings here. Android adds the vertical offset
        /// from Gravity to the top and bottom totals, so vertically centred text reports larger
        /// values there.
        /// </summary>
        public int TotalPaddingLeft => CompoundPaddingLeft;
        public int TotalPaddingTop => CompoundPaddingTop;
        public int TotalPaddingRight => CompoundPaddingRight;
        public int TotalPaddingBottom => CompoundPaddingBottom;
        public int ExtendedPaddingTop => CompoundPaddingTop;
        public int ExtendedPaddingBottom => CompoundPaddingBottom;

        // Layout of the text
        internal ICharSequence DisplayText => transformation?.GetTransformationFormatted(text, this) ?? text;
        public Layout Layout
        {
            get
            {
                int w = Width > 0 ? System.Math.Max(0, Width - CompoundPaddingLeft - CompoundPaddingRight) : 0;
                if (HorizontallyScrolling) w = 0;
                if (layout == null || layoutWidth != w)
                {
                    var shown = DisplayText;
                    if (IsAllCaps && shown != null) shown = new Java.Lang.String(shown.ToString().ToUpper());
                    layout = new StaticLayout(shown, Paint, w, Layout.Alignment.AlignNormal, LineSpacingMultiplier, LineSpacingExtra, IncludeFontPadding);
                    layoutWidth = w;
                }
                return layout;
            }
        }
        public int LineCount => Layout.LineCount;
        public virtual int GetLineBounds(int line, Rect bounds)
        {
            int baseline = Layout.GetLineBounds(line, bounds);
            bounds?.Offset(CompoundPaddingLeft, ExtendedPaddingTop);
            return baseline + ExtendedPaddingTop;
        }
        public virtual int GetOffsetForPosition(float x, float y)
        {
            var l = Layout;
            int line = l.GetLineForVertical((int)(System.Math.Max(0, y - TotalPaddingTop) + ScrollY));
            return l.GetOffsetForHorizontal(line, System.Math.Max(0, x - TotalPaddingLeft) + ScrollX);
        }
        public override int Baseline => ExtendedPaddingTop + Layout.GetLineBaseline(0);
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            var wMode = MeasureSpec.GetMode(widthMeasureSpec);
            int wSize = MeasureSpec.GetSize(widthMeasureSpec), width;
            int padH = CompoundPaddingLeft + CompoundPaddingRight, padV = CompoundPaddingTop + CompoundPaddingBottom;
            var shown = DisplayText;
            int desired = (int)System.Math.Ceiling(Layout.GetDesiredWidth(shown, Paint));
            if (hint != null) desired = System.Math.Max(desired, (int)System.Math.Ceiling(Layout.GetDesiredWidth(hint, Paint)));
            if (wMode == MeasureSpecMode.Exactly) width = wSize;
            else
            {
                width = System.Math.Max(desired + padH, SuggestedMinimumWidth);
                width = System.Math.Min(width, MaxWidth);
                if (wMode == MeasureSpecMode.AtMost) width = System.Math.Min(width, wSize);
            }
            int textWidth = HorizontallyScrolling ? 0 : System.Math.Max(0, width - padH);
            var l = new StaticLayout(shown, Paint, textWidth, Layout.Alignment.AlignNormal, LineSpacingMultiplier, LineSpacingExtra, IncludeFontPadding);
            int lines = System.Math.Max(System.Math.Min(l.LineCount, MaxLines), System.Math.Max(MinLines, 1));
            int height = System.Math.Max(lines * LineHeight + padV, SuggestedMinimumHeight);
            var hMode = MeasureSpec.GetMode(heightMeasureSpec);
            int hSize = MeasureSpec.GetSize(heightMeasureSpec);
            if (hMode == MeasureSpecMode.Exactly) height = hSize; else if (hMode == MeasureSpecMode.AtMost) height = System.Math.Min(height, hSize);
            SetMeasuredDimension(width, height);
        }
        /// <summary>
        /// Nothing is moved before drawing here: each compound drawable is drawn at its own bounds,
        /// which start at the origin, and the text layout is drawn without an offset for the
        /// padding. Android places each drawable on its own side and shifts the text by the
        /// compound padding.
        /// </summary>
        protected override void OnDraw(Canvas canvas) { foreach (var d in compound) d?.Draw(canvas); Layout.Draw(canvas); }

        // Touch and state
        public override bool OnTouchEvent(MotionEvent e)
        {
            bool result = base.OnTouchEvent(e);
            if (movement != null && text is ISpannable sp && Enabled && (Clickable || LongClickable || IsTextSelectable)) result |= movement.OnTouchEvent(this, sp, e);
            if (e.ActionMasked == MotionEventActions.Up && OnCheckIsTextEditor() && Enabled && IsFocused)
                InputMethodManager.Instance.ShowSoftInput(this, 0);
            return result;
        }
        protected override void DrawableStateChanged() { base.DrawableStateChanged(); UpdateTextColors(); foreach (var d in compound) if (d != null && d.IsStateful) d.SetState(GetDrawableState()); }
        protected override void OnFocusChanged(bool gainFocus, FocusSearchDirection direction, Rect previouslyFocusedRect)
        {
            if (transformation != null) transformation.OnFocusChanged(this, text, gainFocus, direction, previouslyFocusedRect);
            base.OnFocusChanged(gainFocus, direction, previouslyFocusedRect);
        }
        protected override IParcelable OnSaveInstanceState() => new SavedState(base.OnSaveInstanceState()) { Text = FreezesText ? text?.ToString() : null, SelStart = SelectionStart, SelEnd = SelectionEnd };
        protected override void OnRestoreInstanceState(IParcelable state)
        {
            if (!(state is SavedState ss)) { base.OnRestoreInstanceState(state); return; }
            base.OnRestoreInstanceState(ss.SuperState);
            if (ss.Text != null) Text = ss.Text;
            if (ss.SelStart >= 0 && text is ISpannable sp && ss.SelEnd <= sp.Length()) Selection.SetSelection(sp, ss.SelStart, ss.SelEnd);
        }
        public class SavedState : BaseSavedState
        {
            internal SavedState(IParcelable superState) : base(superState) { }
            internal string Text;
            internal int SelStart = -1, SelEnd = -1;
        }

        public sealed class BufferType : Java.Lang.Object
        {
            readonly string name; BufferType(string name) { this.name = name; } public override string ToString() => name;
            public static readonly BufferType Normal = new BufferType("NORMAL"), Spannable = new BufferType("SPANNABLE"), Editable = new BufferType("EDITABLE");
        }
        public interface IOnEditorActionListener : IJavaObject, IDisposable { bool OnEditorAction(TextView v, [GeneratedEnum] ImeAction actionId, KeyEvent e); }
        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(bool handled, ImeAction actionId, KeyEvent e) { Handled = handled; ActionId = actionId; Event = e; }
            public bool Handled { get; set; }
            public ImeAction ActionId { get; }
            public KeyEvent Event { get; }
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { InitBackground(); }
        public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { InitBackground(); }
        public EditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { InitBackground(); }
        public EditText(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { InitBackground(); }
        // The theme's edit text style gives the field its background (?android:attr/editTextBackground, a state list).
        void InitBackground() { if (Background == null) Background = new StateListDrawable(); }
        protected EditText(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        protected override bool DefaultEditable => true;
        protected override IMovementMethod DefaultMovementMethod => ArrowKeyMovementMethod.Instance;
        public override bool FreezesText { get => true; set { } }
        public override void SetText(ICharSequence text, BufferType type) => base.SetText(text, BufferType.Editable);
        public void SetSelection(int index) => Selection.SetSelection(EditableText, index);
        public void SetSelection(int start, int stop) => Selection.SetSelection(EditableText, start, stop);
        public void SelectAll() => Selection.SelectAll(EditableText);
        public void ExtendSelection(int index) => Selection.ExtendSelection(EditableText, index);
    }

    public class AutoCompleteTextView : EditText
    {
        public AutoCompleteTextView(Context context) : base(context) { }
        public AutoCompleteTextView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public AutoCompleteTextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected AutoCompleteTextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public virtual int Threshold { get; set; } = 2;
        public virtual IListAdapter Adapter { get; private set; }
        public virtual void SetAdapter(IListAdapter adapter) { Adapter = adapter; }
        /// <summary>
        /// The drop-down never appears here: IsPopupShowing is always false, ShowDropDown and
        /// DismissDropDown do nothing, and typing past Threshold runs no filter. Android shows the
        /// adapter's filtered suggestions in a popup list.
        /// </summary>
        public virtual bool IsPopupShowing => false;
        public virtual void DismissDropDown() { }
        public virtual void ShowDropDown() { }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { Clickable = true; Focusable = true; }
        public Button(Context context, IAttributeSet attrs) : base(context, attrs) { Clickable = true; Focusable = true; }
        public Button(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { Clickable = true; Focusable = true; }
        public Button(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { Clickable = true; Focusable = true; }
        protected Button(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { Clickable = true; Focusable = true; }
    }

    public abstract class CompoundButton : Button, ICheckable
    {
        bool isChecked, broadcasting;
        IOnCheckedChangeListener onCheckedChangeListener;
        internal Action<CompoundButton, bool> OnCheckedChangeWidgetInternal;
        protected CompoundButton(Context context) : base(context) { }
        protected CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected CompoundButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected CompoundButton(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        protected CompoundButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public virtual bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value) return;
                isChecked = value;
                RefreshDrawableState();
                if (broadcasting) return;
                broadcasting = true;
                onCheckedChangeListener?.OnCheckedChanged(this, isChecked);
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(isChecked));
                OnCheckedChangeWidgetInternal?.Invoke(this, isChecked);
                broadcasting = false;
            }
        }
        public virtual void Toggle() { Checked = !isChecked; }
        public override bool PerformClick() { Toggle(); return base.PerformClick(); }
        public event EventHandler<CheckedChangeEventArgs> CheckedChange;
        public virtual void SetOnCheckedChangeListener(IOnCheckedChangeListener listener) { onCheckedChangeListener = listener; }
        public virtual Drawable ButtonDrawable { get; private set; }
        public virtual void SetButtonDrawable(Drawable drawable) { ButtonDrawable = drawable; drawable?.SetState(GetDrawableState()); RequestLayout(); Invalidate(); }
        public virtual void SetButtonDrawable(int resId) => SetButtonDrawable(resId == 0 ? null : Context.Resources.GetDrawable(resId, Context.Theme));
        public virtual ColorStateList ButtonTintList { get; set; }
        internal override int[] OnCreateDrawableState(List<int> state) { if (isChecked) state.Add(StateChecked); return base.OnCreateDrawableState(state); }
        protected override void DrawableStateChanged() { base.DrawableStateChanged(); if (ButtonDrawable != null && ButtonDrawable.IsStateful) ButtonDrawable.SetState(GetDrawableState()); }
        protected override IParcelable OnSaveInstanceState() => new CheckedState(base.OnSaveInstanceState()) { Checked = isChecked };
        protected override void OnRestoreInstanceState(IParcelable state)
        {
            if (state is CheckedState cs) { base.OnRestoreInstanceState(cs.SuperState); Checked = cs.Checked; }
            else base.OnRestoreInstanceState(state);
        }
        sealed class CheckedState : BaseSavedState { public CheckedState(IParcelable superState) : base(superState) { } public bool Checked; }

        public interface IOnCheckedChangeListener : IJavaObject, IDisposable { void OnCheckedChanged(CompoundButton buttonView, bool isChecked); }
        public class CheckedChangeEventArgs : EventArgs { public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; } public bool IsChecked { get; } }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context) { }
        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public CheckBox(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected CheckBox(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context) { }
        public RadioButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public RadioButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public RadioButton(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        protected RadioButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        // A radio button can be checked by the user but not unchecked.
        public override void Toggle() { if (!Checked) base.Toggle(); }
    }

    public class ToggleButton : CompoundButton
    {
        public ToggleButton(Context context) : base(context) { }
        public ToggleButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ToggleButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected ToggleButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        /// <summary>
        /// Both texts start null here, so checking changes no text until they are set. Android's
        /// default ToggleButton style supplies on and off labels, so there the text follows the
        /// state from the start.
        /// </summary>
        public virtual ICharSequence TextOnFormatted { get; set; }
        public virtual ICharSequence TextOffFormatted { get; set; }
        public string TextOn { get => TextOnFormatted?.ToString(); set => TextOnFormatted = value == null ? null : (ICharSequence)new Java.Lang.String(value); }
        public string TextOff { get => TextOffFormatted?.ToString(); set => TextOffFormatted = value == null ? null : (ICharSequence)new Java.Lang.String(value); }
        public override bool Checked { get => base.Checked; set { base.Checked = value; var t = value ? TextOnFormatted : TextOffFormatted; if (t != null) TextFormatted = t; } }
    }

    public class Switch : CompoundButton
    {
        public Switch(Context context) : base(context) { }
        public Switch(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public Switch(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected Switch(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public virtual ICharSequence TextOnFormatted { get; set; }
        public virtual ICharSequence TextOffFormatted { get; set; }
        public virtual bool ShowText { get; set; }
        public virtual Drawable ThumbDrawable { get; set; }
        public virtual Drawable TrackDrawable { get; set; }
    }

    public class CheckedTextView : TextView, ICheckable
    {
        bool isChecked;
        public CheckedTextView(Context context) : base(context) { }
        public CheckedTextView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public CheckedTextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public CheckedTextView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        protected CheckedTextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public virtual bool Checked { get => isChecked; set { if (isChecked == value) return; isChecked = value; RefreshDrawableState(); } }
        public virtual void Toggle() { Checked = !isChecked; }
        public virtual Drawable CheckMarkDrawable { get; private set; }
        public virtual void SetCheckMarkDrawable(Drawable d) { CheckMarkDrawable = d; RequestLayout(); Invalidate(); }
        public virtual void SetCheckMarkDrawable(int resId) => SetCheckMarkDrawable(resId == 0 ? null : Context.Resources.GetDrawable(resId, Context.Theme));
        internal override int[] OnCreateDrawableState(List<int> state) { if (isChecked) state.Add(StateChecked); return base.OnCreateDrawableState(state); }
    }

    // ---------- Images ----------

    public class ImageView : View
    {
        Drawable drawable;
        ColorFilter colorFilter;
        ScaleType scaleType = ScaleType.FitCenter;
        int resource;
        public ImageView(Context context) : base(context) { }
        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ImageView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public ImageView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        protected ImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public virtual Drawable Drawable => drawable;
        public virtual void SetImageDrawable(Drawable drawable)
        {
            if (this.drawable == drawable) return;
            resource = 0;
            UpdateDrawable(drawable);
        }
        void UpdateDrawable(Drawable d)
        {
            this.drawable?.SetCallback(null);
            this.drawable = d;
            if (d != null)
            {
                d.SetCallback(this);
                if (d.IsStateful) d.SetState(GetDrawableState());
                if (colorFilter != null) d.SetColorFilter(colorFilter);
                // Bounds are always the drawable's intrinsic size at the origin. ScaleType,
                // ImageMatrix, AdjustViewBounds and CropToPadding never change them or the
                // measured size here. Android scales and places the drawable by the scale type.
                d.SetBounds(0, 0, System.Math.Max(0, d.IntrinsicWidth), System.Math.Max(0, d.IntrinsicHeight));
            }
            RequestLayout(); Invalidate();
        }
        public virtual void SetImageBitmap(Bitmap bm) => SetImageDrawable(bm == null ? null : new BitmapDrawable(Resources, bm));
        // As on Android, a resource that cannot be loaded leaves the view without an image (logged).
        public virtual void SetImageResource(int resId)
        {
            if (resource == resId && drawable != null) return;
            Drawable d = null;
            if (resId != 0)
            {
                try { d = Resources.GetDrawable(resId, Context?.Theme); }
                catch (Resources.NotFoundException e) { Log.Warn("ImageView", "Unable to find resource: " + resId + " " + e.Message); }
            }
            UpdateDrawable(d);
            resource = resId;
        }
        public virtual void SetImageURI(Android.Net.Uri uri)
        {
            Bitmap bm = null;
            // Only URIs with the file scheme or no scheme are decoded here. Any other scheme, such
            // as content or android.resource, leaves the view with no image, while Android opens
            // those through the content resolver.
            if (uri != null && (uri.Scheme == null || uri.Scheme == "file")) bm = BitmapFactory.DecodeFile(uri.Path);
            SetImageBitmap(bm);
        }
        public void SetColorFilter(Color color, PorterDuff.Mode mode) => SetColorFilter(new PorterDuffColorFilter(color, mode));
        public void SetColorFilter(Color color) => SetColorFilter(color, PorterDuff.Mode.SrcAtop);
        public virtual void SetColorFilter(ColorFilter cf) { colorFilter = cf; drawable?.Mutate().SetColorFilter(cf); Invalidate(); }
        public virtual ColorFilter ColorFilter => colorFilter;
        public void ClearColorFilter() => SetColorFilter((ColorFilter)null);
        public virtual void SetScaleType(ScaleType scaleType) { this.scaleType = scaleType ?? throw new NullPointerException(); RequestLayout(); Invalidate(); }
        public virtual ScaleType GetScaleType() => scaleType;
        public virtual bool AdjustViewBounds { get; set; }
        public virtual void SetAdjustViewBounds(bool adjustViewBounds) { AdjustViewBounds = adjustViewBounds; }
        public virtual int ImageAlpha { get; set; } = 255;
        public virtual void SetImageAlpha(int alpha) { ImageAlpha = alpha; Invalidate(); }
        public virtual void SetAlpha(int alpha) => SetImageAlpha(alpha);
        public virtual Matrix ImageMatrix { get; set; } = new Matrix();
        public virtual ColorStateList ImageTintList { get; set; }
        public virtual bool CropToPadding { get; set; }
        public virtual int MaxWidth { get; set; } = int.MaxValue;
        public virtual int MaxHeight { get; set; } = int.MaxValue;
        public virtual void SetMaxWidth(int maxWidth) { MaxWidth = maxWidth; }
        public virtual void SetMaxHeight(int maxHeight) { MaxHeight = maxHeight; }
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            int w = drawable == null ? 0 : System.Math.Max(0, drawable.IntrinsicWidth), h = drawable == null ? 0 : System.Math.Max(0, drawable.IntrinsicHeight);
            w = System.Math.Max(w + PaddingLeft + PaddingRight, SuggestedMinimumWidth);
            h = System.Math.Max(h + PaddingTop + PaddingBottom, SuggestedMinimumHeight);
            SetMeasuredDimension(ResolveSizeAndState(System.Math.Min(w, MaxWidth), widthMeasureSpec, 0), ResolveSizeAndState(System.Math.Min(h, MaxHeight), heightMeasureSpec, 0));
        }
        protected override void OnDraw(Canvas canvas) { drawable?.Draw(canvas); }
        protected override void DrawableStateChanged() { base.DrawableStateChanged(); if (drawable != null && drawable.IsStateful) drawable.SetState(GetDrawableState()); }
        public override void InvalidateDrawable(Drawable dr) { if (dr == drawable) Invalidate(); else base.InvalidateDrawable(dr); }

        public sealed class ScaleType : Java.Lang.Object
        {
            readonly string name; ScaleType(string name) { this.name = name; } public override string ToString() => name;
            public static readonly ScaleType Matrix = new ScaleType("MATRIX"), FitXy = new ScaleType("FIT_XY"), FitStart = new ScaleType("FIT_START"),
                FitCenter = new ScaleType("FIT_CENTER"), FitEnd = new ScaleType("FIT_END"), Center = new ScaleType("CENTER"),
                CenterCrop = new ScaleType("CENTER_CROP"), CenterInside = new ScaleType("CENTER_INSIDE");
        }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { Clickable = true; Focusable = true; }
        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { Clickable = true; Focusable = true; }
        public ImageButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { Clickable = true; Focusable = true; }
        public ImageButton(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { Clickable = true; Focusable = true; }
        protected ImageButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { Clickable = true; Focusable = true; }
    }

    // ---------- Progress ----------

    public class ProgressBar : View
    {
        int max = 100, min, progress, secondary;
        bool indeterminate;
        /// <summary>
        /// With one or two arguments the bar stays determinate here. Android's default progress bar
        /// style is an indeterminate spinner, so there such a bar reports Indeterminate true and
        /// Progress 0.
        /// </summary>
        public ProgressBar(Context context) : base(context) { InitDrawables(); }
        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { InitDrawables(); }
        // The horizontal style (android.R.attr.progressBarStyleHorizontal) is a determinate bar; the others spin.
        public ProgressBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { indeterminate = defStyleAttr != ProgressBarStyleHorizontal; InitDrawables(); }
        // The theme's progress bar style gives each bar its drawables: the layer list (background, secondary
        // progress, progress) and the indeterminate animation.
        void InitDrawables()
        {
            var layers = new LayerDrawable(new Drawable[] { new ColorDrawable(), new ColorDrawable(), new ColorDrawable() });
            layers.SetId(0, Android.Resource.Id.Background); layers.SetId(1, Android.Resource.Id.SecondaryProgress); layers.SetId(2, Android.Resource.Id.Progress);
            ProgressDrawable = layers;
            IndeterminateDrawable = new ColorDrawable();
        }
        public ProgressBar(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : this(context, attrs, defStyleAttr) { }
        protected ProgressBar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        internal const int ProgressBarStyleHorizontal = 0x01010078; // android.R.attr.progressBarStyleHorizontal
        public virtual int Max { get => max; set { if (value < min) value = min; if (max == value) return; max = value; if (progress > max) Progress = max; Invalidate(); } }
        public virtual int Min { get => min; set { if (value > max) value = max; min = value; if (progress < min) Progress = min; } }
        public virtual int Progress { get => indeterminate ? 0 : progress; set => SetProgressInternal(value, false); }
        /// <summary>
        /// The animate flag is ignored, and the value jumps at once. Android animates the progress
        /// drawable when animate is true.
        /// </summary>
        public virtual void SetProgress(int progress, bool animate) => SetProgressInternal(progress, false);
        internal bool SetProgressInternal(int value, bool fromUser)
        {
            if (indeterminate) return false;
            value = System.Math.Max(min, System.Math.Min(max, value));
            if (value == progress) return false;
            progress = value;
            Invalidate();
            OnProgressRefresh(value, fromUser);
            return true;
        }
        internal virtual void OnProgressRefresh(int progress, bool fromUser) { }
        public virtual int SecondaryProgress { get => secondary; set { secondary = System.Math.Max(min, System.Math.Min(max, value)); Invalidate(); } }
        public void IncrementProgressBy(int diff) => Progress = progress + diff;
        public void IncrementSecondaryProgressBy(int diff) => SecondaryProgress = secondary + diff;
        public virtual bool Indeterminate { get => indeterminate; set { indeterminate = value; Invalidate(); } }
        public virtual Drawable IndeterminateDrawable { get; set; }
        public virtual Drawable ProgressDrawable { get; set; }
        public virtual ColorStateList ProgressTintList { get; set; }
        public virtual ColorStateList IndeterminateTintList { get; set; }
        public virtual ColorStateList ProgressBackgroundTintList { get; set; }
        public virtual Android.Views.Animations.IInterpolator Interpolator { get; set; }
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            var d = indeterminate ? IndeterminateDrawable : ProgressDrawable;
            int w = System.Math.Max(d?.IntrinsicWidth ?? 0, 0) + PaddingLeft + PaddingRight, h = System.Math.Max(d?.IntrinsicHeight ?? 0, 0) + PaddingTop + PaddingBottom;
            SetMeasuredDimension(ResolveSizeAndState(System.Math.Max(w, SuggestedMinimumWidth), widthMeasureSpec, 0), ResolveSizeAndState(System.Math.Max(h, SuggestedMinimumHeight), heightMeasureSpec, 0));
        }
    }

    public abstract class AbsSeekBar : ProgressBar
    {
        protected AbsSeekBar(Context context) : base(context) { Init(); }
        protected AbsSeekBar(Context context, IAttributeSet attrs) : base(context, attrs) { Init(); }
        protected AbsSeekBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, ProgressBarStyleHorizontal) { Init(); }
        protected AbsSeekBar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { Init(); }
        void Init() { Focusable = true; Indeterminate = false; }
        public virtual Drawable Thumb { get; private set; }
        public virtual void SetThumb(Drawable thumb) { Thumb = thumb; RequestLayout(); Invalidate(); }
        public virtual int ThumbOffset { get; set; }
        /// <summary>
        /// No key handling exists here, so arrow keys never move the bar and this increment is
        /// unused. Android's AbsSeekBar steps the progress by it on left and right keys.
        /// </summary>
        public virtual int KeyProgressIncrement { get; set; } = 1;
        public virtual bool SplitTrack { get; set; }
        internal virtual void OnStartTrackingTouch() { }
        internal virtual void OnStopTrackingTouch() { }
        // The touch position along the track sets the progress, as a user drag does.
        public override bool OnTouchEvent(MotionEvent e)
        {
            if (!Enabled) return false;
            int available = Width - PaddingLeft - PaddingRight;
            void Track() { if (available > 0) SetProgressInternal(Min + (int)System.Math.Round((Max - Min) * System.Math.Max(0f, System.Math.Min(1f, (e.GetX() - PaddingLeft) / available))), true); }
            switch (e.ActionMasked)
            {
                case MotionEventActions.Down: Pressed = true; OnStartTrackingTouch(); Track(); break;
                case MotionEventActions.Move: Track(); break;
                case MotionEventActions.Up: Track(); OnStopTrackingTouch(); Pressed = false; break;
                case MotionEventActions.Cancel: OnStopTrackingTouch(); Pressed = false; break;
            }
            return true;
        }
    }

    public class SeekBar : AbsSeekBar
    {
        IOnSeekBarChangeListener listener;
        public SeekBar(Context context) : base(context) { }
        public SeekBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public SeekBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public SeekBar(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr) { }
        protected SeekBar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public virtual void SetOnSeekBarChangeListener(IOnSeekBarChangeListener l) { listener = l; }
        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;
        public event EventHandler<StartTrackingTouchEventArgs> StartTrackingTouch;
        public event EventHandler<StopTrackingTouchEventArgs> StopTrackingTouch;
        internal override void OnProgressRefresh(int progress, bool fromUser)
        {
            listener?.OnProgressChanged(this, progress, fromUser);
            ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(this, progress, fromUser));
        }
        internal override void OnStartTrackingTouch() { listener?.OnStartTrackingTouch(this); StartTrackingTouch?.Invoke(this, new StartTrackingTouchEventArgs(this)); }
        internal override void OnStopTrackingTouch() { listener?.OnStopTrackingTouch(this); StopTrackingTouch?.Invoke(this, new StopTrackingTouchEventArgs(this)); }
        public interface IOnSeekBarChangeListener : IJavaObject, IDisposable
        {
            void OnProgressChanged(SeekBar seekBar, int progress, bool fromUser);
            void OnStartTrackingTouch(SeekBar seekBar);
            void OnStopTrackingTouch(SeekBar seekBar);
        }
        public class ProgressChangedEventArgs : EventArgs
        {
            public ProgressChangedEventArgs(SeekBar seekBar, int progress, bool fromUser) { SeekBar = seekBar; Progress = progress; FromUser = fromUser; }
            public SeekBar SeekBar { get; }
            public int Progress { get; }
            public bool FromUser { get; }
        }
        public class StartTrackingTouchEventArgs : EventArgs { public StartTrackingTouchEventArgs(SeekBar seekBar) { SeekBar = seekBar; } public SeekBar SeekBar { get; } }
        public class StopTrackingTouchEventArgs : EventArgs { public StopTrackingTouchEventArgs(SeekBar seekBar) { SeekBar = seekBar; } public SeekBar SeekBar { get; } }
    }

    public class RatingBar : AbsSeekBar
    {
        public RatingBar(Context context) : base(context) { }
        public RatingBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public virtual int NumStars { get; set; } = 5;
        public virtual float Rating { get => Progress * NumStars / (float)System.Math.Max(1, Max); set => Progress = (int)System.Math.Round(value * Max / NumStars); }
    }

    // ---------- Layouts ----------

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        protected FrameLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public virtual bool MeasureAllChildren { get; set; }
        public virtual GravityFlags ForegroundGravity { get; set; } = GravityFlags.Fill;
        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);
        public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs) => new LayoutParams(Context, attrs);
        protected override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams lp) => lp is MarginLayoutParams m ? new LayoutParams(m) : new LayoutParams(lp);
        protected override bool CheckLayoutParams(ViewGroup.LayoutParams p) => p is LayoutParams;
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            int maxW = 0, maxH = 0;
            var matchChildren = new List<View>();
            bool exact = MeasureSpec.GetMode(widthMeasureSpec) == MeasureSpecMode.Exactly && MeasureSpec.GetMode(heightMeasureSpec) == MeasureSpecMode.Exactly;
            foreach (var c in Children.ToArray())
            {
                if (c.Visibility == ViewStates.Gone && !MeasureAllChildren) continue;
                MeasureChildWithMargins(c, widthMeasureSpec, 0, heightMeasureSpec, 0);
                GravityHelper.Margins(c.LayoutParameters, out int l, out int t, out int r, out int b);
                maxW = System.Math.Max(maxW, c.MeasuredWidth + l + r);
                maxH = System.Math.Max(maxH, c.MeasuredHeight + t + b);
                if (!exact && (c.LayoutParameters.Width == LayoutParams.MatchParent || c.LayoutParameters.Height == LayoutParams.MatchParent)) matchChildren.Add(c);
            }
            maxW = System.Math.Max(maxW + PaddingLeft + PaddingRight, SuggestedMinimumWidth);
            maxH = System.Math.Max(maxH + PaddingTop + PaddingBottom, SuggestedMinimumHeight);
            SetMeasuredDimension(ResolveSizeAndState(maxW, widthMeasureSpec, 0), ResolveSizeAndState(maxH, heightMeasureSpec, 0));
            foreach (var c in matchChildren)
            {
                GravityHelper.Margins(c.LayoutParameters, out int l, out int t, out int r, out int b);
                int ws = c.LayoutParameters.Width == LayoutParams.MatchParent ? MeasureSpec.MakeMeasureSpec(System.Math.Max(0, MeasuredWidth - PaddingLeft - PaddingRight - l - r), MeasureSpecMode.Exactly) : GetChildMeasureSpec(widthMeasureSpec, PaddingLeft + PaddingRight + l + r, c.LayoutParameters.Width);
                int hs = c.LayoutParameters.Height == LayoutParams.MatchParent ? MeasureSpec.MakeMeasureSpec(System.Math.Max(0, MeasuredHeight - PaddingTop - PaddingBottom - t - b), MeasureSpecMode.Exactly) : GetChildMeasureSpec(heightMeasureSpec, PaddingTop + PaddingBottom + t + b, c.LayoutParameters.Height);
                c.Measure(ws, hs);
            }
        }
        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            int pl = PaddingLeft, pt = PaddingTop, pr = right - left - PaddingRight, pb = bottom - top - PaddingBottom;
            foreach (var c in Children.ToArray())
            {
                if (c.Visibility == ViewStates.Gone) continue;
                GravityHelper.Margins(c.LayoutParameters, out int l, out int t, out int r, out int b);
                var g = (c.LayoutParameters as LayoutParams)?.Gravity ?? GravityFlags.NoGravity;
                if (g == GravityFlags.NoGravity) g = GravityFlags.Top | GravityFlags.Left;
                g = GravityHelper.Absolute(g);
                int x = GravityHelper.Horizontal(g, pl, pr, c.MeasuredWidth, l, r), y = GravityHelper.Vertical(g, pt, pb, c.MeasuredHeight, t, b);
                c.Layout(x, y, x + c.MeasuredWidth, y + c.MeasuredHeight);
            }
        }
        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(int width, int height, GravityFlags gravity) : base(width, height) { Gravity = gravity; }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
            public LayoutParams(MarginLayoutParams source) : base(source) { }
            public LayoutParams(LayoutParams source) : base(source) { Gravity = source.Gravity; }
            public LayoutParams(Context c, IAttributeSet attrs) : base(c, attrs) { }
            protected LayoutParams(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
            public GravityFlags Gravity { get; set; } = GravityFlags.NoGravity;
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        protected LinearLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public virtual Orientation Orientation { get; set; } = Orientation.Horizontal;
        public virtual float WeightSum { get; set; } = -1f;
        /// <summary>
        /// Neither baseline alignment nor MeasureWithLargestChildEnabled is read by OnMeasure or
        /// OnLayout here; children are placed by gravity only. Android lines horizontal children up
        /// on their baselines by default.
        /// </summary>
        public virtual bool BaselineAligned { get; set; } = true;
        public virtual int BaselineAlignedChildIndex { get; set; } = -1;
        public virtual bool MeasureWithLargestChildEnabled { get; set; }
        public virtual GravityFlags Gravity { get; set; } = GravityFlags.Top | GravityFlags.Start;
        public virtual void SetGravity(GravityFlags gravity) { Gravity = gravity; RequestLayout(); }
        public virtual void SetHorizontalGravity(GravityFlags g) { Gravity = (Gravity & ~GravityFlags.RelativeHorizontalGravityMask) | (g & GravityFlags.RelativeHorizontalGravityMask); RequestLayout(); }
        public virtual void SetVerticalGravity(GravityFlags g) { Gravity = (Gravity & ~GravityFlags.VerticalGravityMask) | (g & GravityFlags.VerticalGravityMask); RequestLayout(); }
        /// <summary>
        /// Dividers are kept but never measured or drawn here. Android leaves room for the divider
        /// drawable wherever ShowDividers asks and draws it there.
        /// </summary>
        public virtual ShowDividers ShowDividers { get; set; }
        public virtual Drawable DividerDrawable { get; set; }
        public virtual int DividerPadding { get; set; }
        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() =>
            Orientation == Orientation.Horizontal ? new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent) : new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
        public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs) => new LayoutParams(Context, attrs);
        protected override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams lp) => lp is LayoutParams l ? new LayoutParams(l) : lp is MarginLayoutParams m ? new LayoutParams(m) : new LayoutParams(lp);
        protected override bool CheckLayoutParams(ViewGroup.LayoutParams p) => p is LayoutParams;
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            bool vertical = Orientation == Orientation.Vertical;
            int total = 0, cross = 0;
            float totalWeight = 0;
            var kids = Children.Where(c => c.Visibility != ViewStates.Gone).ToArray();
            foreach (var c in kids)
            {
                var lp = c.LayoutParameters;
                GravityHelper.Margins(lp, out int l, out int t, out int r, out int b);
                totalWeight += (lp as LayoutParams)?.Weight ?? 0;
                if (vertical) MeasureChildWithMargins(c, widthMeasureSpec, 0, heightMeasureSpec, total);
                else MeasureChildWithMargins(c, widthMeasureSpec, total, heightMeasureSpec, 0);
                total += vertical ? c.MeasuredHeight + t + b : c.MeasuredWidth + l + r;
                cross = System.Math.Max(cross, vertical ? c.MeasuredWidth + l + r : c.MeasuredHeight + t + b);
            }
            int mainSpec = vertical ? heightMeasureSpec : widthMeasureSpec;
            int pad = vertical ? PaddingTop + PaddingBottom : PaddingLeft + PaddingRight;
            if (totalWeight > 0 && MeasureSpec.GetMode(mainSpec) != MeasureSpecMode.Unspecified)
            {
                float weightSum = WeightSum > 0 ? WeightSum : totalWeight;
                int remaining = MeasureSpec.GetSize(mainSpec) - pad - total;
                total = 0;
                foreach (var c in kids)
                {
                    var lp = c.LayoutParameters;
                    GravityHelper.Margins(lp, out int l, out int t, out int r, out int b);
                    float w = (lp as LayoutParams)?.Weight ?? 0;
                    if (w > 0)
                    {
                        // Each share is taken from the whole excess, so rounding leftovers are
                        // lost here. With 100 px left and three weights of 1, each child gets 33
                        // and 1 px stays unused. Android subtracts each share as it goes, giving
                        // 33, 33 and 34.
                        int share = (int)(remaining * w / weightSum);
                        int size = System.Math.Max(0, (vertical ? (lp.Height == 0 ? 0 : c.MeasuredHeight) : (lp.Width == 0 ? 0 : c.MeasuredWidth)) + share);
                        if (vertical) c.Measure(GetChildMeasureSpec(widthMeasureSpec, PaddingLeft + PaddingRight + l + r, lp.Width), MeasureSpec.MakeMeasureSpec(size, MeasureSpecMode.Exactly));
                        else c.Measure(MeasureSpec.MakeMeasureSpec(size, MeasureSpecMode.Exactly), GetChildMeasureSpec(heightMeasureSpec, PaddingTop + PaddingBottom + t + b, lp.Height));
                        cross = System.Math.Max(cross, vertical ? c.MeasuredWidth + l + r : c.MeasuredHeight + t + b);
                    }
                    total += vertical ? c.MeasuredHeight + t + b : c.MeasuredWidth + l + r;
                }
            }
            int w0 = vertical ? cross + PaddingLeft + PaddingRight : total + pad;
            int h0 = vertical ? total + pad : cross + PaddingTop + PaddingBottom;
            SetMeasuredDimension(ResolveSizeAndState(System.Math.Max(w0, SuggestedMinimumWidth), widthMeasureSpec, 0), ResolveSizeAndState(System.Math.Max(h0, SuggestedMinimumHeight), heightMeasureSpec, 0));
            // Children that match the parent across the layout take its final size, as Android's forceUniform pass does.
            foreach (var c in kids)
            {
                var lp = c.LayoutParameters;
                GravityHelper.Margins(lp, out int l, out int t, out int r, out int b);
                if (vertical && lp.Width == LayoutParams.MatchParent && MeasureSpec.GetMode(widthMeasureSpec) != MeasureSpecMode.Exactly)
                    c.Measure(MeasureSpec.MakeMeasureSpec(System.Math.Max(0, MeasuredWidth - PaddingLeft - PaddingRight - l - r), MeasureSpecMode.Exactly), MeasureSpec.MakeMeasureSpec(c.MeasuredHeight, MeasureSpecMode.Exactly));
                else if (!vertical && lp.Height == LayoutParams.MatchParent && MeasureSpec.GetMode(heightMeasureSpec) != MeasureSpecMode.Exactly)
                    c.Measure(MeasureSpec.MakeMeasureSpec(c.MeasuredWidth, MeasureSpecMode.Exactly), MeasureSpec.MakeMeasureSpec(System.Math.Max(0, MeasuredHeight - PaddingTop - PaddingBottom - t - b), MeasureSpecMode.Exactly));
            }
        }
        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            bool vertical = Orientation == Orientation.Vertical;
            int pl = PaddingLeft, pt = PaddingTop, pr = right - left - PaddingRight, pb = bottom - top - PaddingBottom;
            var kids = Children.Where(c => c.Visibility != ViewStates.Gone).ToArray();
            var g = GravityHelper.Absolute(Gravity);
            int used = kids.Sum(c => { GravityHelper.Margins(c.LayoutParameters, out int l, out int t, out int r, out int b); return vertical ? c.MeasuredHeight + t + b : c.MeasuredWidth + l + r; });
            int pos = vertical ? GravityHelper.Vertical(g, pt, pb, used, 0, 0) : GravityHelper.Horizontal(g, pl, pr, used, 0, 0);
            foreach (var c in kids)
            {
                GravityHelper.Margins(c.LayoutParameters, out int l, out int t, out int r, out int b);
                var cg = (c.LayoutParameters as LayoutParams)?.Gravity ?? GravityFlags.NoGravity;
                if (cg == GravityFlags.NoGravity || (int)cg == -1) cg = g;
                cg = GravityHelper.Absolute(cg);
                if (vertical)
                {
                    int x = GravityHelper.Horizontal(cg, pl, pr, c.MeasuredWidth, l, r), y = pos + t;
                    c.Layout(x, y, x + c.MeasuredWidth, y + c.MeasuredHeight);
                    pos = y + c.MeasuredHeight + b;
                }
                else
                {
                    int y = GravityHelper.Vertical(cg, pt, pb, c.MeasuredHeight, t, b), x = pos + l;
                    c.Layout(x, y, x + c.MeasuredWidth, y + c.MeasuredHeight);
                    pos = x + c.MeasuredWidth + r;
                }
            }
        }
        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(int width, int height, float weight) : base(width, height) { Weight = weight; }
            public LayoutParams(ViewGroup.LayoutParams p) : base(p) { }
            public LayoutParams(MarginLayoutParams source) : base(source) { }
            public LayoutParams(LayoutParams source) : base(source) { Weight = source.Weight; Gravity = source.Gravity; }
            public LayoutParams(Context c, IAttributeSet attrs) : base(c, attrs) { }
            protected LayoutParams(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
            public float Weight { get; set; }
            public GravityFlags Gravity { get; set; } = (GravityFlags)(-1);
        }
    }

    public class RadioGroup : LinearLayout
    {
        int checkedId = NoId;
        bool protectFromCheckedChange;
        IOnCheckedChangeListener listener;
        public RadioGroup(Context context) : base(context) { Orientation = Orientation.Vertical; }
        public RadioGroup(Context context, IAttributeSet attrs) : base(context, attrs) { Orientation = Orientation.Vertical; }
        protected RadioGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public int CheckedRadioButtonId => checkedId;
        public virtual void Check(int id)
        {
            if (id != NoId && id == checkedId) return;
            if (checkedId != NoId) SetCheckedStateForView(checkedId, false);
            if (id != NoId) SetCheckedStateForView(id, true);
            SetCheckedId(id);
        }
        public virtual void ClearCheck() => Check(NoId);
        void SetCheckedStateForView(int viewId, bool isChecked)
        {
            if (FindViewById(viewId) is RadioButton rb) { protectFromCheckedChange = true; rb.Checked = isChecked; protectFromCheckedChange = false; }
        }
        void SetCheckedId(int id)
        {
            bool changed = id != checkedId;
            checkedId = id;
            if (!changed) return;
            listener?.OnCheckedChanged(this, id);
            CheckedChange?.Invoke(this, new CheckedChangeEventArgs(id));
        }
        public override void OnViewAdded(View child)
        {
            base.OnViewAdded(child);
            if (!(child is RadioButton rb)) return;
            if (rb.Id == NoId) rb.Id = GenerateViewId();
            rb.OnCheckedChangeWidgetInternal = OnChildChecked;
            if (rb.Checked) { protectFromCheckedChange = true; if (checkedId != NoId) SetCheckedStateForView(checkedId, false); protectFromCheckedChange = false; SetCheckedId(rb.Id); }
        }
        public override void OnViewRemoved(View child) { base.OnViewRemoved(child); if (child is RadioButton rb) rb.OnCheckedChangeWidgetInternal = null; }
        void OnChildChecked(CompoundButton button, bool isChecked)
        {
            if (protectFromCheckedChange) return;
            protectFromCheckedChange = true;
            if (checkedId != NoId) SetCheckedStateForView(checkedId, false);
            protectFromCheckedChange = false;
            SetCheckedId(button.Id);
        }
        public virtual void SetOnCheckedChangeListener(IOnCheckedChangeListener l) { listener = l; }
        public event EventHandler<CheckedChangeEventArgs> CheckedChange;
        public interface IOnCheckedChangeListener : IJavaObject, IDisposable { void OnCheckedChanged(RadioGroup group, int checkedId); }
        public class CheckedChangeEventArgs : EventArgs { public CheckedChangeEventArgs(int checkedId) { CheckedId = checkedId; } public int CheckedId { get; } }
    }

    public class RelativeLayout : ViewGroup
    {
        public const int True = -1;
        public RelativeLayout(Context context) : base(context) { }
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public RelativeLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public RelativeLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        protected RelativeLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public virtual GravityFlags Gravity { get; set; } = GravityFlags.Top | GravityFlags.Start;
        public virtual void SetGravity(GravityFlags gravity) { Gravity = gravity; RequestLayout(); }
        public virtual void SetIgnoreGravity(int viewId) { }
        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
        public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs) => new LayoutParams(Context, attrs);
        protected override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams lp) => lp is LayoutParams l ? new LayoutParams(l) : lp is MarginLayoutParams m ? new LayoutParams(m) : new LayoutParams(lp);
        protected override bool CheckLayoutParams(ViewGroup.LayoutParams p) => p is LayoutParams;

        // Places every child in a box of the given size by its rules; siblings named by a rule are placed first.
        Dictionary<View, Rect> Place(int width, int height, bool measure, int widthSpec, int heightSpec)
        {
            var frames = new Dictionary<View, Rect>();
            var kids = Children.Where(c => c.Visibility != ViewStates.Gone).ToList();
            var byId = kids.Where(c => c.Id != NoId).GroupBy(c => c.Id).ToDictionary(g => g.Key, g => g.First());
            var placing = new HashSet<View>();
            Rect Frame(View c)
            {
                if (frames.TryGetValue(c, out var f)) return f;
                // A rule chain that leads back to this child gives it a frame at the top-left
                // padding corner here. Android's RelativeLayout throws IllegalStateException for
                // circular dependencies.
                if (!placing.Add(c)) return new Rect(PaddingLeft, PaddingTop, PaddingLeft + c.MeasuredWidth, PaddingTop + c.MeasuredHeight);
                var lp = c.LayoutParameters as LayoutParams ?? new LayoutParams(c.LayoutParameters);
                var rules = lp.GetRules();
                GravityHelper.Margins(lp, out int ml, out int mt, out int mr, out int mb);
                // A rule that names a gone or missing sibling is dropped here. Android follows a
                // gone sibling's own rules to its nearest visible anchor, and with AlignWithParent
                // it falls back to the parent's edge.
                Rect Anchor(LayoutRules rule) => rules[(int)rule] != 0 && byId.TryGetValue(rules[(int)rule], out var a) && a != c ? Frame(a) : null;
                int? l = null, r = null, t = null, b = null;
                var x = Anchor(LayoutRules.RightOf) ?? Anchor(LayoutRules.EndOf); if (x != null) l = x.Right + ml;
                x = Anchor(LayoutRules.LeftOf) ?? Anchor(LayoutRules.StartOf); if (x != null) r = x.Left - mr;
                x = Anchor(LayoutRules.AlignLeft) ?? Anchor(LayoutRules.AlignStart); if (x != null) l = x.Left + ml;
                x = Anchor(LayoutRules.AlignRight) ?? Anchor(LayoutRules.AlignEnd); if (x != null) r = x.Right - mr;
                x = Anchor(LayoutRules.Below); if (x != null) t = x.Bottom + mt;
                x = Anchor(LayoutRules.Above); if (x != null) b = x.Top - mb;
                x = Anchor(LayoutRules.AlignTop); if (x != null) t = x.Top + mt;
                x = Anchor(LayoutRules.AlignBottom); if (x != null) b = x.Bottom - mb;
                // Baseline alignment here copies the anchor's top, without a margin, rather than
                // matching baselines as Android does.
                x = Anchor(LayoutRules.AlignBaseline); if (x != null && t == null) t = x.Top;
                if (rules[(int)LayoutRules.AlignParentLeft] != 0 || rules[(int)LayoutRules.AlignParentStart] != 0) l = PaddingLeft + ml;
                if (rules[(int)LayoutRules.AlignParentRight] != 0 || rules[(int)LayoutRules.AlignParentEnd] != 0) r = width - PaddingRight - mr;
                if (rules[(int)LayoutRules.AlignParentTop] != 0) t = PaddingTop + mt;
                if (rules[(int)LayoutRules.AlignParentBottom] != 0) b = height - PaddingBottom - mb;
                if (measure)
                {
                    int ws = l != null && r != null ? MeasureSpec.MakeMeasureSpec(System.Math.Max(0, r.Value - l.Value), MeasureSpecMode.Exactly)
                        : GetChildMeasureSpec(widthSpec, PaddingLeft + PaddingRight + ml + mr, lp.Width);
                    int hs = t != null && b != null ? MeasureSpec.MakeMeasureSpec(System.Math.Max(0, b.Value - t.Value), MeasureSpecMode.Exactly)
                        : GetChildMeasureSpec(heightSpec, PaddingTop + PaddingBottom + mt + mb, lp.Height);
                    c.Measure(ws, hs);
                }
                int w = c.MeasuredWidth, h = c.MeasuredHeight;
                // Gravity is applied here to each child that no rule positions, one child at a
                // time. Android's RelativeLayout moves all children together as one group inside
                // the padding.
                var g = GravityHelper.Absolute(Gravity);
                bool centerH = rules[(int)LayoutRules.CenterInParent] != 0 || rules[(int)LayoutRules.CenterHorizontal] != 0;
                bool centerV = rules[(int)LayoutRules.CenterInParent] != 0 || rules[(int)LayoutRules.CenterVertical] != 0;
                int left = l ?? (r != null ? r.Value - w : centerH ? (width - w) / 2 : GravityHelper.Horizontal(g, PaddingLeft, width - PaddingRight, w, ml, mr));
                int top = t ?? (b != null ? b.Value - h : centerV ? (height - h) / 2 : GravityHelper.Vertical(g, PaddingTop, height - PaddingBottom, h, mt, mb));
                f = new Rect(left, top, left + w, top + h);
                frames[c] = f;
                return f;
            }
            foreach (var c in kids) Frame(c);
            return frames;
        }
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            var wMode = MeasureSpec.GetMode(widthMeasureSpec); var hMode = MeasureSpec.GetMode(heightMeasureSpec);
            int w = wMode == MeasureSpecMode.Unspecified ? 0 : MeasureSpec.GetSize(widthMeasureSpec);
            int h = hMode == MeasureSpecMode.Unspecified ? 0 : MeasureSpec.GetSize(heightMeasureSpec);
            var frames = Place(w, h, true, widthMeasureSpec, heightMeasureSpec);
            int maxR = PaddingLeft + PaddingRight, maxB = PaddingTop + PaddingBottom;
            foreach (var kv in frames)
            {
                GravityHelper.Margins(kv.Key.LayoutParameters, out _, out _, out int mr, out int mb);
                maxR = System.Math.Max(maxR, kv.Value.Width() + (kv.Value.Left - 0) + mr + PaddingRight);
                maxB = System.Math.Max(maxB, kv.Value.Height() + kv.Value.Top + mb + PaddingBottom);
            }
            int width = wMode == MeasureSpecMode.Exactly ? w : System.Math.Max(maxR, SuggestedMinimumWidth);
            int height = hMode == MeasureSpecMode.Exactly ? h : System.Math.Max(maxB, SuggestedMinimumHeight);
            if (wMode == MeasureSpecMode.AtMost) width = System.Math.Min(width, w);
            if (hMode == MeasureSpecMode.AtMost) height = System.Math.Min(height, h);
            SetMeasuredDimension(width, height);
        }
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            foreach (var kv in Place(r - l, b - t, false, 0, 0)) kv.Key.Layout(kv.Value.Left, kv.Value.Top, kv.Value.Right, kv.Value.Bottom);
        }
        public new class LayoutParams : MarginLayoutParams
        {
            readonly int[] rules = new int[22];
            public LayoutParams(int w, int h) : base(w, h) { }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
            public LayoutParams(MarginLayoutParams source) : base(source) { }
            public LayoutParams(LayoutParams source) : base(source) { Array.Copy(source.rules, rules, rules.Length); AlignWithParent = source.AlignWithParent; }
            public LayoutParams(Context c, IAttributeSet attrs) : base(c, attrs) { }
            protected LayoutParams(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
            public bool AlignWithParent { get; set; }
            public virtual void AddRule(LayoutRules verb) => AddRule(verb, True);
            public virtual void AddRule(LayoutRules verb, int subject) { rules[(int)verb] = subject; }
            public virtual void RemoveRule(LayoutRules verb) { rules[(int)verb] = 0; }
            public virtual int GetRule(LayoutRules verb) => rules[(int)verb];
            public virtual int[] GetRules() => rules;
        }
    }

    public class AbsoluteLayout : ViewGroup
    {
        public AbsoluteLayout(Context context) : base(context) { }
        public AbsoluteLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public AbsoluteLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected AbsoluteLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            MeasureChildren(widthMeasureSpec, heightMeasureSpec);
            int w = 0, h = 0;
            foreach (var c in Children) if (c.Visibility != ViewStates.Gone) { w = System.Math.Max(w, c.MeasuredWidth); h = System.Math.Max(h, c.MeasuredHeight); }
            SetMeasuredDimension(ResolveSizeAndState(System.Math.Max(w + PaddingLeft + PaddingRight, SuggestedMinimumWidth), widthMeasureSpec, 0), ResolveSizeAndState(System.Math.Max(h + PaddingTop + PaddingBottom, SuggestedMinimumHeight), heightMeasureSpec, 0));
        }
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            // Every child goes to the top-left padding corner here. Android's AbsoluteLayout
            // places each child at the x and y of its AbsoluteLayout.LayoutParams.
            foreach (var c in Children) if (c.Visibility != ViewStates.Gone) c.Layout(PaddingLeft, PaddingTop, PaddingLeft + c.MeasuredWidth, PaddingTop + c.MeasuredHeight);
        }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context) { }
        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ScrollView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected ScrollView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public virtual bool FillViewport { get; set; }
        public virtual bool SmoothScrollingEnabled { get; set; } = true;
        public override void AddView(View child, int index, ViewGroup.LayoutParams @params)
        {
            if (ChildCount > 0) throw new IllegalStateException("ScrollView can host only one direct child");
            base.AddView(child, index, @params);
        }
        int MaxScroll => ChildCount == 0 ? 0 : System.Math.Max(0, GetChildAt(0).Height - (Height - PaddingTop - PaddingBottom));
        protected override void MeasureChildWithMargins(View child, int parentWidthMeasureSpec, int widthUsed, int parentHeightMeasureSpec, int heightUsed)
        {
            GravityHelper.Margins(child.LayoutParameters, out int l, out int t, out int r, out int b);
            child.Measure(GetChildMeasureSpec(parentWidthMeasureSpec, PaddingLeft + PaddingRight + l + r + widthUsed, child.LayoutParameters.Width), MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified));
        }
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
            if (!FillViewport || ChildCount == 0 || MeasureSpec.GetMode(heightMeasureSpec) == MeasureSpecMode.Unspecified) return;
            var child = GetChildAt(0);
            int avail = MeasuredHeight - PaddingTop - PaddingBottom;
            if (child.MeasuredHeight < avail) child.Measure(MeasureSpec.MakeMeasureSpec(child.MeasuredWidth, MeasureSpecMode.Exactly), MeasureSpec.MakeMeasureSpec(avail, MeasureSpecMode.Exactly));
        }
        public override void ScrollTo(int x, int y) { base.ScrollTo(0, System.Math.Max(0, System.Math.Min(y, MaxScroll))); }
        public bool FullScroll(FocusSearchDirection direction) { ScrollTo(0, direction == FocusSearchDirection.Down ? MaxScroll : 0); return true; }
        public bool PageScroll(FocusSearchDirection direction) { ScrollBy(0, direction == FocusSearchDirection.Down ? Height : -Height); return true; }
        /// <summary>
        /// An arrow scroll moves a whole page here. Android's arrowScroll moves focus to the next
        /// view in that direction, or scrolls a small fixed amount.
        /// </summary>
        public bool ArrowScroll(FocusSearchDirection direction) => PageScroll(direction);
        /// <summary>
        /// Smooth scrolls jump at once here; Android animates them.
        /// </summary>
        public void SmoothScrollTo(int x, int y) => ScrollTo(x, y);
        public void SmoothScrollBy(int dx, int dy) => ScrollBy(dx, dy);
        /// <summary>
        /// Fling does nothing here. Android starts a decelerating scroll with the given velocity.
        /// </summary>
        public virtual void Fling(int velocityY) { }
        public override bool CanScrollVertically(int direction) => direction < 0 ? ScrollY > 0 : ScrollY < MaxScroll;
    }

    public class HorizontalScrollView : FrameLayout
    {
        public HorizontalScrollView(Context context) : base(context) { }
        public HorizontalScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public HorizontalScrollView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected HorizontalScrollView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        /// <summary>
        /// FillViewport is stored but never read, because this class has no OnMeasure like
        /// ScrollView's. Android's HorizontalScrollView stretches a narrower child to the viewport
        /// width.
        /// </summary>
        public virtual bool FillViewport { get; set; }
        public virtual bool SmoothScrollingEnabled { get; set; } = true;
        int MaxScroll => ChildCount == 0 ? 0 : System.Math.Max(0, GetChildAt(0).Width - (Width - PaddingLeft - PaddingRight));
        protected override void MeasureChildWithMargins(View child, int parentWidthMeasureSpec, int widthUsed, int parentHeightMeasureSpec, int heightUsed)
        {
            GravityHelper.Margins(child.LayoutParameters, out int l, out int t, out int r, out int b);
            child.Measure(MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified), GetChildMeasureSpec(parentHeightMeasureSpec, PaddingTop + PaddingBottom + t + b + heightUsed, child.LayoutParameters.Height));
        }
        public override void ScrollTo(int x, int y) { base.ScrollTo(System.Math.Max(0, System.Math.Min(x, MaxScroll)), 0); }
        public bool FullScroll(FocusSearchDirection direction) { ScrollTo(direction == FocusSearchDirection.Right ? MaxScroll : 0, 0); return true; }
        public bool PageScroll(FocusSearchDirection direction) { ScrollBy(direction == FocusSearchDirection.Right ? Width : -Width, 0); return true; }
        public bool ArrowScroll(FocusSearchDirection direction) => PageScroll(direction);
        public void SmoothScrollTo(int x, int y) => ScrollTo(x, y);
        public void SmoothScrollBy(int dx, int dy) => ScrollBy(dx, dy);
        public virtual void Fling(int velocityX) { }
        public override bool CanScrollHorizontally(int direction) => direction < 0 ? ScrollX > 0 : ScrollX < MaxScroll;
    }

    // ---------- Adapters ----------

    public interface IAdapter : IJavaObject, IDisposable
    {
        int Count { get; }
        bool HasStableIds { get; }
        bool IsEmpty { get; }
        int ViewTypeCount { get; }
        Java.Lang.Object GetItem(int position);
        long GetItemId(int position);
        int GetItemViewType(int position);
        View GetView(int position, View convertView, ViewGroup parent);
        void RegisterDataSetObserver(Android.Database.DataSetObserver observer);
        void UnregisterDataSetObserver(Android.Database.DataSetObserver observer);
    }
    public interface IListAdapter : IAdapter
    {
        bool AreAllItemsEnabled();
        bool IsEnabled(int position);
    }
    public interface ISpinnerAdapter : IAdapter { View GetDropDownView(int position, View convertView, ViewGroup parent); }
    public interface IFilterable : IJavaObject, IDisposable { Filter Filter { get; } }

    public abstract class Filter : Java.Lang.Object
    {
        protected abstract FilterResults PerformFiltering(ICharSequence constraint);
        protected abstract void PublishResults(ICharSequence constraint, FilterResults results);
        /// <summary>
        /// Here filtering and publishing both run on the calling thread and return only after
        /// PublishResults. Android's filter call queues the work, runs PerformFiltering on a worker
        /// thread, and calls PublishResults later on the UI thread.
        /// </summary>
        public void InvokeFilter(ICharSequence constraint) => PublishResults(constraint, PerformFiltering(constraint));
        public void InvokeFilter(string constraint) => InvokeFilter(constraint == null ? null : (ICharSequence)new Java.Lang.String(constraint));
        public class FilterResults : Java.Lang.Object { public int Count { get; set; } public Java.Lang.Object Values { get; set; } }
    }

    internal static class JavaValues
    {
        // Item values for GetItem: Java objects as they are, strings and numbers as their Java wrappers.
        public static Java.Lang.Object ToJava(object value)
        {
            switch (value)
            {
                case null: return null;
                case Java.Lang.Object o: return o;
                case string s: return new Java.Lang.String(s);
                case int i: return i;
                case long l: return l;
                case bool b: return b;
                case float f: return f;
                case double d: return d;
                case char c: return c;
                default: return new Wrapper(value);
            }
        }
        internal sealed class Wrapper : Java.Lang.Object
        {
            public Wrapper(object value) { Value = value; }
            public object Value { get; }
            public override string ToString() => Value?.ToString();
            public override bool Equals(object obj) => obj is Wrapper w ? Equals(w.Value, Value) : Equals(obj, Value);
            public override int GetHashCode() => Value?.GetHashCode() ?? 0;
        }
        public static object FromJava(Java.Lang.Object value) => value is Wrapper w ? w.Value : value;
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
    {
        readonly List<Android.Database.DataSetObserver> observers = new List<Android.Database.DataSetObserver>();
        protected BaseAdapter() { }
        protected BaseAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public virtual View GetDropDownView(int position, View convertView, ViewGroup parent) => GetView(position, convertView, parent);
        public virtual int GetItemViewType(int position) => 0;
        public virtual int ViewTypeCount => 1;
        public virtual bool HasStableIds => false;
        public virtual bool IsEmpty => Count == 0;
        public virtual bool AreAllItemsEnabled() => true;
        public virtual bool IsEnabled(int position) => true;
        public virtual void RegisterDataSetObserver(Android.Database.DataSetObserver observer)
        {
            if (observer == null) throw new IllegalArgumentException("The observer is null.");
            if (observers.Contains(observer)) throw new IllegalStateException("Observer " + observer + " is already registered.");
            observers.Add(observer);
        }
        public virtual void UnregisterDataSetObserver(Android.Database.DataSetObserver observer) { observers.Remove(observer); }
        public virtual void NotifyDataSetChanged() { foreach (var o in observers.ToArray().Reverse()) o.OnChanged(); DataSetChanged?.Invoke(this, EventArgs.Empty); }
        public virtual void NotifyDataSetInvalidated() { foreach (var o in observers.ToArray().Reverse()) o.OnInvalidated(); }
        // Raised after the observers were told (a plain event besides Android's observers).
        public event EventHandler DataSetChanged;
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        protected BaseAdapter() { }
        protected BaseAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public abstract T this[int position] { get; }
        public override Java.Lang.Object GetItem(int position) => JavaValues.ToJava(this[position]);
    }

    public class ArrayAdapter : BaseAdapter, IFilterable
    {
        internal readonly List<object> items;
        readonly int resource, fieldId;
        bool notifyOnChange = true;
        public ArrayAdapter(Context context, int resource) : this(context, resource, 0, new List<object>()) { }
        public ArrayAdapter(Context context, int resource, int textViewResourceId) : this(context, resource, textViewResourceId, new List<object>()) { }
        public ArrayAdapter(Context context, int textViewResourceId, IList objects) : this(context, textViewResourceId, 0, objects) { }
        public ArrayAdapter(Context context, int resource, int textViewResourceId, IList objects) : this(context, resource, textViewResourceId, objects?.Cast<object>().ToList() ?? new List<object>()) { }
        public ArrayAdapter(Context context, int textViewResourceId, Java.Lang.Object[] objects) : this(context, textViewResourceId, 0, objects?.Cast<object>().ToList() ?? new List<object>()) { }
        internal ArrayAdapter(Context context, int resource, int textViewResourceId, List<object> objects) { Context = context; this.resource = resource; fieldId = textViewResourceId; items = objects; }
        protected ArrayAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { items = new List<object>(); }
        public Context Context { get; }
        public override int Count => items.Count;
        public override Java.Lang.Object GetItem(int position) => JavaValues.ToJava(items[position]);
        public override long GetItemId(int position) => position;
        public virtual int GetPosition(Java.Lang.Object item) => items.FindIndex(x => Equals(JavaValues.ToJava(x), item));
        public virtual void Add(Java.Lang.Object @object) { items.Add(JavaValues.FromJava(@object)); Changed(); }
        public virtual void AddAll(ICollection collection) { items.AddRange(collection.Cast<object>()); Changed(); }
        public virtual void Insert(Java.Lang.Object @object, int index) { items.Insert(index, JavaValues.FromJava(@object)); Changed(); }
        public virtual void Remove(Java.Lang.Object @object) { int i = GetPosition(@object); if (i >= 0) { items.RemoveAt(i); Changed(); } }
        public virtual void Clear() { items.Clear(); Changed(); }
        public virtual void SetNotifyOnChange(bool notifyOnChange) { this.notifyOnChange = notifyOnChange; }
        internal void Changed() { if (notifyOnChange) NotifyDataSetChanged(); }
        public override void NotifyDataSetChanged() { base.NotifyDataSetChanged(); notifyOnChange = true; }
        /// <summary>
        /// Filter is always null here. Android's ArrayAdapter returns a filter that keeps the items
        /// whose text, or a word in it, starts with the constraint.
        /// </summary>
        public virtual Filter Filter => null;
        /// <summary>
        /// The drop-down resource is stored but unused here. GetDropDownView comes from BaseAdapter
        /// and inflates the normal row resource, while Android's ArrayAdapter inflates this
        /// resource for drop-down rows.
        /// </summary>
        public virtual void SetDropDownViewResource(int resource) { DropDownViewResource = resource; }
        internal int DropDownViewResource;
        // android.widget.ArrayAdapter.createViewFromResource: the row's TextView shows the item's ToString().
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView ?? LayoutInflater.From(Context).Inflate(resource, parent, false);
            TextView text = fieldId == 0 ? view as TextView : view.FindViewById<TextView>(fieldId);
            // When no TextView is found at fieldId or as the row itself, this falls back to the
            // first TextView in the row's tree; with none, the row is left as it is. Android's
            // ArrayAdapter throws IllegalStateException instead.
            if (text == null && view is ViewGroup g) text = FindText(g);
            // A null item shows the text "null" here. Android calls toString on the item, so a
            // null item fails with NullPointerException.
            if (text != null) { var item = items[position]; text.TextFormatted = item as ICharSequence ?? new Java.Lang.String(item?.ToString() ?? "null"); }
            return view;
        }
        static TextView FindText(ViewGroup g)
        {
            for (int i = 0; i < g.ChildCount; i++) { var c = g.GetChildAt(i); if (c is TextView t) return t; if (c is ViewGroup cg && FindText(cg) is TextView ct) return ct; }
            return null;
        }
        public static ArrayAdapter CreateFromResource(Context context, int textArrayResId, int textViewResId)
            => new ArrayAdapter(context, textViewResId, context.Resources.GetStringArray(textArrayResId));
    }

    public class ArrayAdapter<T> : ArrayAdapter
    {
        public ArrayAdapter(Context context, int resource) : base(context, resource) { }
        public ArrayAdapter(Context context, int resource, int textViewResourceId) : base(context, resource, textViewResourceId) { }
        public ArrayAdapter(Context context, int textViewResourceId, T[] objects) : base(context, textViewResourceId, 0, objects?.Cast<object>().ToList() ?? new List<object>()) { }
        public ArrayAdapter(Context context, int resource, int textViewResourceId, T[] objects) : base(context, resource, textViewResourceId, objects?.Cast<object>().ToList() ?? new List<object>()) { }
        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects) : base(context, textViewResourceId, 0, objects?.Cast<object>().ToList() ?? new List<object>()) { }
        public ArrayAdapter(Context context, int resource, int textViewResourceId, IList<T> objects) : base(context, resource, textViewResourceId, objects?.Cast<object>().ToList() ?? new List<object>()) { }
        protected ArrayAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public new T GetItem(int position) => (T)items[position];
        public int GetPosition(T item) => items.IndexOf(item);
        public void Add(T @object) { items.Add(@object); Changed(); }
        public void AddAll(ICollection<T> collection) { items.AddRange(collection.Cast<object>()); Changed(); }
        public void AddAll(params T[] items) { this.items.AddRange(items.Cast<object>()); Changed(); }
        public void Insert(T @object, int index) { items.Insert(index, @object); Changed(); }
        public void Remove(T @object) { if (items.Remove(@object)) Changed(); }
        public void Sort(IComparer<T> comparer) { var sorted = items.Cast<T>().ToList(); sorted.Sort(comparer); items.Clear(); items.AddRange(sorted.Cast<object>()); Changed(); }
    }

    public class HeaderViewListAdapter : Java.Lang.Object, IListAdapter
    {
        public class FixedViewInfo : Java.Lang.Object { public View View; public Java.Lang.Object Data; public bool IsSelectable; }
        readonly IList<FixedViewInfo> headers, footers;
        public HeaderViewListAdapter(IList<FixedViewInfo> headerViewInfos, IList<FixedViewInfo> footerViewInfos, IListAdapter adapter) { headers = headerViewInfos; footers = footerViewInfos; WrappedAdapter = adapter; }
        public IListAdapter WrappedAdapter { get; }
        public int HeadersCount => headers.Count;
        public int FootersCount => footers.Count;
        int Inner => WrappedAdapter?.Count ?? 0;
        public int Count => headers.Count + Inner + footers.Count;
        public bool HasStableIds => WrappedAdapter?.HasStableIds ?? false;
        public bool IsEmpty => Inner == 0;
        /// <summary>
        /// The count here is the wrapped adapter's plus one. Android's HeaderViewListAdapter
        /// returns the wrapped adapter's count unchanged (or 1 without an adapter), and its header
        /// and footer rows use the separate type -2.
        /// </summary>
        public int ViewTypeCount => (WrappedAdapter?.ViewTypeCount ?? 1) + 1;
        /// <summary>
        /// Only the wrapped adapter is asked here. Android also returns false when any header or
        /// footer was added as not selectable.
        /// </summary>
        public bool AreAllItemsEnabled() => WrappedAdapter?.AreAllItemsEnabled() ?? true;
        public bool IsEnabled(int position)
        {
            if (position < headers.Count) return headers[position].IsSelectable;
            int p = position - headers.Count;
            if (p < Inner) return WrappedAdapter.IsEnabled(p);
            return footers[p - Inner].IsSelectable;
        }
        public Java.Lang.Object GetItem(int position)
        {
            if (position < headers.Count) return headers[position].Data;
            int p = position - headers.Count;
            return p < Inner ? WrappedAdapter.GetItem(p) : footers[p - Inner].Data;
        }
        public long GetItemId(int position) { int p = position - headers.Count; return p >= 0 && p < Inner ? WrappedAdapter.GetItemId(p) : -1; }
        public int GetItemViewType(int position) { int p = position - headers.Count; return p >= 0 && p < Inner ? WrappedAdapter.GetItemViewType(p) : -2; }
        public View GetView(int position, View convertView, ViewGroup parent)
        {
            if (position < headers.Count) return headers[position].View;
            int p = position - headers.Count;
            return p < Inner ? WrappedAdapter.GetView(p, convertView, parent) : footers[p - Inner].View;
        }
        public void RegisterDataSetObserver(Android.Database.DataSetObserver observer) => WrappedAdapter?.RegisterDataSetObserver(observer);
        public void UnregisterDataSetObserver(Android.Database.DataSetObserver observer) => WrappedAdapter?.UnregisterDataSetObserver(observer);
    }

    // ---------- Adapter views ----------

    public abstract class AdapterView : ViewGroup
    {
        public const int InvalidPosition = -1;
        public const long InvalidRowId = long.MinValue;
        public const int ItemViewTypeIgnore = -1, ItemViewTypeHeaderOrFooter = -2;
        bool dirty, syncing;
        readonly DataObserver observer;
        protected AdapterView(Context context) : base(context) { observer = new DataObserver(this); }
        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { observer = new DataObserver(this); }
        protected AdapterView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { observer = new DataObserver(this); }
        protected AdapterView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { observer = new DataObserver(this); }

        internal abstract IAdapter RawAdapter { get; }
        internal void AttachAdapter(IAdapter oldAdapter, IAdapter newAdapter)
        {
            oldAdapter?.UnregisterDataSetObserver(observer);
            newAdapter?.RegisterDataSetObserver(observer);
            RemoveAllViewsInLayout();  // as Android's resetList: the new adapter's items get views of their own, none of the old adapter's
            MarkDirty();
        }
        internal void MarkDirty() { dirty = true; RequestLayout(); Invalidate(); }
        sealed class DataObserver : Android.Database.DataSetObserver
        {
            readonly AdapterView owner;
            public DataObserver(AdapterView owner) { this.owner = owner; }
            public override void OnChanged() { owner.MarkDirty(); owner.OnDataChanged(); }
            public override void OnInvalidated() { owner.MarkDirty(); owner.OnDataChanged(); }
        }
        internal virtual void OnDataChanged() { }

        // One child per adapter position, built as Android's layout pass does (views of the same type are recycled).
        internal override void SyncChildren()
        {
            if (!dirty || syncing) return;
            syncing = true;
            try
            {
                dirty = false;
                var old = RawChildren.ToList();
                var scrap = new Dictionary<int, Queue<View>>();
                foreach (var v in old)
                {
                    RemoveViewInternal(v);
                    if (v.GetTag(ScrapTypeKey) is Java.Lang.Integer t && t.IntValue() >= 0)
                    {
                        if (!scrap.TryGetValue(t.IntValue(), out var q)) scrap[t.IntValue()] = q = new Queue<View>();
                        q.Enqueue(v);
                    }
                }
                var adapter = RawAdapter;
                int count = adapter?.Count ?? 0;
                for (int i = 0; i < count; i++)
                {
                    int type = adapter.GetItemViewType(i);
                    View convert = type >= 0 && scrap.TryGetValue(type, out var q) && q.Count > 0 ? q.Dequeue() : null;
                    var child = adapter.GetView(i, convert, this);
                    if (child == null) throw new NullPointerException("Adapter.getView returned null for position " + i);
                    child.SetTag(ScrapTypeKey, (Java.Lang.Object)type);
                    if (child.Parent is ViewGroup p && p != this) p.RemoveView(child);
                    if (child.Parent == null) AddViewInLayout(child, -1, child.LayoutParameters ?? GenerateDefaultLayoutParams());
                }
            }
            finally { syncing = false; }
        }
        const int ScrapTypeKey = 0x7f0f0f0f;

        public override void AddView(View child) => throw new UnsupportedOperationException("addView(View) is not supported in AdapterView");
        public override void AddView(View child, int index) => throw new UnsupportedOperationException("addView(View, int) is not supported in AdapterView");
        public override void AddView(View child, ViewGroup.LayoutParams @params) => throw new UnsupportedOperationException("addView(View, LayoutParams) is not supported in AdapterView");
        public override void AddView(View child, int index, ViewGroup.LayoutParams @params) => throw new UnsupportedOperationException("addView(View, int, LayoutParams) is not supported in AdapterView");
        public override void RemoveView(View child) => throw new UnsupportedOperationException("removeView(View) is not supported in AdapterView");
        public override void RemoveAllViews() => throw new UnsupportedOperationException("removeAllViews() is not supported in AdapterView");

        public virtual int Count => RawAdapter?.Count ?? 0;
        /// <summary>
        /// This is always 0 here, because SyncChildren makes a child for every adapter position.
        /// Android creates only the rows that fit and recycles them, so there it grows as the list
        /// scrolls.
        /// </summary>
        public virtual int FirstVisiblePosition => 0;
        public virtual int LastVisiblePosition => ChildCount - 1;
        public virtual int SelectedItemPosition { get; private set; } = InvalidPosition;
        public virtual long SelectedItemId => SelectedItemPosition >= 0 ? GetItemIdAtPosition(SelectedItemPosition) : InvalidRowId;
        public virtual Java.Lang.Object SelectedItem => SelectedItemPosition >= 0 ? GetItemAtPosition(SelectedItemPosition) : null;
        public abstract View SelectedView { get; }
        public virtual void SetSelection(int position)
        {
            int old = SelectedItemPosition;
            SelectedItemPosition = position >= 0 && position < Count ? position : InvalidPosition;
            if (old == SelectedItemPosition) return;
            if (SelectedItemPosition >= 0)
            {
                onItemSelectedListener?.OnItemSelected(this, GetChildAt(SelectedItemPosition), SelectedItemPosition, SelectedItemId);
                ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, GetChildAt(SelectedItemPosition), SelectedItemPosition, SelectedItemId));
            }
            else { onItemSelectedListener?.OnNothingSelected(this); NothingSelected?.Invoke(this, new NothingSelectedEventArgs(this)); }
        }
        public Java.Lang.Object GetItemAtPosition(int position) => RawAdapter == null || position < 0 || position >= RawAdapter.Count ? null : RawAdapter.GetItem(position);
        public long GetItemIdAtPosition(int position) => RawAdapter == null || position < 0 || position >= RawAdapter.Count ? InvalidRowId : RawAdapter.GetItemId(position);
        public virtual int GetPositionForView(View view)
        {
            View listItem = view;
            while (listItem != null && listItem.Parent != this) listItem = listItem.Parent as View;
            if (listItem == null) return InvalidPosition;
            int i = IndexOfChild(listItem);
            return i < 0 ? InvalidPosition : FirstVisiblePosition + i;
        }
        public virtual View EmptyView { get; set; }

        IOnItemClickListener onItemClickListener;
        IOnItemLongClickListener onItemLongClickListener;
        IOnItemSelectedListener onItemSelectedListener;
        public IOnItemClickListener OnItemClickListener { get => onItemClickListener; set => onItemClickListener = value; }
        public IOnItemLongClickListener OnItemLongClickListener { get => onItemLongClickListener; set { if (!LongClickable) LongClickable = true; onItemLongClickListener = value; } }
        public IOnItemSelectedListener OnItemSelectedListener { get => onItemSelectedListener; set => onItemSelectedListener = value; }
        public event EventHandler<ItemClickEventArgs> ItemClick;
        public event EventHandler<ItemLongClickEventArgs> ItemLongClick;
        public event EventHandler<ItemSelectedEventArgs> ItemSelected;
        public event EventHandler<NothingSelectedEventArgs> NothingSelected;
        public virtual bool PerformItemClick(View view, int position, long id)
        {
            bool result = false;
            if (onItemClickListener != null) { PlaySoundEffect(SoundEffects.Click); onItemClickListener.OnItemClick(this, view, position, id); result = true; }
            if (ItemClick != null) { ItemClick(this, new ItemClickEventArgs(this, view, position, id)); result = true; }
            return result;
        }
        internal bool PerformItemLongClick(View view, int position, long id)
        {
            bool handled = false;
            if (onItemLongClickListener != null) handled = onItemLongClickListener.OnItemLongClick(this, view, position, id);
            if (!handled && ItemLongClick != null) { var args = new ItemLongClickEventArgs(true, this, view, position, id); ItemLongClick(this, args); handled = args.Handled; }
            return handled;
        }

        public interface IOnItemClickListener : IJavaObject, IDisposable { void OnItemClick(AdapterView parent, View view, int position, long id); }
        public interface IOnItemLongClickListener : IJavaObject, IDisposable { bool OnItemLongClick(AdapterView parent, View view, int position, long id); }
        public interface IOnItemSelectedListener : IJavaObject, IDisposable { void OnItemSelected(AdapterView parent, View view, int position, long id); void OnNothingSelected(AdapterView parent); }
        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }
        public class ItemLongClickEventArgs : EventArgs
        {
            public ItemLongClickEventArgs(bool handled, AdapterView parent, View view, int position, long id) { Handled = handled; Parent = parent; View = view; Position = position; Id = id; }
            public bool Handled { get; set; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }
        public class ItemSelectedEventArgs : EventArgs
        {
            public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }
        public class NothingSelectedEventArgs : EventArgs { public NothingSelectedEventArgs(AdapterView parent) { Parent = parent; } public AdapterView Parent { get; } }
    }

    public abstract class AdapterView<T> : AdapterView where T : class, IAdapter
    {
        protected AdapterView(Context context) : base(context) { }
        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected AdapterView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected AdapterView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public abstract T Adapter { get; set; }
    }

    public abstract class AbsListView : AdapterView<IListAdapter>
    {
        IListAdapter adapter;
        readonly HashSet<int> checkedPositions = new HashSet<int>();
        IOnScrollListener onScrollListener;
        protected AbsListView(Context context) : base(context) { }
        protected AbsListView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected AbsListView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected AbsListView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        internal override IAdapter RawAdapter => adapter;
        public override IListAdapter Adapter { get => adapter; set { var old = adapter; adapter = value; checkedPositions.Clear(); AttachAdapter(old, value); } }
        public override View SelectedView => SelectedItemPosition >= 0 ? GetChildAt(SelectedItemPosition - FirstVisiblePosition) : null;
        public virtual ChoiceMode ChoiceMode { get; set; }
        public virtual int CheckedItemCount => checkedPositions.Count;
        public virtual int CheckedItemPosition => ChoiceMode == ChoiceMode.Single && checkedPositions.Count == 1 ? checkedPositions.First() : InvalidPosition;
        public virtual long[] GetCheckedItemIds() => checkedPositions.OrderBy(p => p).Select(p => GetItemIdAtPosition(p)).ToArray();
        public virtual bool IsItemChecked(int position) => checkedPositions.Contains(position);
        public virtual void SetItemChecked(int position, bool value)
        {
            if (ChoiceMode == ChoiceMode.None) return;
            if (ChoiceMode == ChoiceMode.Single && value) checkedPositions.Clear();
            if (value) checkedPositions.Add(position); else checkedPositions.Remove(position);
            UpdateCheckedChildren();
        }
        public virtual void ClearChoices() { checkedPositions.Clear(); UpdateCheckedChildren(); }
        void UpdateCheckedChildren()
        {
            for (int i = 0; i < ChildCount; i++)
            {
                var c = GetChildAt(i);
                bool on = checkedPositions.Contains(FirstVisiblePosition + i);
                if (c is ICheckable ch) ch.Checked = on; else c.Activated = on;
            }
        }
        public override bool PerformItemClick(View view, int position, long id)
        {
            if (ChoiceMode == ChoiceMode.Multiple || ChoiceMode == ChoiceMode.MultipleModal) SetItemChecked(position, !IsItemChecked(position));
            else if (ChoiceMode == ChoiceMode.Single && !IsItemChecked(position)) SetItemChecked(position, true);
            return base.PerformItemClick(view, position, id);
        }
        public virtual Drawable Selector { get; private set; }
        public virtual void SetSelector(Drawable sel) { Selector = sel; }
        public virtual void SetSelector(int resID) => SetSelector(Context.Resources.GetDrawable(resID, Context.Theme));
        public virtual Color CacheColorHint { get; set; }
        public virtual bool ScrollingCacheEnabled { get; set; } = true;
        public virtual bool FastScrollEnabled { get; set; }
        public virtual bool SmoothScrollbarEnabled { get; set; } = true;
        public virtual bool StackFromBottom { get; set; }
        public virtual bool TextFilterEnabled { get; set; }
        public virtual TranscriptMode TranscriptMode { get; set; }
        public virtual bool DrawSelectorOnTop { get; set; }
        /// <summary>
        /// Smooth scrolls jump at once, and SmoothScrollBy ignores its duration; Android animates
        /// both.
        /// </summary>
        public virtual void SmoothScrollToPosition(int position) => SetSelectionFromTop(position, 0);
        public virtual void SmoothScrollToPositionFromTop(int position, int offset) => SetSelectionFromTop(position, offset);
        public virtual void SmoothScrollBy(int distance, int duration) => ScrollListBy(distance);
        public virtual void ScrollListBy(int y) { ScrollTo(0, System.Math.Max(0, ScrollY + y)); ReportScroll(); }
        public void SetSelectionFromTop(int position, int y)
        {
            var child = GetChildAt(position);
            if (child != null) ScrollTo(0, System.Math.Max(0, child.Top - y));
            ReportScroll();
        }
        void ReportScroll()
        {
            onScrollListener?.OnScroll(this, FirstVisiblePosition, ChildCount, Count);
            Scroll?.Invoke(this, new ScrollEventArgs(this, FirstVisiblePosition, ChildCount, Count));
        }
        public virtual void SetOnScrollListener(IOnScrollListener l) { onScrollListener = l; }
        public event EventHandler<ScrollEventArgs> Scroll;
        public event EventHandler<ScrollStateChangedEventArgs> ScrollStateChanged;
        internal void RaiseScrollState(ScrollState state) { onScrollListener?.OnScrollStateChanged(this, state); ScrollStateChanged?.Invoke(this, new ScrollStateChangedEventArgs(this, state)); }
        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent, 0);
        public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs) => new LayoutParams(Context, attrs);
        protected override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p) => new LayoutParams(p);
        protected override bool CheckLayoutParams(ViewGroup.LayoutParams p) => p is LayoutParams;
        /// <summary>
        /// Only the empty view's visibility changes here, and only when the data changes. Android
        /// also hides the list itself while it is empty, and updates both as soon as EmptyView is
        /// set.
        /// </summary>
        internal override void OnDataChanged() { if (Count == 0 && EmptyView != null) EmptyView.Visibility = ViewStates.Visible; else if (EmptyView != null) EmptyView.Visibility = ViewStates.Gone; }

        // A tap that no row consumed clicks the item under it (AbsListView's PerformClick), a held one long-clicks it.
        int motionPosition = InvalidPosition;
        public virtual int PointToPosition(int x, int y)
        {
            for (int i = ChildCount - 1; i >= 0; i--)
            {
                var c = GetChildAt(i);
                if (c.Visibility == ViewStates.Visible && x + ScrollX >= c.Left && x + ScrollX < c.Right && y + ScrollY >= c.Top && y + ScrollY < c.Bottom) return FirstVisiblePosition + i;
            }
            return InvalidPosition;
        }
        public override bool OnTouchEvent(MotionEvent e)
        {
            if (!Enabled) return Clickable || LongClickable;
            // Move events are ignored, so dragging never scrolls the list here, unlike on Android.
            switch (e.ActionMasked)
            {
                case MotionEventActions.Down: motionPosition = PointToPosition((int)e.GetX(), (int)e.GetY()); break;
                case MotionEventActions.Up:
                    int position = PointToPosition((int)e.GetX(), (int)e.GetY());
                    if (position != InvalidPosition && position == motionPosition && RawAdapter is IListAdapter la && position < la.Count && la.IsEnabled(position))
                    {
                        var child = GetChildAt(position - FirstVisiblePosition);
                        long id = la.GetItemId(position);
                        // A long click is decided here on release, from how long the finger was
                        // down. Android fires the long click while the finger is still down, as
                        // soon as the timeout passes.
                        if (!(LongClickable && e.EventTime - e.DownTime >= ViewConfiguration.LongPressTimeout && PerformItemLongClick(child, position, id))) PerformItemClick(child, position, id);
                    }
                    motionPosition = InvalidPosition;
                    break;
                case MotionEventActions.Cancel: motionPosition = InvalidPosition; break;
            }
            return true;
        }

        public interface IOnScrollListener : IJavaObject, IDisposable
        {
            void OnScroll(AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount);
            void OnScrollStateChanged(AbsListView view, ScrollState scrollState);
        }
        public class ScrollEventArgs : EventArgs
        {
            public ScrollEventArgs(AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount) { View = view; FirstVisibleItem = firstVisibleItem; VisibleItemCount = visibleItemCount; TotalItemCount = totalItemCount; }
            public AbsListView View { get; }
            public int FirstVisibleItem { get; }
            public int VisibleItemCount { get; }
            public int TotalItemCount { get; }
        }
        public class ScrollStateChangedEventArgs : EventArgs
        {
            public ScrollStateChangedEventArgs(AbsListView view, ScrollState scrollState) { View = view; ScrollState = scrollState; }
            public AbsListView View { get; }
            public ScrollState ScrollState { get; }
        }
        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int w, int h) : base(w, h) { }
            public LayoutParams(int w, int h, int viewType) : base(w, h) { ViewType = viewType; }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
            public LayoutParams(Context c, IAttributeSet attrs) : base(c, attrs) { }
            protected LayoutParams(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
            public int ViewType { get; set; }
        }
    }

    public class ListView : AbsListView
    {
        readonly List<HeaderViewListAdapter.FixedViewInfo> headers = new List<HeaderViewListAdapter.FixedViewInfo>(), footers = new List<HeaderViewListAdapter.FixedViewInfo>();
        IListAdapter userAdapter;
        public ListView(Context context) : base(context) { }
        public ListView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ListView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public ListView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr) { }
        protected ListView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        // As on Android, with headers or footers the list shows the adapter wrapped in a HeaderViewListAdapter.
        public override IListAdapter Adapter
        {
            get => headers.Count > 0 || footers.Count > 0 ? base.Adapter : userAdapter;
            set { userAdapter = value; base.Adapter = headers.Count > 0 || footers.Count > 0 ? new HeaderViewListAdapter(headers, footers, value) : value; }
        }
        void Rewrap() { base.Adapter = headers.Count > 0 || footers.Count > 0 ? new HeaderViewListAdapter(headers, footers, userAdapter) : userAdapter; }
        public virtual void AddHeaderView(View v) => AddHeaderView(v, null, true);
        public virtual void AddHeaderView(View v, Java.Lang.Object data, bool isSelectable) { headers.Add(new HeaderViewListAdapter.FixedViewInfo { View = v, Data = data, IsSelectable = isSelectable }); Rewrap(); }
        public virtual void AddFooterView(View v) => AddFooterView(v, null, true);
        public virtual void AddFooterView(View v, Java.Lang.Object data, bool isSelectable) { footers.Add(new HeaderViewListAdapter.FixedViewInfo { View = v, Data = data, IsSelectable = isSelectable }); Rewrap(); }
        public virtual bool RemoveHeaderView(View v) { bool r = headers.RemoveAll(h => h.View == v) > 0; if (r) Rewrap(); return r; }
        public virtual bool RemoveFooterView(View v) { bool r = footers.RemoveAll(h => h.View == v) > 0; if (r) Rewrap(); return r; }
        public virtual int HeaderViewsCount => headers.Count;
        public virtual int FooterViewsCount => footers.Count;
        public virtual Drawable Divider { get; set; }
        public virtual int DividerHeight { get; set; }
        public virtual bool ItemsCanFocus { get; set; }
        public virtual bool HeaderDividersEnabled { get; set; } = true;
        public virtual bool FooterDividersEnabled { get; set; } = true;
        public virtual void SetHeaderDividersEnabled(bool enabled) { HeaderDividersEnabled = enabled; }
        public virtual void SetFooterDividersEnabled(bool enabled) { FooterDividersEnabled = enabled; }
        public override void SetSelection(int position) { base.SetSelection(position); SetSelectionFromTop(position, 0); }
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            int total = 0, maxW = 0;
            var kids = Children.ToArray();
            foreach (var c in kids)
            {
                if (c.Visibility == ViewStates.Gone) continue;
                c.Measure(GetChildMeasureSpec(widthMeasureSpec, PaddingLeft + PaddingRight, c.LayoutParameters?.Width ?? LayoutParams.MatchParent), MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified));
                // DividerHeight is added after every row here, the last one included, and the
                // Divider drawable is never drawn. Three rows of 40 with DividerHeight 2 measure
                // 126 here (plus padding), against 124 on Android, which puts dividers only
                // between rows.
                total += c.MeasuredHeight + DividerHeight; maxW = System.Math.Max(maxW, c.MeasuredWidth);
            }
            SetMeasuredDimension(ResolveSizeAndState(System.Math.Max(maxW + PaddingLeft + PaddingRight, SuggestedMinimumWidth), widthMeasureSpec, 0),
                                 ResolveSizeAndState(System.Math.Max(total + PaddingTop + PaddingBottom, SuggestedMinimumHeight), heightMeasureSpec, 0));
        }
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            int y = PaddingTop;
            foreach (var c in Children.ToArray())
            {
                if (c.Visibility == ViewStates.Gone) continue;
                if (c.MeasuredWidth == 0 && c.MeasuredHeight == 0) c.Measure(MeasureSpec.MakeMeasureSpec(r - l - PaddingLeft - PaddingRight, MeasureSpecMode.Exactly), MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified));
                c.Layout(PaddingLeft, y, PaddingLeft + c.MeasuredWidth, y + c.MeasuredHeight);
                y += c.MeasuredHeight + DividerHeight;
            }
        }
    }

    public class GridView : AbsListView
    {
        public const int AutoFit = -1;
        public GridView(Context context) : base(context) { }
        public GridView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public GridView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected GridView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public virtual int NumColumns { get; private set; } = 1;
        public virtual void SetNumColumns(int numColumns) { NumColumns = numColumns; RequestLayout(); }
        public virtual int HorizontalSpacing { get; private set; }
        public virtual int VerticalSpacing { get; private set; }
        public virtual void SetHorizontalSpacing(int horizontalSpacing) { HorizontalSpacing = horizontalSpacing; RequestLayout(); }
        public virtual void SetVerticalSpacing(int verticalSpacing) { VerticalSpacing = verticalSpacing; RequestLayout(); }
        public virtual int ColumnWidth { get; private set; }
        public virtual void SetColumnWidth(int columnWidth) { ColumnWidth = columnWidth; RequestLayout(); }
        public virtual StretchMode StretchMode { get; set; } = StretchMode.StretchColumnWidth;
        public virtual GravityFlags Gravity { get; set; } = GravityFlags.Left;
        int Columns(int width)
        {
            if (NumColumns > 0) return NumColumns;
            if (ColumnWidth > 0 && width > 0) return System.Math.Max(1, (width + HorizontalSpacing) / (ColumnWidth + HorizontalSpacing));
            return 2;
        }
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            int width = MeasureSpec.GetMode(widthMeasureSpec) == MeasureSpecMode.Unspecified ? ColumnWidth * System.Math.Max(1, NumColumns) + PaddingLeft + PaddingRight : MeasureSpec.GetSize(widthMeasureSpec);
            int cols = Columns(width - PaddingLeft - PaddingRight);
            // StretchMode and Gravity are never read here; the columns always split the width
            // evenly. A width of 300 with 3 columns and spacing 10 gives (300 - 20) / 3 = 93 per
            // column. Android uses ColumnWidth and spreads extra space by the stretch mode.
            int colW = System.Math.Max(0, (width - PaddingLeft - PaddingRight - (cols - 1) * HorizontalSpacing) / cols);
            var kids = Children.Where(c => c.Visibility != ViewStates.Gone).ToArray();
            int total = 0;
            for (int i = 0; i < kids.Length; i += cols)
            {
                int rowH = 0;
                for (int k = i; k < System.Math.Min(kids.Length, i + cols); k++)
                {
                    var lp = kids[k].LayoutParameters;
                    kids[k].Measure(MeasureSpec.MakeMeasureSpec(colW, MeasureSpecMode.Exactly), lp != null && lp.Height >= 0 ? MeasureSpec.MakeMeasureSpec(lp.Height, MeasureSpecMode.Exactly) : MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified));
                    rowH = System.Math.Max(rowH, kids[k].MeasuredHeight);
                }
                total += rowH + (i + cols < kids.Length ? VerticalSpacing : 0);
            }
            SetMeasuredDimension(ResolveSizeAndState(width, widthMeasureSpec, 0), ResolveSizeAndState(System.Math.Max(total + PaddingTop + PaddingBottom, SuggestedMinimumHeight), heightMeasureSpec, 0));
        }
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            int width = r - l - PaddingLeft - PaddingRight, cols = Columns(width);
            int colW = System.Math.Max(0, (width - (cols - 1) * HorizontalSpacing) / cols);
            var kids = Children.Where(c => c.Visibility != ViewStates.Gone).ToArray();
            int y = PaddingTop;
            for (int i = 0; i < kids.Length; i += cols)
            {
                int rowH = 0;
                for (int k = i; k < System.Math.Min(kids.Length, i + cols); k++)
                {
                    int x = PaddingLeft + (k - i) * (colW + HorizontalSpacing);
                    kids[k].Layout(x, y, x + kids[k].MeasuredWidth, y + kids[k].MeasuredHeight);
                    rowH = System.Math.Max(rowH, kids[k].MeasuredHeight);
                }
                y += rowH + VerticalSpacing;
            }
        }
    }

    // ---------- Popups and toasts ----------

    public class PopupWindow : Java.Lang.Object
    {
        // The popups that are showing, in the order they were shown (for the host's screen).
        internal static readonly List<PopupWindow> Showing = new List<PopupWindow>();
        View contentView;
        FrameLayout decor;
        IOnDismissListener onDismissListener;
        View.IOnTouchListener touchInterceptor;
        public PopupWindow() : this(null, 0, 0) { }
        public PopupWindow(Context context) : this(context, null) { }
        public PopupWindow(Context context, IAttributeSet attrs) { Context = context; }
        public PopupWindow(Context context, IAttributeSet attrs, int defStyleAttr) { Context = context; }
        public PopupWindow(View contentView) : this(contentView, 0, 0) { }
        public PopupWindow(int width, int height) : this(null, width, height) { }
        public PopupWindow(View contentView, int width, int height) : this(contentView, width, height, false) { }
        public PopupWindow(View contentView, int width, int height, bool focusable) { ContentView = contentView; Width = width; Height = height; Focusable = focusable; }
        protected PopupWindow(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public Context Context { get; private set; }
        public virtual View ContentView
        {
            get => contentView;
            set { if (IsShowing) return; contentView = value; if (Context == null && value != null) Context = value.Context; }
        }
        public virtual int Width { get; set; }
        public virtual int Height { get; set; }
        public virtual bool Focusable { get; set; }
        public virtual bool Touchable { get; set; } = true;
        public virtual bool OutsideTouchable { get; set; }
        public virtual bool ClippingEnabled { get; set; } = true;
        public virtual int AnimationStyle { get; set; } = -1;
        public virtual float Elevation { get; set; }
        public virtual int InputMethodMode { get; set; }
        public virtual SoftInput SoftInputMode { get; set; }
        public virtual Drawable Background { get; private set; }
        public virtual void SetBackgroundDrawable(Drawable background) { Background = background; }
        public virtual bool IsShowing { get; private set; }
        public virtual void SetTouchInterceptor(View.IOnTouchListener l) { touchInterceptor = l; }
        public virtual void SetOnDismissListener(IOnDismissListener l) { onDismissListener = l; }
        public event EventHandler DismissEvent;
        public View Anchor { get; private set; }
        public GravityFlags ShownGravity { get; private set; }
        public int ShownX { get; private set; }
        public int ShownY { get; private set; }
        public virtual void ShowAtLocation(View parent, GravityFlags gravity, int x, int y) { Anchor = parent; ShownGravity = gravity; ShownX = x; ShownY = y; Show(); }
        public virtual void ShowAsDropDown(View anchor) => ShowAsDropDown(anchor, 0, 0);
        public virtual void ShowAsDropDown(View anchor, int xoff, int yoff) => ShowAsDropDown(anchor, xoff, yoff, GravityFlags.Top | GravityFlags.Start);
        public virtual void ShowAsDropDown(View anchor, int xoff, int yoff, GravityFlags gravity)
        {
            var loc = new int[2];
            anchor.GetLocationInWindow(loc);
            Anchor = anchor; ShownGravity = gravity; ShownX = loc[0] + xoff; ShownY = loc[1] + anchor.Height + yoff;
            Show();
        }
        void Show()
        {
            if (IsShowing || contentView == null) return;
            IsShowing = true;
            decor = new PopupDecorView(Context ?? contentView.Context, this);
            var lp = new ViewGroup.LayoutParams(Width == 0 ? ViewGroup.LayoutParams.WrapContent : Width, Height == 0 ? ViewGroup.LayoutParams.WrapContent : Height);
            if (contentView.Parent is ViewGroup p) p.RemoveView(contentView);
            decor.AddView(contentView, lp);
            if (Background != null) decor.SetBackgroundDrawable(Background);
            Showing.Add(this);
            decor.DispatchAttachedToWindow();
        }
        public virtual void Update() { }
        /// <summary>
        /// The Update overloads only store the new values here; the shown popup is neither laid out
        /// again nor moved. Android's update changes the popup window at once.
        /// </summary>
        public virtual void Update(int width, int height) { Width = width; Height = height; }
        public virtual void Update(int x, int y, int width, int height) { ShownX = x; ShownY = y; Width = width; Height = height; }
        public virtual void Update(View anchor, int width, int height) { Anchor = anchor; Width = width; Height = height; }
        public virtual void Dismiss()
        {
            if (!IsShowing) return;
            IsShowing = false;
            Showing.Remove(this);
            decor?.DispatchDetachedFromWindow();
            decor?.RemoveViewInternal(contentView);
            decor = null;
            onDismissListener?.OnDismiss();
            DismissEvent?.Invoke(this, EventArgs.Empty);
        }
        internal View DecorView => decor;
        // The popup's root (PopupWindow.PopupDecorView): the touch interceptor sees the touches first, a touch outside dismisses.
        sealed class PopupDecorView : FrameLayout
        {
            readonly PopupWindow popup;
            public PopupDecorView(Context context, PopupWindow popup) : base(context) { this.popup = popup; }
            public override bool DispatchTouchEvent(MotionEvent e)
            {
                if (popup.touchInterceptor != null && popup.touchInterceptor.OnTouch(this, e)) return true;
                return base.DispatchTouchEvent(e);
            }
            public override bool OnTouchEvent(MotionEvent e)
            {
                float x = e.GetX(), y = e.GetY();
                if (e.ActionMasked == MotionEventActions.Down && (x < 0 || y < 0 || x >= Width || y >= Height) || e.ActionMasked == MotionEventActions.Outside) { popup.Dismiss(); return true; }
                return base.OnTouchEvent(e);
            }
        }
        public interface IOnDismissListener : IJavaObject, IDisposable { void OnDismiss(); }
    }

    public class Toast : Java.Lang.Object
    {
        ICharSequence text;
        public Toast(Context context) { Context = context; }
        protected Toast(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public Context Context { get; }
        public virtual ToastLength Duration { get; set; }
        public virtual View View { get; set; }
        public virtual GravityFlags Gravity { get; private set; } = GravityFlags.Bottom | GravityFlags.CenterHorizontal;
        public virtual int XOffset { get; private set; }
        public virtual int YOffset { get; private set; }
        public virtual void SetGravity(GravityFlags gravity, int xOffset, int yOffset) { Gravity = gravity; XOffset = xOffset; YOffset = yOffset; }
        public virtual void SetText(ICharSequence s) { text = s; }
        public void SetText(string s) => SetText(s == null ? null : (ICharSequence)new Java.Lang.String(s));
        public virtual void SetText(int resId) => SetText(Context.Resources.GetTextFormatted(resId));
        public static Toast MakeText(Context context, ICharSequence text, ToastLength duration) => new Toast(context) { text = text, Duration = duration };
        public static Toast MakeText(Context context, string text, ToastLength duration) => MakeText(context, text == null ? null : (ICharSequence)new Java.Lang.String(text), duration);
        public static Toast MakeText(Context context, int resId, ToastLength duration) => MakeText(context, context.Resources.GetTextFormatted(resId), duration);
        public virtual void Show()
        {
            var shown = text?.ToString() ?? (View as TextView)?.Text ?? View?.ToString();
            Console.WriteLine("Toast: " + shown);
        }
        public virtual void Cancel() { }
    }

    // ---------- Pickers ----------

    public class TimePicker : FrameLayout
    {
        int hour, minute;
        IOnTimeChangedListener listener;
        public TimePicker(Context context) : base(context) { var now = DateTime.Now; hour = now.Hour; minute = now.Minute; }
        public TimePicker(Context context, IAttributeSet attrs) : base(context, attrs) { var now = DateTime.Now; hour = now.Hour; minute = now.Minute; }
        protected TimePicker(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public virtual int Hour { get => hour; set { if (hour == value) return; hour = value; Changed(); } }
        public virtual int Minute { get => minute; set { if (minute == value) return; minute = value; Changed(); } }
        public virtual Java.Lang.Integer CurrentHour { get => new Java.Lang.Integer(hour); set => Hour = value.IntValue(); }
        public virtual Java.Lang.Integer CurrentMinute { get => new Java.Lang.Integer(minute); set => Minute = value.IntValue(); }
        public virtual bool Is24HourView { get; private set; }
        public virtual void SetIs24HourView(Java.Lang.Boolean is24HourView) { Is24HourView = is24HourView.BooleanValue(); }
        void Changed() { listener?.OnTimeChanged(this, hour, minute); TimeChanged?.Invoke(this, new TimeChangedEventArgs(this, hour, minute)); }
        public virtual void SetOnTimeChangedListener(IOnTimeChangedListener l) { listener = l; }
        public event EventHandler<TimeChangedEventArgs> TimeChanged;
        public interface IOnTimeChangedListener : IJavaObject, IDisposable { void OnTimeChanged(TimePicker view, int hourOfDay, int minute); }
        public class TimeChangedEventArgs : EventArgs
        {
            public TimeChangedEventArgs(TimePicker view, int hourOfDay, int minute) { View = view; HourOfDay = hourOfDay; Minute = minute; }
            public TimePicker View { get; }
            public int HourOfDay { get; }
            public int Minute { get; }
        }
    }

    public class DatePicker : FrameLayout
    {
        int year, month, day;
        IOnDateChangedListener listener;
        public DatePicker(Context context) : base(context) { var now = DateTime.Now; year = now.Year; month = now.Month - 1; day = now.Day; }
        public DatePicker(Context context, IAttributeSet attrs) : base(context, attrs) { var now = DateTime.Now; year = now.Year; month = now.Month - 1; day = now.Day; }
        protected DatePicker(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public virtual int Year => year;
        public virtual int Month => month;
        public virtual int DayOfMonth => day;
        public virtual long MinDate { get; set; } = -2208988800000L;
        public virtual long MaxDate { get; set; } = 4133894400000L;
        public virtual bool CalendarViewShown { get; set; }
        public virtual bool SpinnersShown { get; set; } = true;
        public virtual int FirstDayOfWeek { get; set; } = 1;
        public virtual void Init(int year, int monthOfYear, int dayOfMonth, IOnDateChangedListener onDateChangedListener) { this.year = year; month = monthOfYear; day = dayOfMonth; listener = onDateChangedListener; }
        // Like Android, a date outside [MinDate, MaxDate] is clamped to the range.
        public virtual void UpdateDate(int year, int month, int dayOfMonth)
        {
            // A day the month does not have, such as 31 in April, or a month of 12 or more, makes
            // DateTimeOffset throw ArgumentOutOfRangeException here. Android's lenient Calendar
            // rolls such a date over into the next month.
            var date = new DateTimeOffset(year, month + 1, dayOfMonth, 0, 0, 0, TimeSpan.Zero).ToUnixTimeMilliseconds();
            date = System.Math.Max(MinDate, System.Math.Min(MaxDate, date));
            var d = DateTimeOffset.FromUnixTimeMilliseconds(date).UtcDateTime;
            if (d.Year == this.year && d.Month - 1 == this.month && d.Day == day) return;
            this.year = d.Year; this.month = d.Month - 1; day = d.Day;
            listener?.OnDateChanged(this, this.year, this.month, day);
            DateChanged?.Invoke(this, new DateChangedEventArgs(this, this.year, this.month, day));
        }
        public event EventHandler<DateChangedEventArgs> DateChanged;
        public interface IOnDateChangedListener : IJavaObject, IDisposable { void OnDateChanged(DatePicker view, int year, int monthOfYear, int dayOfMonth); }
        public class DateChangedEventArgs : EventArgs
        {
            public DateChangedEventArgs(DatePicker view, int year, int monthOfYear, int dayOfMonth) { View = view; Year = year; MonthOfYear = monthOfYear; DayOfMonth = dayOfMonth; }
            public DatePicker View { get; }
            public int Year { get; }
            public int MonthOfYear { get; }
            public int DayOfMonth { get; }
        }
    }
}
