// Stand-in for Xamarin.Android (Mono.Android): Android.Graphics.Drawables. Plain: drawables keep bounds, state,
// colours and layers; Draw draws nothing.
using System;
using System.Collections.Generic;
using Android.Content.Res;
using Android.Graphics.Drawables.Shapes;

namespace Android.Graphics.Drawables
{
    public enum ShapeType { Rectangle = 0, Oval = 1, Line = 2, Ring = 3 }
    public enum GradientType { LinearGradient = 0, RadialGradient = 1, SweepGradient = 2 }

    public abstract class Drawable : Java.Lang.Object
    {
        Rect bounds = new Rect();
        int[] state = new int[0];
        ColorFilter colorFilter;
        public virtual Rect Bounds { get => bounds; set => SetBounds(value.Left, value.Top, value.Right, value.Bottom); }
        public virtual void SetBounds(int left, int top, int right, int bottom)
        {
            if (bounds.Left == left && bounds.Top == top && bounds.Right == right && bounds.Bottom == bottom) return;
            bounds = new Rect(left, top, right, bottom);
            OnBoundsChange(bounds);
        }
        public virtual void SetBounds(Rect bounds) { SetBounds(bounds.Left, bounds.Top, bounds.Right, bounds.Bottom); }
        public Rect CopyBounds() => new Rect(bounds);
        protected virtual void OnBoundsChange(Rect bounds) { }
        public abstract void Draw(Canvas canvas);
        public abstract int Opacity { get; }
        public virtual int Alpha { get; set; } = 255;
        public virtual int IntrinsicWidth => -1;
        public virtual int IntrinsicHeight => -1;
        public virtual int MinimumWidth => Math.Max(0, IntrinsicWidth);
        public virtual int MinimumHeight => Math.Max(0, IntrinsicHeight);
        public virtual Drawable Mutate() => this;
        public virtual ColorFilter ColorFilter => colorFilter;
        public virtual void SetColorFilter(ColorFilter colorFilter) { this.colorFilter = colorFilter; }
        public virtual void SetColorFilter(Color color, PorterDuff.Mode mode) { SetColorFilter(new PorterDuffColorFilter(color, mode)); }
        public virtual void ClearColorFilter() { SetColorFilter((ColorFilter)null); }
        public virtual void SetTint(int tintColor) { }
        public virtual void SetTintList(ColorStateList tint) { }
        public virtual bool IsStateful => false;
        public virtual bool SetState(int[] stateSet)
        {
            if (stateSet == null) stateSet = new int[0];
            bool same = state.Length == stateSet.Length;
            for (int i = 0; same && i < state.Length; i++) same = state[i] == stateSet[i];
            if (same) return false;
            state = (int[])stateSet.Clone();
            return OnStateChange(state);
        }
        public virtual int[] GetState() => state;
        protected virtual bool OnStateChange(int[] state) => false;
        public virtual Drawable Current => this;
        public int Level { get; private set; }
        public bool SetLevel(int level) { if (Level == level) return false; Level = level; return OnLevelChange(level); }
        protected virtual bool OnLevelChange(int level) => false;
        public virtual bool IsVisible { get; private set; } = true;
        public virtual bool SetVisible(bool visible, bool restart) { bool changed = IsVisible != visible; IsVisible = visible; return changed; }
        public virtual bool GetPadding(Rect padding) { padding.Set(0, 0, 0, 0); return false; }
        public virtual ICallback Callback { get; private set; }
        public void SetCallback(ICallback cb) { Callback = cb; }
        public virtual void InvalidateSelf() { Callback?.InvalidateDrawable(this); }
        public virtual ConstantState GetConstantState() => null;

        public interface ICallback : Android.Runtime.IJavaObject, IDisposable
        {
            void InvalidateDrawable(Drawable who);
            void ScheduleDrawable(Drawable who, Java.Lang.IRunnable what, long when);
            void UnscheduleDrawable(Drawable who, Java.Lang.IRunnable what);
        }
        public abstract class ConstantState : Java.Lang.Object
        {
            public abstract Drawable NewDrawable();
            public virtual Drawable NewDrawable(Resources res) => NewDrawable();
        }
    }

