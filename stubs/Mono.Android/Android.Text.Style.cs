// Stand-in for Xamarin.Android (Mono.Android): Android.Text.Style. Plain: spans keep their values and update the
// TextPaint as Android does; nothing is drawn.
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Views;
using Java.Lang;

namespace Android.Text.Style
{
    public enum SpanAlign { Bottom = 0, Baseline = 1, Center = 2 }

    public interface IUpdateAppearance : IJavaObject, IDisposable { }
    public interface IUpdateLayout : IUpdateAppearance { }
    public interface IParagraphStyle : IJavaObject, IDisposable { }
    public interface ILineBackgroundSpan : IParagraphStyle
    {
        void DrawBackground(Canvas canvas, Paint paint, int left, int right, int top, int baseline, int bottom, ICharSequence text, int start, int end, int lineNumber);
    }
    public interface ILeadingMarginSpan : IParagraphStyle
    {
        int GetLeadingMargin(bool first);
        void DrawLeadingMargin(Canvas c, Paint p, int x, int dir, int top, int baseline, int bottom, ICharSequence text, int start, int end, bool first, Layout layout);
    }
    public interface IAlignmentSpan : IParagraphStyle { Layout.Alignment Alignment { get; } }
    public interface ILineHeightSpan : IParagraphStyle
    {
        void ChooseHeight(ICharSequence text, int start, int end, int spanstartv, int lineHeight, Paint.FontMetricsInt fm);
    }

    public abstract class CharacterStyle : Java.Lang.Object
    {
        protected CharacterStyle() { }
        protected CharacterStyle(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public abstract void UpdateDrawState(TextPaint tp);
        public virtual CharacterStyle Underlying => this;
        /// <summary>
        /// Returns the span itself, unlike Android, which wraps it in a new object so that one
        /// style can be set on a text twice.
        /// </summary>
        public static CharacterStyle Wrap(CharacterStyle cs) => cs;
    }

    public abstract class MetricAffectingSpan : CharacterStyle, IUpdateLayout
    {
        protected MetricAffectingSpan() { }
        protected MetricAffectingSpan(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public abstract void UpdateMeasureState(TextPaint p);
    }

    public abstract class ClickableSpan : CharacterStyle, IUpdateAppearance
    {
        protected ClickableSpan() { }
        protected ClickableSpan(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public abstract void OnClick(View widget);
        public override void UpdateDrawState(TextPaint ds) { ds.Color = new Color(ds.LinkColor); ds.UnderlineText = true; }
    }

    public class URLSpan : ClickableSpan
    {
        public URLSpan(string url) { URL = url; }
        public string URL { get; }
        // Opening the link is the host's part (an ACTION_VIEW intent on Android): the span starts that intent.
        public override void OnClick(View widget)
        {
            var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(URL));
            // A null widget or context skips the launch, where Android would throw.
            widget?.Context?.StartActivity(intent);
        }
    }

    public class ForegroundColorSpan : CharacterStyle, IUpdateAppearance
    {
        public ForegroundColorSpan(Color color) { ForegroundColor = color.ToArgb(); }
        public int ForegroundColor { get; }
        public override void UpdateDrawState(TextPaint ds) { ds.Color = new Color(ForegroundColor); }
    }

    public class BackgroundColorSpan : CharacterStyle, IUpdateAppearance
    {
        public BackgroundColorSpan(Color color) { BackgroundColor = color.ToArgb(); }
        public int BackgroundColor { get; }
        public override void UpdateDrawState(TextPaint ds) { ds.BgColor = BackgroundColor; }
    }

    public class UnderlineSpan : CharacterStyle, IUpdateAppearance
    {
        public override void UpdateDrawState(TextPaint ds) { ds.UnderlineText = true; }
    }

    public class StrikethroughSpan : CharacterStyle, IUpdateAppearance
    {
        public override void UpdateDrawState(TextPaint ds) { ds.StrikeThruText = true; }
    }

    public class StyleSpan : MetricAffectingSpan
    {
        public StyleSpan(TypefaceStyle style) { Style = style; }
        public TypefaceStyle Style { get; }
        public override void UpdateDrawState(TextPaint ds) => Apply(ds);
        public override void UpdateMeasureState(TextPaint paint) => Apply(paint);
        void Apply(Paint paint)
        {
            var old = paint.Typeface;
            var want = (old?.Style ?? TypefaceStyle.Normal) | Style;
            var tf = old == null ? Typeface.DefaultFromStyle(want) : Typeface.Create(old, want);
            var fake = want & ~tf.Style;
            if ((fake & TypefaceStyle.Bold) != 0) paint.FakeBoldText = true;
            if ((fake & TypefaceStyle.Italic) != 0) paint.TextSkewX = -0.25f;
            paint.SetTypeface(tf);
        }
    }

