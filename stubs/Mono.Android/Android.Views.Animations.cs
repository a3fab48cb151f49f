// Stand-in for Xamarin.Android (Mono.Android): Android.Views.Animations. Plain: nothing is drawn, so a view animation
// runs no frames: it starts when View.StartAnimation is called and, once its time (offset + duration x repeats) has
// passed on the main looper, applies its end transformation (ApplyTransformation with the interpolated time 1) and ends,
// raising the listener and events as Android does. AnimationUtils reads the <set>/<alpha>/<scale>/<translate>/<rotate>
// anim XML the resources hold.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Java.Lang;

namespace Android.Views.Animations
{
    public enum Dimension { Absolute = 0, RelativeToSelf = 1, RelativeToParent = 2 }
    public enum RepeatMode { Restart = 1, Reverse = 2 }
    public enum ZAdjustment { Normal = 0, Top = 1, Bottom = -1 }
    [Flags] public enum TransformationTypes { Identity = 0, Alpha = 1, Matrix = 2, Both = 3 }

    public class Transformation : Java.Lang.Object
    {
        public Transformation() { Clear(); }
        public float Alpha { get; set; }
        public Matrix Matrix { get; private set; }
        public TransformationTypes TransformationType { get; set; }
        public void Clear() { Alpha = 1f; Matrix = new Matrix(); TransformationType = TransformationTypes.Both; }
        public void Set(Transformation t) { Alpha = t.Alpha; Matrix = new Matrix(t.Matrix); TransformationType = t.TransformationType; }
        /// <summary>
        /// Unlike Android, where compose multiplies the alpha and also pre-concatenates the other
        /// transformation's matrix, this stub multiplies only the alpha. Matrix is left untouched,
        /// so a composed transformation (as AnimationSet builds) carries no scale, rotation or
        /// translation.
        /// </summary>
        public void Compose(Transformation t) { Alpha *= t.Alpha; }
    }