    public class ColorDrawable : Drawable
    {
        Color color;
        int alpha = 255;
        public ColorDrawable() { }
        public ColorDrawable(Color color) { this.color = color; }
        public virtual Color Color { get => color; set => color = value; }
        public override int Alpha { get => alpha; set => alpha = value; }
        public override int Opacity => color.A == 255 && alpha == 255 ? (int)Format.Opaque : color.A == 0 || alpha == 0 ? (int)Format.Transparent : (int)Format.Translucent;
        public override void Draw(Canvas canvas) { }
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable() { }
        public BitmapDrawable(Bitmap bitmap) { Bitmap = bitmap; }
        public BitmapDrawable(Resources res, Bitmap bitmap) { Bitmap = bitmap; }
        public Bitmap Bitmap { get; private set; }
        public virtual Paint Paint { get; } = new Paint(PaintFlags.FilterBitmap | PaintFlags.Dither);
        public override int IntrinsicWidth => Bitmap?.Width ?? -1;
        public override int IntrinsicHeight => Bitmap?.Height ?? -1;
        public override int Opacity => Bitmap == null || Bitmap.HasAlpha ? (int)Format.Translucent : (int)Format.Opaque;
        public override void Draw(Canvas canvas) { }
    }

    public class GradientDrawable : Drawable
    {
        public GradientDrawable() { }
        public GradientDrawable(Orientation orientation, int[] colors) { CurrentOrientation = orientation; Colors = colors; }
        public virtual Orientation CurrentOrientation { get; private set; } = Orientation.TopBottom;
        public int[] Colors { get; private set; }
        public ColorStateList ColorList { get; private set; }
        public int SolidColor { get; private set; }
        public ShapeType Shape { get; private set; }
        public GradientType GradientType { get; private set; }
        public float CornerRadius { get; private set; }
        public float[] CornerRadii { get; private set; }
        public float GradientRadius { get; private set; } = 0.5f;
        public float GradientCenterX { get; private set; } = 0.5f;
        public float GradientCenterY { get; private set; } = 0.5f;
        public int StrokeWidth { get; private set; }
        public int StrokeColor { get; private set; }
        int width = -1, height = -1;
        public virtual void SetColor(int argb) { Colors = null; ColorList = null; SolidColor = argb; }
        public virtual void SetColor(ColorStateList colorStateList) { Colors = null; ColorList = colorStateList; }
        public virtual void SetColors(int[] colors) { Colors = colors; ColorList = null; }
        public virtual void SetOrientation(Orientation orientation) { CurrentOrientation = orientation; }
        public virtual void SetShape(ShapeType shape) { Shape = shape; }
        public virtual void SetGradientType(GradientType gradient) { GradientType = gradient; }
        public virtual void SetGradientCenter(float x, float y) { GradientCenterX = x; GradientCenterY = y; }
        public virtual void SetGradientRadius(float gradientRadius) { GradientRadius = gradientRadius; }
        public virtual void SetCornerRadius(float radius) { CornerRadius = radius; CornerRadii = null; }
        public virtual void SetCornerRadii(float[] radii) { CornerRadii = radii; }
        public virtual void SetStroke(int width, int color) { StrokeWidth = width; StrokeColor = color; }
        public virtual void SetStroke(int width, int color, float dashWidth, float dashGap) { StrokeWidth = width; StrokeColor = color; }
        public virtual void SetStroke(int width, ColorStateList colorStateList) { StrokeWidth = width; StrokeColor = 0; }
        public virtual void SetSize(int width, int height) { this.width = width; this.height = height; }
        public override int IntrinsicWidth => width;
        public override int IntrinsicHeight => height;
        public override int Opacity => (int)Format.Translucent;
        public override void Draw(Canvas canvas) { }

        public sealed class Orientation : Java.Lang.Object
        {
            readonly string name; Orientation(string name) { this.name = name; } public string Name() => name; public override string ToString() => name;
            public static readonly Orientation TopBottom = new Orientation("TOP_BOTTOM"), TrBl = new Orientation("TR_BL"), RightLeft = new Orientation("RIGHT_LEFT"),
                BrTl = new Orientation("BR_TL"), BottomTop = new Orientation("BOTTOM_TOP"), BlTr = new Orientation("BL_TR"), LeftRight = new Orientation("LEFT_RIGHT"), TlBr = new Orientation("TL_BR");
        }
    }

