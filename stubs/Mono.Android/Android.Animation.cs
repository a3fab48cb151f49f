// Stand-in for Xamarin.Android (Mono.Android): Android.Animation. Plain: no frames are drawn, so an animator reports its
// start value when started and its end value once its time (delay + duration) has passed on the main looper, raising the
// update and listener callbacks as Android does.
using System;
using System.Collections.Generic;
using Android.Runtime;
using Android.Views;
using Java.Lang;

namespace Android.Animation
{
    /// <summary>
    /// ObjectAnimator copies each value from ValueAnimator onto a target property by reflection,
    /// while AnimatorSet starts every child at once and posts its own end after the longest child.
    /// </summary>
    public interface ITimeInterpolator : IJavaObject, IDisposable { float GetInterpolation(float input); }
    public interface ITypeEvaluator : IJavaObject, IDisposable { Java.Lang.Object Evaluate(float fraction, Java.Lang.Object startValue, Java.Lang.Object endValue); }

    public enum LayoutTransitionType { ChangeAppearing = 0, ChangeDisappearing = 1, Appearing = 2, Disappearing = 3, Changing = 4 }
    public enum ValueAnimatorRepeatMode { Restart = 1, Reverse = 2 }

    public abstract class Animator : Java.Lang.Object
    {
        readonly List<IAnimatorListener> listeners = new List<IAnimatorListener>();
        protected Animator() { }
        protected Animator(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public abstract long Duration { get; }
        public abstract Animator SetDuration(long duration);
        public abstract long StartDelay { get; set; }
        public abstract bool IsRunning { get; }
        public virtual bool IsStarted => IsRunning;
        public virtual bool IsPaused { get; protected set; }
        public abstract void SetInterpolator(ITimeInterpolator value);
        public virtual ITimeInterpolator Interpolator => null;
        public virtual void Start() { }
        public virtual void Cancel() { }
        public virtual void End() { }
        /// <summary>
        /// Sets the flag even on an animator that never started and tells no pause listener, unlike
        /// Android, which pauses only a started animator and notifies its pause listeners.
        /// </summary>
        public virtual void Pause() { IsPaused = true; }
        public virtual void Resume() { IsPaused = false; }
        public virtual void SetTarget(Java.Lang.Object target) { }
        public virtual void AddListener(IAnimatorListener listener) { listeners.Add(listener); }
        public virtual void RemoveListener(IAnimatorListener listener) { listeners.Remove(listener); }
        public virtual void RemoveAllListeners() { listeners.Clear(); }
        public IList<IAnimatorListener> Listeners => listeners;
        public event EventHandler<AnimationStartEventArgs> AnimationStart;
        public event EventHandler<AnimationEndEventArgs> AnimationEnd;
        public event EventHandler<AnimationCancelEventArgs> AnimationCancel;
        public event EventHandler<AnimationRepeatEventArgs> AnimationRepeat;
        protected void OnStart() { foreach (var l in listeners.ToArray()) l.OnAnimationStart(this); AnimationStart?.Invoke(this, new AnimationStartEventArgs(this)); }
        protected void OnEnd() { foreach (var l in listeners.ToArray()) l.OnAnimationEnd(this); AnimationEnd?.Invoke(this, new AnimationEndEventArgs(this)); }
        protected void OnCancel() { foreach (var l in listeners.ToArray()) l.OnAnimationCancel(this); AnimationCancel?.Invoke(this, new AnimationCancelEventArgs(this)); }
        protected void OnRepeat() { foreach (var l in listeners.ToArray()) l.OnAnimationRepeat(this); AnimationRepeat?.Invoke(this, new AnimationRepeatEventArgs(this)); }

        public interface IAnimatorListener : IJavaObject, IDisposable
        {
            void OnAnimationCancel(Animator animation);
            void OnAnimationEnd(Animator animation);
            void OnAnimationRepeat(Animator animation);
            void OnAnimationStart(Animator animation);
        }
        public class AnimationStartEventArgs : EventArgs { public AnimationStartEventArgs(Animator animation) { Animation = animation; } public Animator Animation { get; } }
        public class AnimationEndEventArgs : EventArgs { public AnimationEndEventArgs(Animator animation) { Animation = animation; } public Animator Animation { get; } }
        public class AnimationCancelEventArgs : EventArgs { public AnimationCancelEventArgs(Animator animation) { Animation = animation; } public Animator Animation { get; } }
        public class AnimationRepeatEventArgs : EventArgs { public AnimationRepeatEventArgs(Animator animation) { Animation = animation; } public Animator Animation { get; } }
    }