    public abstract class Animation : Java.Lang.Object
    {
        public const int StartOnFirstFrame = -1;
        public const int Infinite = -1;
        IAnimationListener listener;
        int runId;
        View target;
        public Animation() { }
        /// <summary>
        /// In Android this constructor reads duration, offset, fill, repeat and interpolator
        /// attributes from attrs. This stub ignores both arguments, so every property keeps its
        /// default.
        /// </summary>
        public Animation(Context context, IAttributeSet attrs) { }
        protected Animation(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public virtual long Duration { get; set; }
        public virtual long StartOffset { get; set; }
        public virtual long StartTime { get; set; } = StartOnFirstFrame;
        public virtual bool FillAfter { get; set; }
        public virtual bool FillBefore { get; set; } = true;
        public virtual bool FillEnabled { get; set; }
        public virtual int RepeatCount { get; set; }
        public virtual RepeatMode RepeatMode { get; set; } = RepeatMode.Restart;
        public virtual ZAdjustment ZAdjustment { get; set; }
        public virtual IInterpolator Interpolator { get; set; }
        public virtual bool DetachWallpaper { get; set; }
        public virtual Color BackgroundColor { get; set; }
        public virtual bool HasStarted { get; private set; }
        public virtual bool HasEnded { get; private set; }
        public virtual bool IsInitialized { get; private set; }
        public virtual void SetInterpolator(IInterpolator i) { Interpolator = i; }
        public virtual void SetInterpolator(Context context, int resID) { Interpolator = AnimationUtils.LoadInterpolator(context, resID); }
        public virtual long ComputeDurationHint() => (StartOffset + Duration) * (RepeatCount < 0 ? 1 : RepeatCount + 1);
        public virtual bool WillChangeBounds() => true;
        public virtual bool WillChangeTransformationMatrix() => true;
        public virtual void Initialize(int width, int height, int parentWidth, int parentHeight) { IsInitialized = true; }
        public virtual void Reset() { HasStarted = HasEnded = false; IsInitialized = false; StartTime = StartOnFirstFrame; runId++; }
        public virtual void Start() { StartTime = StartOnFirstFrame; }
        public virtual void StartNow() { StartTime = Android.OS.SystemClock.UptimeMillis(); }
        public virtual void Cancel()
        {
            if (HasStarted && !HasEnded) { HasEnded = true; runId++; FireEnd(); }
            StartTime = long.MinValue;
        }
        protected virtual void ApplyTransformation(float interpolatedTime, Transformation t) { }
        protected virtual void EnsureInterpolator() { if (Interpolator == null) Interpolator = new AccelerateDecelerateInterpolator(); }
        protected float ResolveSize(Dimension type, float value, int size, int parentSize)
            => type == Dimension.RelativeToSelf ? size * value : type == Dimension.RelativeToParent ? parentSize * value : value;
        /// <summary>
        /// Android's version also counts repeats, honours FillBefore, FillAfter and FillEnabled,
        /// and fires the listeners. It returns true until the last repeat ends. This stub handles
        /// one pass only: it always clamps to 0..1, always applies the transformation, fires
        /// nothing, and returns false once one duration has passed. E.g. with duration 300 and
        /// start 1000, it returns false at 1300 even when RepeatCount is 2.
        /// </summary>
        public virtual bool GetTransformation(long currentTime, Transformation outTransformation)
        {
            if (StartTime == StartOnFirstFrame) StartTime = currentTime;
            long duration = Duration;
            float normalized = duration != 0 ? (float)(currentTime - (StartTime + StartOffset)) / duration : currentTime < StartTime ? 0f : 1f;
            bool expired = normalized >= 1f;
            normalized = System.Math.Max(System.Math.Min(normalized, 1f), 0f);
            EnsureInterpolator();
            ApplyTransformation(Interpolator.GetInterpolation(normalized), outTransformation);
            return !expired;
        }

        public event EventHandler<AnimationStartEventArgs> AnimationStart;
        public event EventHandler<AnimationEndEventArgs> AnimationEnd;
        public event EventHandler<AnimationRepeatEventArgs> AnimationRepeat;
        public virtual void SetAnimationListener(IAnimationListener listener) { this.listener = listener; }
        void FireStart() { listener?.OnAnimationStart(this); AnimationStart?.Invoke(this, new AnimationStartEventArgs(this)); }
        void FireEnd() { listener?.OnAnimationEnd(this); AnimationEnd?.Invoke(this, new AnimationEndEventArgs(this)); }
        void FireRepeat() { listener?.OnAnimationRepeat(this); AnimationRepeat?.Invoke(this, new AnimationRepeatEventArgs(this)); }

        // View.StartAnimation: starts now, ends (end transformation applied) after its time on the main looper.
        internal void Run(View view)
        {
            int id = ++runId;
            target = view;
            HasStarted = true; HasEnded = false;
            var parent = view.Parent as View;
            Initialize(view.Width, view.Height, parent?.Width ?? 0, parent?.Height ?? 0);
            StartTime = Android.OS.SystemClock.UptimeMillis();
            FireStart();
            if (RepeatCount < 0) return; // an infinite animation never ends by itself
            for (int i = 1; i <= RepeatCount; i++) view.PostDelayed(() => { if (id == runId) FireRepeat(); }, StartOffset + Duration * i);
            view.PostDelayed(() => { if (id == runId) Finish(view); }, StartOffset + Duration * (RepeatCount + 1));
        }
        void Finish(View view)
        {
            EnsureInterpolator();
            bool reversedAtEnd = RepeatMode == RepeatMode.Reverse && RepeatCount % 2 == 1;
            var t = new Transformation();
            ApplyTransformation(Interpolator.GetInterpolation(reversedAtEnd ? 0f : 1f), t);
            HasEnded = true;
            view.DispatchAnimationEnd();
            if (!FillAfter && view.Animation == this) view.Animation = null;
            view.Invalidate();
            FireEnd();
        }
        internal void ApplyAt(float interpolatedTime, Transformation t) => ApplyTransformation(interpolatedTime, t);
        internal void Detach(View view) { if (target == view && HasStarted && !HasEnded) Cancel(); }

        public interface IAnimationListener : IJavaObject, IDisposable
        {
            void OnAnimationEnd(Animation animation);
            void OnAnimationRepeat(Animation animation);
            void OnAnimationStart(Animation animation);
        }
        public class AnimationStartEventArgs : EventArgs { public AnimationStartEventArgs(Animation animation) { Animation = animation; } public Animation Animation { get; } }
        public class AnimationEndEventArgs : EventArgs { public AnimationEndEventArgs(Animation animation) { Animation = animation; } public Animation Animation { get; } }
        public class AnimationRepeatEventArgs : EventArgs { public AnimationRepeatEventArgs(Animation animation) { Animation = animation; } public Animation Animation { get; } }
    }