    public class AbsoluteSizeSpan : MetricAffectingSpan
    {
        public AbsoluteSizeSpan(int size) : this(size, false) { }
        public AbsoluteSizeSpan(int size, bool dip) { Size = size; Dip = dip; }
        public int Size { get; }
        public bool Dip { get; }
        public override void UpdateDrawState(TextPaint ds) => UpdateMeasureState(ds);
        public override void UpdateMeasureState(TextPaint ds) { ds.TextSize = Dip ? Size * ds.Density : Size; }
    }

    public class RelativeSizeSpan : MetricAffectingSpan
    {
        public RelativeSizeSpan(float proportion) { SizeChange = proportion; }
        public float SizeChange { get; }
        public override void UpdateDrawState(TextPaint ds) { ds.TextSize = ds.TextSize * SizeChange; }
        public override void UpdateMeasureState(TextPaint ds) { ds.TextSize = ds.TextSize * SizeChange; }
    }

    public class SuperscriptSpan : MetricAffectingSpan
    {
        public override void UpdateDrawState(TextPaint tp) { tp.BaselineShift += (int)(tp.Ascent() / 2); }
        public override void UpdateMeasureState(TextPaint tp) { tp.BaselineShift += (int)(tp.Ascent() / 2); }
    }

    public class SubscriptSpan : MetricAffectingSpan
    {
        public override void UpdateDrawState(TextPaint tp) { tp.BaselineShift -= (int)(tp.Ascent() / 2); }
        public override void UpdateMeasureState(TextPaint tp) { tp.BaselineShift -= (int)(tp.Ascent() / 2); }
    }

    public abstract class ReplacementSpan : MetricAffectingSpan
    {
        protected ReplacementSpan() { }
        protected ReplacementSpan(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public abstract int GetSize(Paint paint, ICharSequence text, int start, int end, Paint.FontMetricsInt fm);
        public abstract void Draw(Canvas canvas, ICharSequence text, int start, int end, float x, int top, int y, int bottom, Paint paint);
        public override void UpdateMeasureState(TextPaint p) { }
        public override void UpdateDrawState(TextPaint ds) { }
    }

    public abstract class DynamicDrawableSpan : ReplacementSpan
    {
        protected DynamicDrawableSpan() : this(SpanAlign.Bottom) { }
        protected DynamicDrawableSpan(SpanAlign verticalAlignment) { VerticalAlignment = verticalAlignment; }
        protected DynamicDrawableSpan(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public virtual SpanAlign VerticalAlignment { get; }
        public abstract Drawable Drawable { get; }
        public override int GetSize(Paint paint, ICharSequence text, int start, int end, Paint.FontMetricsInt fm)
        {
            var rect = Drawable.Bounds;
            if (fm != null) { fm.Ascent = -rect.Bottom; fm.Descent = 0; fm.Top = fm.Ascent; fm.Bottom = 0; }
            return rect.Right;
        }
        public override void Draw(Canvas canvas, ICharSequence text, int start, int end, float x, int top, int y, int bottom, Paint paint)
        {
            var b = Drawable;
            canvas.Save();
            int transY = bottom - b.Bounds.Bottom;
            if (VerticalAlignment == SpanAlign.Baseline) transY -= paint.GetFontMetricsInt().Descent;
            else if (VerticalAlignment == SpanAlign.Center) transY = (bottom - top) / 2 - b.Bounds.Height() / 2;
            canvas.Translate(x, transY);
            b.Draw(canvas);
            canvas.Restore();
        }
    }

    public class ImageSpan : DynamicDrawableSpan
    {
        readonly Drawable drawable;
        public ImageSpan(Drawable drawable) : this(drawable, SpanAlign.Bottom) { }
        public ImageSpan(Drawable drawable, SpanAlign verticalAlignment) : base(verticalAlignment) { this.drawable = drawable; }
        public ImageSpan(Drawable drawable, string source) : this(drawable, source, SpanAlign.Bottom) { }
        public ImageSpan(Drawable drawable, string source, SpanAlign verticalAlignment) : base(verticalAlignment) { this.drawable = drawable; Source = source; }
        public ImageSpan(Context context, Bitmap bitmap) : this(context, bitmap, SpanAlign.Bottom) { }
        public ImageSpan(Context context, Bitmap bitmap, SpanAlign verticalAlignment) : base(verticalAlignment)
        {
            drawable = new BitmapDrawable(context?.Resources, bitmap);
            drawable.SetBounds(0, 0, bitmap?.Width ?? 0, bitmap?.Height ?? 0);
        }
        public ImageSpan(Context context, int resourceId) : this(context, resourceId, SpanAlign.Bottom) { }
        public ImageSpan(Context context, int resourceId, SpanAlign verticalAlignment) : base(verticalAlignment)
        {
            // The drawable is loaded here, so a missing resource throws from the constructor,
            // unlike Android, which loads it on first use and only logs a failure.
            drawable = context.Resources.GetDrawable(resourceId);
            drawable.SetBounds(0, 0, System.Math.Max(0, drawable.IntrinsicWidth), System.Math.Max(0, drawable.IntrinsicHeight));
        }
        protected ImageSpan(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public override Drawable Drawable => drawable;
        public virtual string Source { get; }
    }
}