    public abstract class AnimatorListenerAdapter : Java.Lang.Object, Animator.IAnimatorListener
    {
        public virtual void OnAnimationCancel(Animator animation) { }
        public virtual void OnAnimationEnd(Animator animation) { }
        public virtual void OnAnimationRepeat(Animator animation) { }
        public virtual void OnAnimationStart(Animator animation) { }
    }

    public class ValueAnimator : Animator
    {
        int[] intValues; float[] floatValues; Java.Lang.Object[] objectValues; ITypeEvaluator evaluator;
        readonly List<IAnimatorUpdateListener> updateListeners = new List<IAnimatorUpdateListener>();
        long duration = 300;
        /// <summary>
        /// Left null, so values change linearly, unlike Android's ValueAnimator, whose default
        /// interpolator accelerates then decelerates.
        /// </summary>
        ITimeInterpolator interpolator;
        int runId;
        bool running, started;
        public ValueAnimator() { }
        protected ValueAnimator(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public static ValueAnimator OfInt(params int[] values) { var a = new ValueAnimator(); a.SetIntValues(values); return a; }
        public static ValueAnimator OfFloat(params float[] values) { var a = new ValueAnimator(); a.SetFloatValues(values); return a; }
        public static ValueAnimator OfObject(ITypeEvaluator evaluator, params Java.Lang.Object[] values) { var a = new ValueAnimator(); a.SetObjectValues(values); a.SetEvaluator(evaluator); return a; }
        public virtual void SetIntValues(params int[] values) { intValues = values; floatValues = null; objectValues = null; }
        public virtual void SetFloatValues(params float[] values) { floatValues = values; intValues = null; objectValues = null; }
        public virtual void SetObjectValues(params Java.Lang.Object[] values) { objectValues = values; intValues = null; floatValues = null; }
        public virtual void SetEvaluator(ITypeEvaluator value) { evaluator = value; }
        public override long Duration => duration;
        public override Animator SetDuration(long duration) { if (duration < 0) throw new IllegalArgumentException("Animators cannot have negative duration: " + duration); this.duration = duration; return this; }
        public override long StartDelay { get; set; }
        public virtual int RepeatCount { get; set; }
        public virtual ValueAnimatorRepeatMode RepeatMode { get; set; } = ValueAnimatorRepeatMode.Restart;
        public override ITimeInterpolator Interpolator => interpolator;
        public override void SetInterpolator(ITimeInterpolator value) { interpolator = value; }
        public override bool IsRunning => running;
        public override bool IsStarted => started;
        public virtual float AnimatedFraction { get; private set; }
        public virtual long CurrentPlayTime { get; set; }
        public virtual Java.Lang.Object AnimatedValue { get; private set; }
        /// <summary>
        /// The name is ignored and the single value returned, unlike Android, which looks up the
        /// value holder with that name.
        /// </summary>
        public virtual Java.Lang.Object GetAnimatedValue(string propertyName) => AnimatedValue;
        public virtual void AddUpdateListener(IAnimatorUpdateListener listener) { updateListeners.Add(listener); }
        public virtual void RemoveUpdateListener(IAnimatorUpdateListener listener) { updateListeners.Remove(listener); }
        public virtual void RemoveAllUpdateListeners() { updateListeners.Clear(); }
        public event EventHandler<AnimatorUpdateEventArgs> Update;

        Java.Lang.Object ValueAt(float fraction)
        {
            float f = interpolator?.GetInterpolation(fraction) ?? fraction;
            if (intValues != null && intValues.Length > 0)
            {
                if (intValues.Length == 1) return intValues[0];
                float pos = f * (intValues.Length - 1); int i = System.Math.Min((int)pos, intValues.Length - 2);
                return (int)(intValues[i] + (pos - i) * (intValues[i + 1] - intValues[i]));
            }
            if (floatValues != null && floatValues.Length > 0)
            {
                if (floatValues.Length == 1) return floatValues[0];
                float pos = f * (floatValues.Length - 1); int i = System.Math.Min((int)pos, floatValues.Length - 2);
                return floatValues[i] + (pos - i) * (floatValues[i + 1] - floatValues[i]);
            }
            if (objectValues != null && objectValues.Length > 0)
            {
                if (objectValues.Length == 1 || evaluator == null) return f >= 1 ? objectValues[objectValues.Length - 1] : objectValues[0];
                float pos = f * (objectValues.Length - 1); int i = System.Math.Min((int)pos, objectValues.Length - 2);
                return evaluator.Evaluate(pos - i, objectValues[i], objectValues[i + 1]);
            }
            return null;
        }
        protected virtual void AnimateValue(float fraction)
        {
            AnimatedFraction = fraction;
            AnimatedValue = ValueAt(fraction);
            foreach (var l in updateListeners.ToArray()) l.OnAnimationUpdate(this);
            Update?.Invoke(this, new AnimatorUpdateEventArgs(this));
        }
        public override void Start()
        {
            int id = ++runId;
            started = running = true;
            OnStart();
            AnimateValue(0f);
            if (RepeatCount < 0) return; // infinite: stays running until cancelled
            bool reverseAtEnd = RepeatMode == ValueAnimatorRepeatMode.Reverse && RepeatCount % 2 == 1;
            // No repeat callback and no update between start and end are raised, unlike Android,
            // which calls onAnimationRepeat on each repeat.
            View.MainHandler.PostDelayed(() => { if (id != runId) return; running = started = false; AnimateValue(reverseAtEnd ? 0f : 1f); OnEnd(); }, StartDelay + duration * (RepeatCount + 1));
        }
        public override void Cancel() { if (!started) return; runId++; running = started = false; OnCancel(); OnEnd(); }
        public override void End() { if (!started) Start(); runId++; running = started = false; AnimateValue(1f); OnEnd(); }
        /// <summary>
        /// Reverses the value arrays in place and starts from the beginning, so later starts also
        /// run backwards; Android's reverse plays back from the current point and leaves the values
        /// unchanged.
        /// </summary>
        public virtual void Reverse() { if (intValues != null) System.Array.Reverse(intValues); if (floatValues != null) System.Array.Reverse(floatValues); if (objectValues != null) System.Array.Reverse(objectValues); Start(); }

        public interface IAnimatorUpdateListener : IJavaObject, IDisposable { void OnAnimationUpdate(ValueAnimator animation); }
        public class AnimatorUpdateEventArgs : EventArgs { public AnimatorUpdateEventArgs(ValueAnimator animation) { Animation = animation; } public ValueAnimator Animation { get; } }
    }