    public class AlphaAnimation : Animation
    {
        readonly float from, to;
        public AlphaAnimation(float fromAlpha, float toAlpha) { from = fromAlpha; to = toAlpha; }
        /// <summary>
        /// Android reads fromAlpha and toAlpha from attrs here. This stub ignores attrs and fixes
        /// both at 1.
        /// </summary>
        public AlphaAnimation(Context context, IAttributeSet attrs) : base(context, attrs) { from = to = 1f; }
        protected override void ApplyTransformation(float interpolatedTime, Transformation t) { t.Alpha = from + (to - from) * interpolatedTime; }
        public override bool WillChangeBounds() => false;
        public override bool WillChangeTransformationMatrix() => false;
    }

    public class ScaleAnimation : Animation
    {
        readonly float fromX, toX, fromY, toY, pivotXValue, pivotYValue;
        readonly Dimension pivotXType, pivotYType;
        float pivotX, pivotY;
        public ScaleAnimation(float fromX, float toX, float fromY, float toY) : this(fromX, toX, fromY, toY, Dimension.Absolute, 0, Dimension.Absolute, 0) { }
        public ScaleAnimation(float fromX, float toX, float fromY, float toY, float pivotX, float pivotY) : this(fromX, toX, fromY, toY, Dimension.Absolute, pivotX, Dimension.Absolute, pivotY) { }
        public ScaleAnimation(float fromX, float toX, float fromY, float toY, Dimension pivotXType, float pivotXValue, Dimension pivotYType, float pivotYValue)
        {
            this.fromX = fromX; this.toX = toX; this.fromY = fromY; this.toY = toY;
            this.pivotXType = pivotXType; this.pivotXValue = pivotXValue; this.pivotYType = pivotYType; this.pivotYValue = pivotYValue;
        }
        /// <summary>
        /// Android reads the scales and pivots from attrs. This stub fixes all four scales at 1 and
        /// both pivots at absolute 0.
        /// </summary>
        public ScaleAnimation(Context context, IAttributeSet attrs) : base(context, attrs) { fromX = toX = fromY = toY = 1f; }
        public override void Initialize(int width, int height, int parentWidth, int parentHeight)
        {
            base.Initialize(width, height, parentWidth, parentHeight);
            pivotX = ResolveSize(pivotXType, pivotXValue, width, parentWidth);
            pivotY = ResolveSize(pivotYType, pivotYValue, height, parentHeight);
        }
        protected override void ApplyTransformation(float interpolatedTime, Transformation t)
        {
            float sx = fromX + (toX - fromX) * interpolatedTime, sy = fromY + (toY - fromY) * interpolatedTime;
            t.Matrix.SetScale(sx, sy, pivotX, pivotY);
        }
    }