    public class LayerDrawable : Drawable
    {
        class Layer { public Drawable Drawable; public int Id = -1, L, T, R, B; }
        readonly List<Layer> layers = new List<Layer>();
        public LayerDrawable(Drawable[] layers)
        {
            if (layers == null) throw new ArgumentNullException(nameof(layers));
            foreach (var d in layers) this.layers.Add(new Layer { Drawable = d });
        }
        public virtual int NumberOfLayers => layers.Count;
        public virtual Drawable GetDrawable(int index) => layers[index].Drawable;
        public virtual int GetId(int index) => layers[index].Id;
        public virtual void SetId(int index, int id) { layers[index].Id = id; }
        public virtual Drawable FindDrawableByLayerId(int id) { for (int i = layers.Count - 1; i >= 0; i--) if (layers[i].Id == id) return layers[i].Drawable; return null; }
        public virtual bool SetDrawableByLayerId(int id, Drawable drawable)
        {
            foreach (var l in layers) if (l.Id == id) { l.Drawable = drawable; return true; }
            return false;
        }
        public virtual int AddLayer(Drawable dr) { layers.Add(new Layer { Drawable = dr }); return layers.Count - 1; }
        public virtual void SetLayerInset(int index, int l, int t, int r, int b) { var x = layers[index]; x.L = l; x.T = t; x.R = r; x.B = b; OnBoundsChange(Bounds); }
        protected override void OnBoundsChange(Rect bounds)
        {
            foreach (var l in layers) l.Drawable?.SetBounds(bounds.Left + l.L, bounds.Top + l.T, bounds.Right - l.R, bounds.Bottom - l.B);
        }
        protected override bool OnStateChange(int[] state) { bool changed = false; foreach (var l in layers) if (l.Drawable != null) changed |= l.Drawable.SetState(state); return changed; }
        public override bool IsStateful { get { foreach (var l in layers) if (l.Drawable != null && l.Drawable.IsStateful) return true; return false; } }
        public override int IntrinsicWidth { get { int w = -1; foreach (var l in layers) if (l.Drawable != null) w = Math.Max(w, l.Drawable.IntrinsicWidth + l.L + l.R); return w; } }
        public override int IntrinsicHeight { get { int h = -1; foreach (var l in layers) if (l.Drawable != null) h = Math.Max(h, l.Drawable.IntrinsicHeight + l.T + l.B); return h; } }
        public override Drawable Mutate() { foreach (var l in layers) l.Drawable?.Mutate(); return this; }
        public override void SetColorFilter(ColorFilter colorFilter) { base.SetColorFilter(colorFilter); foreach (var l in layers) l.Drawable?.SetColorFilter(colorFilter); }
        public override int Opacity => (int)Format.Translucent;
        public override void Draw(Canvas canvas) { foreach (var l in layers) l.Drawable?.Draw(canvas); }
    }

    public class StateListDrawable : Drawable
    {
        readonly List<KeyValuePair<int[], Drawable>> states = new List<KeyValuePair<int[], Drawable>>();
        Drawable current;
        public StateListDrawable() { }
        public virtual void AddState(int[] stateSet, Drawable drawable) { states.Add(new KeyValuePair<int[], Drawable>(stateSet ?? new int[0], drawable)); if (current == null) OnStateChange(GetState()); }
        public override bool IsStateful => true;
        public override Drawable Current => current ?? this;
        public int StateCount => states.Count;
        protected override bool OnStateChange(int[] state)
        {
            Drawable found = null;
            foreach (var s in states) if (Matches(s.Key, state)) { found = s.Value; break; }
            bool changed = found != current;
            current = found;
            current?.SetBounds(Bounds);
            return changed;
        }
        static bool Matches(int[] spec, int[] state)
        {
            // As android.util.StateSet.stateSetMatches: every positive id must be present, every negative one absent.
            foreach (int s in spec)
            {
                if (s == 0) break;
                bool present = Array.IndexOf(state, Math.Abs(s)) >= 0;
                if (s > 0 != present) return false;
            }
            return true;
        }
        protected override void OnBoundsChange(Rect bounds) { current?.SetBounds(bounds); }
        public override int IntrinsicWidth => current?.IntrinsicWidth ?? -1;
        public override int IntrinsicHeight => current?.IntrinsicHeight ?? -1;
        public override int Opacity => current?.Opacity ?? (int)Format.Transparent;
        public override void Draw(Canvas canvas) { current?.Draw(canvas); }
    }

    public class ShapeDrawable : Drawable
    {
        public ShapeDrawable() { }
        public ShapeDrawable(Shape s) { Shape = s; }
        public virtual Shape Shape { get; set; }
        public virtual Paint Paint { get; } = new Paint();
        public override int Opacity => (int)Format.Translucent;
        public override void Draw(Canvas canvas) { }
    }
}