    public sealed class ObjectAnimator : ValueAnimator
    {
        Java.Lang.Object target;
        ObjectAnimator() { }
        public string PropertyName { get; set; }
        public static ObjectAnimator OfFloat(Java.Lang.Object target, string propertyName, params float[] values) { var a = new ObjectAnimator { target = target, PropertyName = propertyName }; a.SetFloatValues(values); return a; }
        public static ObjectAnimator OfInt(Java.Lang.Object target, string propertyName, params int[] values) { var a = new ObjectAnimator { target = target, PropertyName = propertyName }; a.SetIntValues(values); return a; }
        public override void SetTarget(Java.Lang.Object target) { this.target = target; }
        public Java.Lang.Object Target => target;
        // Sets the named property (Android's setter name, e.g. "alpha" -> Alpha) on the target on every update.
        protected override void AnimateValue(float fraction)
        {
            base.AnimateValue(fraction);
            if (target == null || string.IsNullOrEmpty(PropertyName) || AnimatedValue == null) return;
            var name = char.ToUpperInvariant(PropertyName[0]) + PropertyName.Substring(1);
            var p = target.GetType().GetProperty(name);
            if (p != null && p.CanWrite)
            {
                if (p.PropertyType == typeof(float)) p.SetValue(target, (float)AnimatedValue);
                else if (p.PropertyType == typeof(int)) p.SetValue(target, (int)AnimatedValue);
                return;
            }
            var m = target.GetType().GetMethod("Set" + name, new[] { p?.PropertyType ?? (AnimatedValue is Java.Lang.Float ? typeof(float) : typeof(int)) });
            if (m != null) m.Invoke(target, new object[] { AnimatedValue is Java.Lang.Float ? (object)(float)AnimatedValue : (int)AnimatedValue });
        }
    }