    public class TranslateAnimation : Animation
    {
        readonly Dimension fromXType, toXType, fromYType, toYType;
        readonly float fromXValue, toXValue, fromYValue, toYValue;
        float fromXDelta, toXDelta, fromYDelta, toYDelta;
        public TranslateAnimation(float fromXDelta, float toXDelta, float fromYDelta, float toYDelta)
            : this(Dimension.Absolute, fromXDelta, Dimension.Absolute, toXDelta, Dimension.Absolute, fromYDelta, Dimension.Absolute, toYDelta) { }
        public TranslateAnimation(Dimension fromXType, float fromXValue, Dimension toXType, float toXValue, Dimension fromYType, float fromYValue, Dimension toYType, float toYValue)
        {
            this.fromXType = fromXType; this.fromXValue = fromXValue; this.toXType = toXType; this.toXValue = toXValue;
            this.fromYType = fromYType; this.fromYValue = fromYValue; this.toYType = toYType; this.toYValue = toYValue;
            fromXDelta = fromXValue; toXDelta = toXValue; fromYDelta = fromYValue; toYDelta = toYValue;
        }
        /// <summary>
        /// Android reads the four deltas from attrs. This stub ignores attrs, leaving every type
        /// Absolute and every delta 0.
        /// </summary>
        public TranslateAnimation(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public override void Initialize(int width, int height, int parentWidth, int parentHeight)
        {
            base.Initialize(width, height, parentWidth, parentHeight);
            fromXDelta = ResolveSize(fromXType, fromXValue, width, parentWidth); toXDelta = ResolveSize(toXType, toXValue, width, parentWidth);
            fromYDelta = ResolveSize(fromYType, fromYValue, height, parentHeight); toYDelta = ResolveSize(toYType, toYValue, height, parentHeight);
        }
        protected override void ApplyTransformation(float interpolatedTime, Transformation t)
        {
            t.Matrix.SetTranslate(fromXDelta + (toXDelta - fromXDelta) * interpolatedTime, fromYDelta + (toYDelta - fromYDelta) * interpolatedTime);
        }
    }

    public class RotateAnimation : Animation
    {
        readonly float fromDegrees, toDegrees, pivotXValue, pivotYValue;
        readonly Dimension pivotXType, pivotYType;
        float pivotX, pivotY;
        public RotateAnimation(float fromDegrees, float toDegrees) : this(fromDegrees, toDegrees, Dimension.Absolute, 0, Dimension.Absolute, 0) { }
        public RotateAnimation(float fromDegrees, float toDegrees, float pivotX, float pivotY) : this(fromDegrees, toDegrees, Dimension.Absolute, pivotX, Dimension.Absolute, pivotY) { }
        public RotateAnimation(float fromDegrees, float toDegrees, Dimension pivotXType, float pivotXValue, Dimension pivotYType, float pivotYValue)
        {
            this.fromDegrees = fromDegrees; this.toDegrees = toDegrees;
            this.pivotXType = pivotXType; this.pivotXValue = pivotXValue; this.pivotYType = pivotYType; this.pivotYValue = pivotYValue;
        }
        public override void Initialize(int width, int height, int parentWidth, int parentHeight)
        {
            base.Initialize(width, height, parentWidth, parentHeight);
            pivotX = ResolveSize(pivotXType, pivotXValue, width, parentWidth);
            pivotY = ResolveSize(pivotYType, pivotYValue, height, parentHeight);
        }
        protected override void ApplyTransformation(float interpolatedTime, Transformation t) { t.Matrix.SetRotate(fromDegrees + (toDegrees - fromDegrees) * interpolatedTime, pivotX, pivotY); }
    }

    public class AnimationSet : Animation
    {
        readonly List<Animation> animations = new List<Animation>();
        readonly bool shareInterpolator;
        bool durationSet;
        public AnimationSet(bool shareInterpolator) { this.shareInterpolator = shareInterpolator; }
        /// <summary>
        /// Android's attrs constructor reads shareInterpolator with a default of true. This stub
        /// ignores attrs, so shareInterpolator stays false and Initialize never copies the set's
        /// interpolator to the children.
        /// </summary>
        public AnimationSet(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public IList<Animation> Animations => animations;
        public override long Duration
        {
            get { if (durationSet) return base.Duration; long d = 0; foreach (var a in animations) d = System.Math.Max(d, a.StartOffset + a.Duration); return d; }
            set { durationSet = true; base.Duration = value; }
        }
        public void AddAnimation(Animation a) { animations.Add(a); }
        public override void Initialize(int width, int height, int parentWidth, int parentHeight)
        {
            base.Initialize(width, height, parentWidth, parentHeight);
            foreach (var a in animations) { if (durationSet) a.Duration = base.Duration; if (shareInterpolator && Interpolator != null) a.Interpolator = Interpolator; a.Initialize(width, height, parentWidth, parentHeight); }
        }
        /// <summary>
        /// Android's set runs each child's own getTransformation for the current time and composes
        /// alpha and matrix. This stub ignores interpolatedTime and applies every child at its end
        /// point (the interpolation of 1), so only alpha is combined.
        /// </summary>
        protected override void ApplyTransformation(float interpolatedTime, Transformation t)
        {
            var temp = new Transformation();
            foreach (var a in animations)
            {
                temp.Clear();
                a.Interpolator = a.Interpolator ?? Interpolator ?? new AccelerateDecelerateInterpolator();
                a.ApplyAt(a.Interpolator.GetInterpolation(1f), temp);
                t.Compose(temp);
            }
        }
        public override bool WillChangeBounds() => animations.Any(a => a.WillChangeBounds());
    }

    public class LayoutAnimationController : Java.Lang.Object
    {
        public LayoutAnimationController(Animation animation) : this(animation, 0.5f) { }
        public LayoutAnimationController(Animation animation, float delay) { Animation = animation; Delay = delay; }
        public Animation Animation { get; set; }
        public float Delay { get; set; }
    }

    public interface IInterpolator : Android.Animation.ITimeInterpolator { }

    public abstract class BaseInterpolator : Java.Lang.Object, IInterpolator
    {
        public abstract float GetInterpolation(float input);
    }
    public class LinearInterpolator : BaseInterpolator
    {
        public LinearInterpolator() { }
        public LinearInterpolator(Context context, IAttributeSet attrs) { }
        public override float GetInterpolation(float input) => input;
    }
    public class AccelerateInterpolator : BaseInterpolator
    {
        readonly float factor;
        public AccelerateInterpolator() : this(1f) { }
        public AccelerateInterpolator(float factor) { this.factor = factor; }
        /// <summary>
        /// Android reads the factor attribute from attrs. This stub always uses 1.
        /// </summary>
        public AccelerateInterpolator(Context context, IAttributeSet attrs) : this(1f) { }
        public override float GetInterpolation(float input) => factor == 1f ? input * input : (float)System.Math.Pow(input, 2 * factor);
    }
    public class DecelerateInterpolator : BaseInterpolator
    {
        readonly float factor;
        public DecelerateInterpolator() : this(1f) { }
        public DecelerateInterpolator(float factor) { this.factor = factor; }
        /// <summary>
        /// Android reads the factor attribute from attrs. This stub always uses 1.
        /// </summary>
        public DecelerateInterpolator(Context context, IAttributeSet attrs) : this(1f) { }
        public override float GetInterpolation(float input) => factor == 1f ? 1f - (1f - input) * (1f - input) : (float)(1f - System.Math.Pow(1f - input, 2 * factor));
    }
    public class AccelerateDecelerateInterpolator : BaseInterpolator
    {
        public AccelerateDecelerateInterpolator() { }
        public AccelerateDecelerateInterpolator(Context context, IAttributeSet attrs) { }
        public override float GetInterpolation(float input) => (float)(System.Math.Cos((input + 1) * System.Math.PI) / 2.0) + 0.5f;
    }
    public class OvershootInterpolator : BaseInterpolator
    {
        readonly float tension;
        public OvershootInterpolator() : this(2f) { }
        public OvershootInterpolator(float tension) { this.tension = tension; }
        public override float GetInterpolation(float t) { t -= 1f; return t * t * ((tension + 1) * t + tension) + 1f; }
    }
    public class AnticipateInterpolator : BaseInterpolator
    {
        readonly float tension;
        public AnticipateInterpolator() : this(2f) { }
        public AnticipateInterpolator(float tension) { this.tension = tension; }
        public override float GetInterpolation(float t) => t * t * ((tension + 1) * t - tension);
    }
    public class BounceInterpolator : BaseInterpolator
    {
        public BounceInterpolator() { }
        static float Bounce(float t) => t * t * 8f;
        public override float GetInterpolation(float t)
        {
            t *= 1.1226f;
            if (t < 0.3535f) return Bounce(t);
            if (t < 0.7408f) return Bounce(t - 0.54719f) + 0.7f;
            if (t < 0.9644f) return Bounce(t - 0.8526f) + 0.9f;
            return Bounce(t - 1.0435f) + 0.95f;
        }
    }
    public class CycleInterpolator : BaseInterpolator
    {
        readonly float cycles;
        public CycleInterpolator(float cycles) { this.cycles = cycles; }
        public override float GetInterpolation(float input) => (float)System.Math.Sin(2 * cycles * System.Math.PI * input);
    }