    public sealed class AnimatorSet : Animator
    {
        readonly List<Animator> children = new List<Animator>();
        long duration = -1;
        bool running;
        public AnimatorSet() { }
        public IList<Animator> ChildAnimations => children;
        public void PlayTogether(params Animator[] items) { children.AddRange(items); }
        /// <summary>
        /// Adds to each child's own StartDelay; Android sequences the children without changing
        /// their delays.
        /// </summary>
        public void PlaySequentially(params Animator[] items) { long delay = 0; foreach (var a in items) { a.StartDelay += delay; delay = a.StartDelay + a.Duration; children.Add(a); } }
        public override long Duration => duration;
        public override Animator SetDuration(long duration) { this.duration = duration; foreach (var a in children) a.SetDuration(duration); return this; }
        public override long StartDelay { get; set; }
        public override bool IsRunning => running;
        /// <summary>
        /// Sets the interpolator only on children already added; Android keeps it and applies it to
        /// all children when the set starts.
        /// </summary>
        public override void SetInterpolator(ITimeInterpolator value) { foreach (var a in children) a.SetInterpolator(value); }
        public override void Start()
        {
            running = true; OnStart();
            long total = 0;
            // Children start at once and the set's StartDelay only postpones its end callback,
            // unlike Android, which delays the children by the set's start delay.
            foreach (var a in children) { a.Start(); total = System.Math.Max(total, a.StartDelay + a.Duration); }
            View.MainHandler.PostDelayed(() => { if (!running) return; running = false; OnEnd(); }, StartDelay + total);
        }
        public override void Cancel() { if (!running) return; running = false; foreach (var a in children) a.Cancel(); OnCancel(); OnEnd(); }
        public override void End() { if (!running) return; running = false; foreach (var a in children) a.End(); OnEnd(); }
    }

    public class LayoutTransition : Java.Lang.Object
    {
        readonly HashSet<LayoutTransitionType> enabled = new HashSet<LayoutTransitionType> { LayoutTransitionType.ChangeAppearing, LayoutTransitionType.ChangeDisappearing, LayoutTransitionType.Appearing, LayoutTransitionType.Disappearing };
        readonly Dictionary<LayoutTransitionType, long> durations = new Dictionary<LayoutTransitionType, long>();
        public LayoutTransition() { }
        public virtual void EnableTransitionType(LayoutTransitionType transitionType) { enabled.Add(transitionType); }
        public virtual void DisableTransitionType(LayoutTransitionType transitionType) { enabled.Remove(transitionType); }
        public virtual bool IsTransitionTypeEnabled(LayoutTransitionType transitionType) => enabled.Contains(transitionType);
        public virtual void SetDuration(long duration) { foreach (LayoutTransitionType t in Enum.GetValues(typeof(LayoutTransitionType))) durations[t] = duration; }
        public virtual void SetDuration(LayoutTransitionType transitionType, long duration) { durations[transitionType] = duration; }
        public virtual long GetDuration(LayoutTransitionType transitionType) => durations.TryGetValue(transitionType, out var d) ? d : 300;
        /// <summary>
        /// These three setters are ignored and IsRunning is always false, because this stub never
        /// animates layout changes.
        /// </summary>
        public virtual void SetAnimateParentHierarchy(bool animateParentHierarchy) { }
        public virtual void SetStartDelay(LayoutTransitionType transitionType, long delay) { }
        public virtual void SetInterpolator(LayoutTransitionType transitionType, ITimeInterpolator interpolator) { }
        public virtual bool IsRunning => false;
    }
}