    public static class AnimationUtils
    {
        public static long CurrentAnimationTimeMillis() => Android.OS.SystemClock.UptimeMillis();

        // The anim resource's value, as the host registered it: an Animation (or a factory of one), or the anim XML
        // (a file path, the XML text, or an XDocument/XElement), which is read here.
        public static Animation LoadAnimation(Context context, int id)
        {
            var v = context.Resources.GetValue(id);
            switch (v)
            {
                case Animation a: return a;
                case Func<Animation> make: return make();
                default:
                    var root = ReadXml(v);
                    if (root == null) throw new Android.Content.Res.Resources.NotFoundException("Resource ID #0x" + id.ToString("x") + " is not an animation");
                    return FromXml(context, root);
            }
        }

        /// <summary>
        /// Android inflates the interpolator XML and throws Resources.NotFoundException for an
        /// unknown id. This stub maps only the resource's entry name to a built-in interpolator. A
        /// missing id or unknown name gives AccelerateDecelerateInterpolator instead of an
        /// exception.
        /// </summary>
        public static IInterpolator LoadInterpolator(Context context, int id)
        {
            object v = null;
            try { v = context.Resources.GetResourceEntryName(id); } catch (Android.Content.Res.Resources.NotFoundException) { }
            return InterpolatorByName(v as string) ?? new AccelerateDecelerateInterpolator();
        }

        static IInterpolator InterpolatorByName(string name)
        {
            if (name == null) return null;
            name = name.Substring(name.LastIndexOf('/') + 1);
            switch (name)
            {
                case "linear_interpolator": case "linear": return new LinearInterpolator();
                case "accelerate_interpolator": case "accelerate_quad": return new AccelerateInterpolator();
                case "decelerate_interpolator": case "decelerate_quad": return new DecelerateInterpolator();
                case "accelerate_decelerate_interpolator": return new AccelerateDecelerateInterpolator();
                case "overshoot_interpolator": return new OvershootInterpolator();
                case "anticipate_interpolator": return new AnticipateInterpolator();
                case "bounce_interpolator": return new BounceInterpolator();
                case "cycle_interpolator": return new CycleInterpolator(1);
                default: return null;
            }
        }

        internal static XElement ReadXml(object v)
        {
            switch (v)
            {
                case XDocument d: return d.Root;
                case XElement e: return e;
                case string s when s.TrimStart().StartsWith("<"): return XDocument.Parse(s).Root;
                case string path when System.IO.File.Exists(path): return XDocument.Load(path).Root;
                case byte[] bytes: using (var ms = new System.IO.MemoryStream(bytes)) return XDocument.Load(ms).Root;
                case System.IO.Stream stream: return XDocument.Load(stream).Root;
                default: return null;
            }
        }

        static string Attr(XElement e, string name) => e.Attributes().FirstOrDefault(a => a.Name.LocalName == name)?.Value;
        static float F(XElement e, string name, float def) => float.TryParse(Attr(e, name), NumberStyles.Float, CultureInfo.InvariantCulture, out var f) ? f : def;
        static void Value(XElement e, string name, out Dimension type, out float value)
        {
            var s = Attr(e, name);
            type = Dimension.Absolute; value = 0;
            if (string.IsNullOrEmpty(s)) return;
            if (s.EndsWith("%p")) { type = Dimension.RelativeToParent; value = float.Parse(s.Substring(0, s.Length - 2), CultureInfo.InvariantCulture) / 100f; }
            else if (s.EndsWith("%")) { type = Dimension.RelativeToSelf; value = float.Parse(s.Substring(0, s.Length - 1), CultureInfo.InvariantCulture) / 100f; }
            else float.TryParse(s.TrimEnd('d', 'i', 'p', 'x', 's'), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        static Animation FromXml(Context context, XElement e)
        {
            Animation a;
            switch (e.Name.LocalName)
            {
                case "set":
                    var set = new AnimationSet(Attr(e, "shareInterpolator") != "false");
                    foreach (var c in e.Elements()) set.AddAnimation(FromXml(context, c));
                    a = set;
                    break;
                case "alpha": a = new AlphaAnimation(F(e, "fromAlpha", 1f), F(e, "toAlpha", 1f)); break;
                case "scale":
                    Value(e, "pivotX", out var pxt, out var pxv); Value(e, "pivotY", out var pyt, out var pyv);
                    a = new ScaleAnimation(F(e, "fromXScale", 1f), F(e, "toXScale", 1f), F(e, "fromYScale", 1f), F(e, "toYScale", 1f), pxt, pxv, pyt, pyv);
                    break;
                case "rotate":
                    Value(e, "pivotX", out var rxt, out var rxv); Value(e, "pivotY", out var ryt, out var ryv);
                    a = new RotateAnimation(F(e, "fromDegrees", 0f), F(e, "toDegrees", 0f), rxt, rxv, ryt, ryv);
                    break;
                case "translate":
                    Value(e, "fromXDelta", out var fxt, out var fxv); Value(e, "toXDelta", out var txt, out var txv);
                    Value(e, "fromYDelta", out var fyt, out var fyv); Value(e, "toYDelta", out var tyt, out var tyv);
                    a = new TranslateAnimation(fxt, fxv, txt, txv, fyt, fyv, tyt, tyv);
                    break;
                default: throw new System.Exception("Unknown animation name: " + e.Name.LocalName);
            }
            var duration = Attr(e, "duration");
            if (duration != null && long.TryParse(duration, NumberStyles.Integer, CultureInfo.InvariantCulture, out var d)) a.Duration = d;
            else if (duration != null && duration.StartsWith("@android:integer/config_")) a.Duration = duration.EndsWith("shortAnimTime") ? 200 : duration.EndsWith("mediumAnimTime") ? 400 : 500;
            if (long.TryParse(Attr(e, "startOffset"), NumberStyles.Integer, CultureInfo.InvariantCulture, out var off)) a.StartOffset = off;
            if (Attr(e, "fillAfter") == "true") a.FillAfter = true;
            if (Attr(e, "fillBefore") == "false") a.FillBefore = false;
            var rc = Attr(e, "repeatCount");
            if (rc == "infinite") a.RepeatCount = Animation.Infinite; else if (int.TryParse(rc, out var r)) a.RepeatCount = r;
            if (Attr(e, "repeatMode") == "reverse") a.RepeatMode = RepeatMode.Reverse;
            var interp = InterpolatorByName(Attr(e, "interpolator"));
            if (interp != null) a.Interpolator = interp;
            return a;
        }
    }
}
