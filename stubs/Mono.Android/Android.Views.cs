// Stand-in for Xamarin.Android (Mono.Android): Android.Views. Plain: views keep their properties, ViewGroup holds a real
// child list, FindViewById searches the tree by id, PerformClick / touch dispatch / focus raise the listeners and events as
// Android does, measure and layout run the OnMeasure / OnLayout virtuals, drawing draws nothing. Posted work goes to the
// main Looper's queue (Android.OS.Handler). LayoutInflater.Inflate is the hook for XML inflation, filled in a later step.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views.Animations;
using Android.Views.InputMethods;
using Java.Lang;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    [Flags]
    public enum GravityFlags
    {
        NoGravity = 0, AxisSpecified = 1, AxisPullBefore = 2, AxisPullAfter = 4, AxisClip = 8, AxisXShift = 0, AxisYShift = 4,
        CenterHorizontal = 1, Left = 3, Right = 5, FillHorizontal = 7, ClipHorizontal = 8, HorizontalGravityMask = 7,
        CenterVertical = 16, Top = 48, Bottom = 80, FillVertical = 112, ClipVertical = 128, VerticalGravityMask = 112,
        Center = 17, Fill = 119, RelativeLayoutDirection = 8388608, Start = 8388611, End = 8388613, RelativeHorizontalGravityMask = 8388615,
        DisplayClipHorizontal = 16777216, DisplayClipVertical = 268435456,
    }

    public enum MotionEventActions
    {
        Down = 0, Up = 1, Move = 2, Cancel = 3, Outside = 4, PointerDown = 5, PointerUp = 6, HoverMove = 7, Scroll = 8,
        HoverEnter = 9, HoverExit = 10, ButtonPress = 11, ButtonRelease = 12, Mask = 255, PointerIndexMask = 65280, PointerIndexShift = 8,
        Pointer1Down = 5, Pointer1Up = 6, Pointer2Down = 261, Pointer2Up = 262, Pointer3Down = 517, Pointer3Up = 518,
    }

    [Flags]
    public enum MetaKeyStates
    {
        None = 0, ShiftOn = 1, AltOn = 2, SymOn = 4, FunctionOn = 8, AltLeftOn = 16, AltRightOn = 32, ShiftLeftOn = 64, ShiftRightOn = 128,
        CtrlOn = 4096, CtrlLeftOn = 8192, CtrlRightOn = 16384, MetaOn = 65536, CapsLockOn = 1048576, NumLockOn = 2097152, ScrollLockOn = 4194304,
    }

    public enum KeyEventActions { Down = 0, Up = 1, Multiple = 2 }

    public enum Keycode
    {
        Unknown = 0, SoftLeft = 1, SoftRight = 2, Home = 3, Back = 4, Call = 5, Endcall = 6,
        Num0 = 7, Num1 = 8, Num2 = 9, Num3 = 10, Num4 = 11, Num5 = 12, Num6 = 13, Num7 = 14, Num8 = 15, Num9 = 16,
        Star = 17, Pound = 18, DpadUp = 19, DpadDown = 20, DpadLeft = 21, DpadRight = 22, DpadCenter = 23,
        VolumeUp = 24, VolumeDown = 25, Power = 26, Camera = 27, Clear = 28,
        A = 29, B = 30, C = 31, D = 32, E = 33, F = 34, G = 35, H = 36, I = 37, J = 38, K = 39, L = 40, M = 41, N = 42, O = 43,
        P = 44, Q = 45, R = 46, S = 47, T = 48, U = 49, V = 50, W = 51, X = 52, Y = 53, Z = 54,
        Comma = 55, Period = 56, AltLeft = 57, AltRight = 58, ShiftLeft = 59, ShiftRight = 60, Tab = 61, Space = 62, Sym = 63,
        Explorer = 64, Envelope = 65, Enter = 66, Del = 67, Grave = 68, Minus = 69, Equals = 70, LeftBracket = 71, RightBracket = 72,
        Backslash = 73, Semicolon = 74, Apostrophe = 75, Slash = 76, At = 77, Num = 78, Headsethook = 79, Focus = 80, Plus = 81,
        Menu = 82, Notification = 83, Search = 84, MediaPlayPause = 85, MediaStop = 86, MediaNext = 87, MediaPrevious = 88,
        PageUp = 92, PageDown = 93, Escape = 111, ForwardDel = 112, CtrlLeft = 113, CtrlRight = 114, CapsLock = 115, MoveHome = 122, MoveEnd = 123,
    }

    [Flags]
    public enum SoftInput
    {
        StateUnspecified = 0, StateUnchanged = 1, StateHidden = 2, StateAlwaysHidden = 3, StateVisible = 4, StateAlwaysVisible = 5, MaskState = 15,
        AdjustUnspecified = 0, AdjustResize = 16, AdjustPan = 32, AdjustNothing = 48, MaskAdjust = 240, IsForwardNavigation = 256,
    }

    public enum WindowFeatures
    {
        OptionsPanel = 0, NoTitle = 1, Progress = 2, LeftIcon = 3, RightIcon = 4, IndeterminateProgress = 5, ContextMenu = 6, CustomTitle = 7,
        ActionBar = 8, ActionBarOverlay = 9, ActionModeOverlay = 10, SwipeToDismiss = 11, ContentTransitions = 12, ActivityTransitions = 13,
    }

    [Flags]
    public enum WindowManagerFlags
    {
        AllowLockWhileScreenOn = 1, DimBehind = 2, BlurBehind = 4, NotFocusable = 8, NotTouchable = 16, NotTouchModal = 32, TouchableWhenWaking = 64,
        KeepScreenOn = 128, LayoutInScreen = 256, LayoutNoLimits = 512, Fullscreen = 1024, ForceNotFullscreen = 2048, Dither = 4096, Secure = 8192,
        Scaled = 16384, IgnoreCheekPresses = 32768, LayoutInsetDecor = 65536, AltFocusableIm = 131072, WatchOutsideTouch = 262144,
        ShowWhenLocked = 524288, ShowWallpaper = 1048576, TurnScreenOn = 2097152, DismissKeyguard = 4194304, SplitTouch = 8388608,
        HardwareAccelerated = 16777216, LayoutInOverscan = 33554432, TranslucentStatus = 67108864, TranslucentNavigation = 134217728,
        LocalFocusMode = 268435456, LayoutAttachedInDecor = 1073741824, DrawsSystemBarBackgrounds = int.MinValue,
    }

    public enum DragAction { Started = 1, Location = 2, Drop = 3, Ended = 4, Entered = 5, Exited = 6 }
    public enum MeasureSpecMode { Unspecified = 0, Exactly = 1073741824, AtMost = int.MinValue }
    public enum ScrollbarStyles { InsideOverlay = 0, InsideInset = 16777216, OutsideOverlay = 33554432, OutsideInset = 50331648 }
    public enum FocusSearchDirection { Backward = 1, Forward = 2, Left = 17, Up = 33, Right = 66, Down = 130 }
    public enum StatusBarVisibility { Visible = 0, Hidden = 1 }
    [Flags]
    public enum SystemUiFlags
    {
        Visible = 0, LowProfile = 1, HideNavigation = 2, Fullscreen = 4, LayoutStable = 256, LayoutHideNavigation = 512, LayoutFullscreen = 1024,
        Immersive = 2048, ImmersiveSticky = 4096, LightStatusBar = 8192, LightNavigationBar = 16,
    }
    public enum TextAlignment { Inherit = 0, Gravity = 1, TextStart = 2, TextEnd = 3, Center = 4, ViewStart = 5, ViewEnd = 6 }
    public enum TextDirection { Inherit = 0, FirstStrong = 1, AnyRtl = 2, Ltr = 3, Rtl = 4, Locale = 5 }
    public enum LayoutDirection { Ltr = 0, Rtl = 1, Inherit = 2, Locale = 3 }
    public enum LayerType { None = 0, Software = 1, Hardware = 2 }
    public enum DescendantFocusability { BeforeDescendants = 131072, AfterDescendants = 262144, BlockDescendants = 393216 }
    public enum FeedbackConstants { LongPress = 0, VirtualKey = 1, KeyboardTap = 3, ClockTick = 4, ContextClick = 6 }
    public enum ImportantForAccessibility { Auto = 0, Yes = 1, No = 2, NoHideDescendants = 4 }
    public enum SurfaceOrientation { Rotation0 = 0, Rotation90 = 1, Rotation180 = 2, Rotation270 = 3 }
    public enum ShowAsAction { Never = 0, IfRoom = 1, Always = 2, WithText = 4, CollapseActionView = 8 }
    public enum MenuAppendFlags { None = 0, AppendToGroup = 1 }

    public interface IViewParent : IJavaObject, IDisposable
    {
        IViewParent Parent { get; }
        bool IsLayoutRequested { get; }
        void RequestLayout();
        void RequestDisallowInterceptTouchEvent(bool disallowIntercept);
        void RequestChildFocus(View child, View focused);
        void ClearChildFocus(View child);
        void BringChildToFront(View child);
        void FocusableViewAvailable(View v);
        void ChildDrawableStateChanged(View child);
        bool GetChildVisibleRect(View child, Rect r, Point offset);
    }

    public interface IViewManager : IJavaObject, IDisposable
    {
        void AddView(View view, ViewGroup.LayoutParams @params);
        void RemoveView(View view);
        void UpdateViewLayout(View view, ViewGroup.LayoutParams @params);
    }

    public interface IWindowManager : IViewManager
    {
        Display DefaultDisplay { get; }
        void RemoveViewImmediate(View view);
    }

    // android.view.WindowManagerImpl: the views added to a window manager are kept in a list.
    internal sealed class WindowManagerImpl : Java.Lang.Object, IWindowManager
    {
        readonly List<View> views = new List<View>();
        public WindowManagerImpl(Display display) { DefaultDisplay = display; }
        public Display DefaultDisplay { get; }
        public IList<View> Views => views;
        public void AddView(View view, ViewGroup.LayoutParams @params)
        {
            // A repeated view throws InvalidOperationException, where Android's window manager
            // throws IllegalStateException. Null params are accepted and leave the view's own
            // layout params in place, while Android requires WindowManager.LayoutParams.
            if (views.Contains(view)) throw new InvalidOperationException("View " + view + " has already been added to the window manager.");
            if (@params != null) view.LayoutParameters = @params;
            views.Add(view);
            view.DispatchAttachedToWindow();
        }
        public void RemoveView(View view) { if (views.Remove(view)) view.DispatchDetachedFromWindow(); }
        public void RemoveViewImmediate(View view) => RemoveView(view);
        public void UpdateViewLayout(View view, ViewGroup.LayoutParams @params) { view.LayoutParameters = @params; }
    }

    public sealed class Display : Java.Lang.Object
    {
        readonly DisplayMetrics metrics;
        internal Display(DisplayMetrics metrics) { this.metrics = metrics ?? new DisplayMetrics(); }
        /// <summary>
        /// These are fixed values whatever the metrics: display 0, rotation 0 and a 60 Hz refresh
        /// rate, where Android reports the device's own. GetRealSize and GetRealMetrics give the
        /// same numbers as GetSize and GetMetrics, while Android's real variants include the system
        /// decoration areas.
        /// </summary>
        public int DisplayId => 0;
        public string Name => "Built-in Screen";
        public int Width => metrics.WidthPixels;
        public int Height => metrics.HeightPixels;
        public SurfaceOrientation Rotation => SurfaceOrientation.Rotation0;
        public float RefreshRate => 60f;
        public void GetSize(Point outSize) { outSize.Set(metrics.WidthPixels, metrics.HeightPixels); }
        public void GetRealSize(Point outSize) => GetSize(outSize);
        public void GetRectSize(Rect outSize) { outSize.Set(0, 0, metrics.WidthPixels, metrics.HeightPixels); }
        public void GetMetrics(DisplayMetrics outMetrics) { outMetrics.SetTo(metrics); }
        public void GetRealMetrics(DisplayMetrics outMetrics) { outMetrics.SetTo(metrics); }
    }

    public class ViewConfiguration : Java.Lang.Object
    {
        readonly float density;
        ViewConfiguration(float density) { this.density = density; }
        public static ViewConfiguration Get(Context context) => new ViewConfiguration(context?.Resources?.DisplayMetrics?.Density ?? 1f);
        public static int LongPressTimeout => 500;
        public static int TapTimeout => 100;
        public static int DoubleTapTimeout => 300;
        public static int JumpTapTimeout => 500;
        public static int PressedStateDuration => 64;
        public static int KeyRepeatTimeout => LongPressTimeout;
        public static int KeyRepeatDelay => 50;
        public static int ScrollBarFadeDuration => 250;
        public static long ZoomControlsTimeout => 3000;
        public static float ScrollFriction => 0.015f;
        public int ScaledTouchSlop => (int)(8 * density + 0.5f);
        public int ScaledPagingTouchSlop => ScaledTouchSlop * 2;
        public int ScaledDoubleTapSlop => (int)(100 * density + 0.5f);
        public int ScaledMinimumFlingVelocity => (int)(50 * density + 0.5f);
        public int ScaledMaximumFlingVelocity => (int)(8000 * density + 0.5f);
        public int ScaledEdgeSlop => (int)(12 * density + 0.5f);
        public bool HasPermanentMenuKey => false;
    }

    public sealed class MotionEvent : InputEvent
    {
        float x, y, rawDx, rawDy;
        MotionEvent() { }
        public MotionEventActions Action { get; set; }
        public MotionEventActions ActionMasked => (MotionEventActions)((int)Action & (int)MotionEventActions.Mask);
        public int ActionIndex => ((int)Action & (int)MotionEventActions.PointerIndexMask) >> (int)MotionEventActions.PointerIndexShift;
        public long DownTime { get; private set; }
        public override long EventTime => eventTime;
        long eventTime;
        public override MetaKeyStates MetaState => metaState;
        MetaKeyStates metaState;
        /// <summary>
        /// Only one pointer is carried: PointerCount is 1, the index arguments are ignored, history
        /// is empty, and pressure and size are fixed at 1. Recycle does nothing and each Obtain
        /// makes a new object, where Android reuses pooled events.
        /// </summary>
        public int PointerCount => 1;
        public float Pressure => 1f;
        public float Size => 1f;
        public float RawX => x + rawDx;
        public float RawY => y + rawDy;
        public float XPrecision => 1f;
        public float YPrecision => 1f;
        public int HistorySize => 0;
        public int EdgeFlags { get; set; }
        public int Flags => 0;
        public float GetX() => x;
        public float GetY() => y;
        public float GetX(int pointerIndex) => x;
        public float GetY(int pointerIndex) => y;
        public int GetPointerId(int pointerIndex) => 0;
        public int FindPointerIndex(int pointerId) => pointerId == 0 ? 0 : -1;
        public float GetRawX(int pointerIndex) => RawX;
        public float GetRawY(int pointerIndex) => RawY;
        public void SetLocation(float x, float y) { rawDx += this.x - x; rawDy += this.y - y; this.x = x; this.y = y; }
        public void OffsetLocation(float deltaX, float deltaY) { x += deltaX; y += deltaY; rawDx -= deltaX; rawDy -= deltaY; }
        public void Recycle() { }
        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, MetaKeyStates metaState)
            => new MotionEvent { DownTime = downTime, eventTime = eventTime, Action = action, x = x, y = y, metaState = metaState };
        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState)
            => Obtain(downTime, eventTime, action, x, y, (MetaKeyStates)metaState);
        public static MotionEvent Obtain(MotionEvent other)
            => new MotionEvent { DownTime = other.DownTime, eventTime = other.eventTime, Action = other.Action, x = other.x, y = other.y, rawDx = other.rawDx, rawDy = other.rawDy, metaState = other.metaState };
        public static MotionEvent ObtainNoHistory(MotionEvent other) => Obtain(other);
        public override string ToString() => "MotionEvent { action=" + Action + ", x=" + x + ", y=" + y + " }";
    }

    public abstract class InputEvent : Java.Lang.Object
    {
        public abstract long EventTime { get; }
        public abstract MetaKeyStates MetaState { get; }
        public virtual int DeviceId => 0;
        public virtual InputDevice Device => null;
        public virtual InputSourceType Source { get; set; }
    }

    public sealed class InputDevice : Java.Lang.Object { InputDevice() { } }
    [Flags] public enum InputSourceType { Unknown = 0, Keyboard = 257, Dpad = 513, Touchscreen = 4098, Mouse = 8194 }

    public class KeyEvent : InputEvent
    {
        public KeyEvent(KeyEventActions action, Keycode code) { Action = action; KeyCode = code; downTime = eventTime = SystemClock.UptimeMillis(); }
        public KeyEvent(long downTime, long eventTime, KeyEventActions action, Keycode code, int repeat) : this(action, code) { this.downTime = downTime; this.eventTime = eventTime; RepeatCount = repeat; }
        public KeyEvent(long downTime, long eventTime, KeyEventActions action, Keycode code, int repeat, MetaKeyStates metaState) : this(downTime, eventTime, action, code, repeat) { meta = metaState; }
        public KeyEvent(KeyEvent origEvent) : this(origEvent.downTime, origEvent.eventTime, origEvent.Action, origEvent.KeyCode, origEvent.RepeatCount, origEvent.meta) { }
        readonly long downTime, eventTime; readonly MetaKeyStates meta;
        public KeyEventActions Action { get; }
        public Keycode KeyCode { get; }
        public int RepeatCount { get; }
        public long DownTime => downTime;
        public override long EventTime => eventTime;
        public override MetaKeyStates MetaState => meta;
        /// <summary>
        /// ScanCode is 0, and IsLongPress and IsCanceled are always false because no event flags
        /// are kept. Android derives these from the event's flags.
        /// </summary>
        public int ScanCode => 0;
        public bool IsShiftPressed => (meta & MetaKeyStates.ShiftOn) != 0;
        public bool IsAltPressed => (meta & MetaKeyStates.AltOn) != 0;
        public bool IsCtrlPressed => (meta & MetaKeyStates.CtrlOn) != 0;
        public bool IsLongPress => false;
        public bool IsCanceled => false;
        public bool IsPrintingKey => UnicodeChar != 0;
        public int UnicodeChar => GetUnicodeChar(meta);
        /// <summary>
        /// This is a fixed map: letters (upper case with shift), digits and a few punctuation keys,
        /// with 0 for every other key. Caps lock is ignored, and so are shifted digits and symbols.
        /// Example: Shift+Num1 gives '1' here, where Android's virtual key map gives '!'.
        /// </summary>
        public int GetUnicodeChar(MetaKeyStates metaState)
        {
            bool shift = (metaState & MetaKeyStates.ShiftOn) != 0;
            if (KeyCode >= Keycode.A && KeyCode <= Keycode.Z) return (shift ? 'A' : 'a') + (KeyCode - Keycode.A);
            if (KeyCode >= Keycode.Num0 && KeyCode <= Keycode.Num9) return '0' + (KeyCode - Keycode.Num0);
            switch (KeyCode)
            {
                case Keycode.Space: return ' '; case Keycode.Enter: return '\n'; case Keycode.Tab: return '\t'; case Keycode.Comma: return ',';
                case Keycode.Period: return '.'; case Keycode.Minus: return '-'; case Keycode.Equals: return '='; case Keycode.Slash: return '/';
                case Keycode.At: return '@'; case Keycode.Apostrophe: return '\''; case Keycode.Semicolon: return ';'; case Keycode.Plus: return '+';
            }
            return 0;
        }
        public char DisplayLabel => (char)char.ToUpperInvariant((char)GetUnicodeChar(MetaKeyStates.None));
        public static bool IsModifierKey(Keycode keyCode) => keyCode == Keycode.ShiftLeft || keyCode == Keycode.ShiftRight || keyCode == Keycode.AltLeft || keyCode == Keycode.AltRight || keyCode == Keycode.Sym || keyCode == Keycode.CtrlLeft || keyCode == Keycode.CtrlRight;
        public override string ToString() => "KeyEvent { action=" + Action + ", keyCode=" + KeyCode + " }";

        public interface ICallback : IJavaObject, IDisposable
        {
            bool OnKeyDown(Keycode keyCode, KeyEvent e);
            bool OnKeyLongPress(Keycode keyCode, KeyEvent e);
            bool OnKeyMultiple(Keycode keyCode, int count, KeyEvent e);
            bool OnKeyUp(Keycode keyCode, KeyEvent e);
        }
    }

    public class DragEvent : Java.Lang.Object
    {
        DragEvent() { }
        public DragAction Action { get; private set; }
        float x, y;
        public float GetX() => x;
        public float GetY() => y;
        public ClipData ClipData { get; private set; }
        public Java.Lang.Object LocalState { get; private set; }
        public bool Result { get; private set; }
        // The host makes drag events (Android's DragEvent.obtain is hidden).
        internal static DragEvent Obtain(DragAction action, float x, float y, Java.Lang.Object localState, ClipData data, bool result)
            => new DragEvent { Action = action, x = x, y = y, LocalState = localState, ClipData = data, Result = result };
        public override string ToString() => "DragEvent { action=" + Action + ", x=" + x + ", y=" + y + " }";
    }

    public class ViewTreeObserver : Java.Lang.Object
    {
        readonly List<IOnGlobalLayoutListener> globalLayout = new List<IOnGlobalLayoutListener>();
        readonly List<IOnPreDrawListener> preDraw = new List<IOnPreDrawListener>();
        readonly List<IOnScrollChangedListener> scrollChanged = new List<IOnScrollChangedListener>();
        readonly List<IOnGlobalFocusChangeListener> focusChange = new List<IOnGlobalFocusChangeListener>();
        EventHandler globalLayoutEvent, preDrawEventHandlers, scrollChangedEvent; EventHandler<PreDrawEventArgs> preDrawEvent; EventHandler<GlobalFocusChangeEventArgs> globalFocusEvent;
        internal ViewTreeObserver() { }
        public bool IsAlive { get; private set; } = true;
        void CheckIsAlive() { if (!IsAlive) throw new IllegalStateException("This ViewTreeObserver is not alive, call getViewTreeObserver() again"); }

        public event EventHandler GlobalLayout { add { CheckIsAlive(); globalLayoutEvent += value; } remove { globalLayoutEvent -= value; } }
        public event EventHandler<PreDrawEventArgs> PreDraw { add { CheckIsAlive(); preDrawEvent += value; } remove { preDrawEvent -= value; } }
        public event EventHandler ScrollChanged { add { CheckIsAlive(); scrollChangedEvent += value; } remove { scrollChangedEvent -= value; } }
        public event EventHandler<GlobalFocusChangeEventArgs> GlobalFocusChange { add { CheckIsAlive(); globalFocusEvent += value; } remove { globalFocusEvent -= value; } }

        public void AddOnGlobalLayoutListener(IOnGlobalLayoutListener listener) { CheckIsAlive(); globalLayout.Add(listener); }
        public void RemoveOnGlobalLayoutListener(IOnGlobalLayoutListener victim) { CheckIsAlive(); globalLayout.Remove(victim); }
        public void RemoveGlobalOnLayoutListener(IOnGlobalLayoutListener victim) => RemoveOnGlobalLayoutListener(victim);
        public void AddOnPreDrawListener(IOnPreDrawListener listener) { CheckIsAlive(); preDraw.Add(listener); }
        public void RemoveOnPreDrawListener(IOnPreDrawListener victim) { CheckIsAlive(); preDraw.Remove(victim); }
        public void AddOnScrollChangedListener(IOnScrollChangedListener listener) { CheckIsAlive(); scrollChanged.Add(listener); }
        public void RemoveOnScrollChangedListener(IOnScrollChangedListener victim) { CheckIsAlive(); scrollChanged.Remove(victim); }
        public void AddOnGlobalFocusChangeListener(IOnGlobalFocusChangeListener listener) { CheckIsAlive(); focusChange.Add(listener); }
        public void RemoveOnGlobalFocusChangeListener(IOnGlobalFocusChangeListener victim) { CheckIsAlive(); focusChange.Remove(victim); }

        public void DispatchOnGlobalLayout()
        {
            foreach (var l in globalLayout.ToArray()) l.OnGlobalLayout();
            globalLayoutEvent?.Invoke(this, EventArgs.Empty);
        }
        public bool DispatchOnPreDraw()
        {
            bool cancelDraw = false;
            foreach (var l in preDraw.ToArray()) cancelDraw |= !l.OnPreDraw();
            if (preDrawEvent != null) { var args = new PreDrawEventArgs(true); preDrawEvent(this, args); cancelDraw |= !args.Handled; }
            return cancelDraw;
        }
        internal void DispatchOnScrollChanged() { foreach (var l in scrollChanged.ToArray()) l.OnScrollChanged(); scrollChangedEvent?.Invoke(this, EventArgs.Empty); }
        internal void DispatchOnGlobalFocusChange(View oldFocus, View newFocus)
        {
            foreach (var l in focusChange.ToArray()) l.OnGlobalFocusChanged(oldFocus, newFocus);
            globalFocusEvent?.Invoke(this, new GlobalFocusChangeEventArgs(oldFocus, newFocus));
        }
        // A view not yet attached keeps its own observer; when it joins a tree its listeners move to the tree's observer.
        internal void Merge(ViewTreeObserver observer)
        {
            if (observer == null || observer == this) return;
            globalLayout.AddRange(observer.globalLayout); preDraw.AddRange(observer.preDraw); scrollChanged.AddRange(observer.scrollChanged); focusChange.AddRange(observer.focusChange);
            globalLayoutEvent += observer.globalLayoutEvent; preDrawEvent += observer.preDrawEvent; scrollChangedEvent += observer.scrollChangedEvent; globalFocusEvent += observer.globalFocusEvent;
            observer.Kill();
        }
        void Kill()
        {
            IsAlive = false;
            globalLayout.Clear(); preDraw.Clear(); scrollChanged.Clear(); focusChange.Clear();
            globalLayoutEvent = null; preDrawEvent = null; scrollChangedEvent = null; globalFocusEvent = null;
        }

        public interface IOnGlobalLayoutListener : IJavaObject, IDisposable { void OnGlobalLayout(); }
        public interface IOnPreDrawListener : IJavaObject, IDisposable { bool OnPreDraw(); }
        public interface IOnScrollChangedListener : IJavaObject, IDisposable { void OnScrollChanged(); }
        public interface IOnGlobalFocusChangeListener : IJavaObject, IDisposable { void OnGlobalFocusChanged(View oldFocus, View newFocus); }
        public class PreDrawEventArgs : EventArgs { public PreDrawEventArgs(bool handled) { Handled = handled; } public bool Handled { get; set; } }
        public class GlobalFocusChangeEventArgs : EventArgs
        {
            public GlobalFocusChangeEventArgs(View oldFocus, View newFocus) { OldFocus = oldFocus; NewFocus = newFocus; }
            public View OldFocus { get; }
            public View NewFocus { get; }
        }
    }

    public class View : Java.Lang.Object, Drawable.ICallback, KeyEvent.ICallback
    {
        public const int NoId = -1;
        static int nextGeneratedId = 1;
        static Handler mainHandler;
        internal static Handler MainHandler => mainHandler ?? (mainHandler = new Handler(Looper.MainLooper));

        Context context;
        ViewStates visibility = ViewStates.Visible;
        bool enabled = true, focused, pressed, selected, activated, attached, layoutRequested = true, clickable, longClickable;
        Java.Lang.Object tag;
        Dictionary<int, Java.Lang.Object> keyedTags;
        ViewGroup.LayoutParams layoutParams;
        Drawable background, foreground;
        int left, top, right, bottom, measuredWidth, measuredHeight, paddingLeft, paddingTop, paddingRight, paddingBottom, minWidth, minHeight, scrollX, scrollY;
        ViewTreeObserver floatingTreeObserver;
        ViewPropertyAnimator animator;
        IOnClickListener onClickListener;
        IOnLongClickListener onLongClickListener;
        IOnTouchListener onTouchListener;
        IOnFocusChangeListener onFocusChangeListener;
        IOnDragListener onDragListener;
        IOnKeyListener onKeyListener;
        IOnSystemUiVisibilityChangeListener onSystemUiVisibilityChangeListener;
        readonly List<IOnAttachStateChangeListener> attachStateListeners = new List<IOnAttachStateChangeListener>();
        readonly List<IOnLayoutChangeListener> layoutChangeListeners = new List<IOnLayoutChangeListener>();
        EventHandler click;
        EventHandler<LongClickEventArgs> longClick;

        public View(Context context) { this.context = context; }
        public View(Context context, IAttributeSet attrs) : this(context) { }
        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context) { }
        public View(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : this(context) { }
        protected View(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Context Context => context;
        public virtual Resources Resources => context?.Resources ?? Resources.System;
        public virtual Handler Handler => MainHandler;
        public IViewParent Parent { get; internal set; }
        public View RootView { get { View v = this; while (v.Parent is View p) v = p; return v; } }
        public virtual int Id { get; set; } = NoId;
        public virtual Java.Lang.Object Tag { get => tag; set => tag = value; }
        public virtual Java.Lang.Object GetTag(int key) => keyedTags != null && keyedTags.TryGetValue(key, out var v) ? v : null;
        public virtual void SetTag(int key, Java.Lang.Object tag) { if (keyedTags == null) keyedTags = new Dictionary<int, Java.Lang.Object>(); keyedTags[key] = tag; }
        /// <summary>
        /// Example: the first call raises the counter from 1 to 2 and returns 2 + 0x00ffffff =
        /// 0x01000001. Android's generateViewId returns small ids counting up from 1 and kept below
        /// 0x00FFFFFF.
        /// </summary>
        public static int GenerateViewId() => System.Threading.Interlocked.Increment(ref nextGeneratedId) + 0x00ffffff;

        public virtual ViewStates Visibility
        {
            get => visibility;
            set
            {
                if (visibility == value) return;
                var old = visibility;
                visibility = value;
                if (value != ViewStates.Visible && focused) ClearFocus();
                if (old == ViewStates.Gone || value == ViewStates.Gone) RequestLayout();
                OnVisibilityChanged(this, value);
                Invalidate();
            }
        }
        protected virtual void OnVisibilityChanged(View changedView, ViewStates visibility) { }
        public bool IsShown
        {
            get
            {
                View v = this;
                while (true)
                {
                    if (v.visibility != ViewStates.Visible) return false;
                    if (!(v.Parent is View p)) return v.attached;
                    v = p;
                }
            }
        }
        public virtual bool Enabled { get => enabled; set { if (enabled == value) return; enabled = value; RefreshDrawableState(); Invalidate(); } }
        public virtual bool Clickable { get => clickable; set => clickable = value; }
        public virtual bool LongClickable { get => longClickable; set => longClickable = value; }
        public virtual bool ContextClickable { get; set; }
        public virtual bool Focusable { get; set; }
        public virtual bool FocusableInTouchMode { get; set; }
        public virtual bool IsFocused => focused;
        public virtual bool HasFocus => focused || (this is ViewGroup g && g.FocusedChild != null);
        public virtual bool HasFocusable => visibility == ViewStates.Visible && (Focusable || FocusableInTouchMode);
        public virtual bool IsInTouchMode => true;
        public virtual bool Pressed { get => pressed; set { if (pressed == value) return; pressed = value; RefreshDrawableState(); DispatchSetPressed(value); } }
        protected virtual void DispatchSetPressed(bool pressed) { }
        public virtual bool Selected { get => selected; set { if (selected == value) return; selected = value; RefreshDrawableState(); Invalidate(); if (this is ViewGroup g) foreach (var c in g.Children) c.Selected = value; } }
        public virtual bool Activated { get => activated; set { if (activated == value) return; activated = value; RefreshDrawableState(); if (this is ViewGroup g) foreach (var c in g.Children) c.Activated = value; } }
        public virtual bool IsInEditMode => false;
        public virtual bool IsAttachedToWindow => attached;
        public virtual bool IsLaidOut { get; private set; }
        public virtual bool IsLayoutRequested => layoutRequested;
        public virtual bool SaveEnabled { get; set; } = true;
        public virtual bool SoundEffectsEnabled { get; set; } = true;
        public virtual bool HapticFeedbackEnabled { get; set; } = true;
        public virtual bool KeepScreenOn { get; set; }
        public virtual bool FitsSystemWindows { get; set; }
        public virtual bool DrawingCacheEnabled { get; set; }
        public virtual bool HorizontalScrollBarEnabled { get; set; }
        public virtual bool VerticalScrollBarEnabled { get; set; }
        public virtual bool ScrollbarFadingEnabled { get; set; } = true;
        public virtual bool NestedScrollingEnabled { get; set; }
        public virtual bool IsOpaque => false;
        public virtual bool IsHardwareAccelerated => false;
        public virtual ScrollbarStyles ScrollBarStyle { get; set; }
        public virtual OverScrollMode OverScrollMode { get; set; }
        public virtual TextAlignment TextAlignment { get; set; } = TextAlignment.Gravity;
        public virtual TextDirection TextDirection { get; set; } = TextDirection.FirstStrong;
        public virtual LayoutDirection LayoutDirection { get; set; } = LayoutDirection.Ltr;
        public virtual ImportantForAccessibility ImportantForAccessibility { get; set; }
        public virtual StatusBarVisibility SystemUiVisibility
        {
            get => systemUi;
            set
            {
                if (systemUi == value) return;
                systemUi = value;
                onSystemUiVisibilityChangeListener?.OnSystemUiVisibilityChange(value);
                SystemUiVisibilityChange?.Invoke(this, new SystemUiVisibilityChangeEventArgs(value));
            }
        }
        StatusBarVisibility systemUi;
        public virtual string ContentDescription { get => ContentDescriptionFormatted?.ToString(); set => ContentDescriptionFormatted = value == null ? null : (ICharSequence)new Java.Lang.String(value); }
        public virtual ICharSequence ContentDescriptionFormatted { get; set; }
        public virtual Display Display => attached ? new Display(Resources.DisplayMetrics) : null;
        public virtual IBinder WindowToken => attached ? RootView.windowToken : null;
        public virtual IBinder ApplicationWindowToken => WindowToken;
        // The window's token, given by the host when it attaches a root view to a window.
        internal IBinder windowToken;

        // Geometry
        public int Left { get => left; set => SetFrame(value, top, right, bottom); }
        public int Top { get => top; set => SetFrame(left, value, right, bottom); }
        public int Right { get => right; set => SetFrame(left, top, value, bottom); }
        public int Bottom { get => bottom; set => SetFrame(left, top, right, value); }
        public int Width => right - left;
        public int Height => bottom - top;
        public int MeasuredWidth => measuredWidth & 0x00ffffff;
        public int MeasuredHeight => measuredHeight & 0x00ffffff;
        public int MeasuredWidthAndState => measuredWidth;
        public int MeasuredHeightAndState => measuredHeight;
        public int MeasuredState => (measuredWidth & unchecked((int)0xff000000)) | ((measuredHeight >> 16) & 0x0000ff00);
        public virtual float Alpha { get; set; } = 1f;
        public virtual float TranslationX { get; set; }
        public virtual float TranslationY { get; set; }
        public virtual float TranslationZ { get; set; }
        public virtual float Elevation { get; set; }
        public virtual float Rotation { get; set; }
        public virtual float RotationX { get; set; }
        public virtual float RotationY { get; set; }
        public virtual float ScaleX { get; set; } = 1f;
        public virtual float ScaleY { get; set; } = 1f;
        public virtual float PivotX { get => pivotX ?? Width / 2f; set => pivotX = value; }
        public virtual float PivotY { get => pivotY ?? Height / 2f; set => pivotY = value; }
        float? pivotX, pivotY;
        public virtual float GetX() => left + TranslationX;
        public virtual void SetX(float x) { TranslationX = x - left; }
        public virtual float GetY() => top + TranslationY;
        public virtual void SetY(float y) { TranslationY = y - top; }
        public virtual float GetZ() => Elevation + TranslationZ;
        public virtual void SetZ(float z) { TranslationZ = z - Elevation; }
        public virtual int ScrollX { get => scrollX; set => ScrollTo(value, scrollY); }
        public virtual int ScrollY { get => scrollY; set => ScrollTo(scrollX, value); }
        public virtual void ScrollTo(int x, int y)
        {
            if (scrollX == x && scrollY == y) return;
            int oldX = scrollX, oldY = scrollY;
            scrollX = x; scrollY = y;
            OnScrollChanged(x, y, oldX, oldY);
            ScrollChange?.Invoke(this, new ScrollChangeEventArgs(this, x, y, oldX, oldY));
            if (attached) ViewTreeObserver.DispatchOnScrollChanged();
            Invalidate();
        }
        public virtual void ScrollBy(int x, int y) => ScrollTo(scrollX + x, scrollY + y);
        protected virtual void OnScrollChanged(int l, int t, int oldl, int oldt) { }
        public virtual bool CanScrollVertically(int direction) => false;
        public virtual bool CanScrollHorizontally(int direction) => false;
        public virtual void ComputeScroll() { }
        public int PaddingLeft => paddingLeft;
        public int PaddingTop => paddingTop;
        public int PaddingRight => paddingRight;
        public int PaddingBottom => paddingBottom;
        /// <summary>
        /// Start and end map to left and right whatever LayoutDirection says, here, in
        /// SetPaddingRelative and in MarginStart/MarginEnd. Android swaps them for a right-to-left
        /// layout.
        /// </summary>
        public int PaddingStart => paddingLeft;
        public int PaddingEnd => paddingRight;
        public virtual void SetPadding(int left, int top, int right, int bottom)
        {
            if (paddingLeft == left && paddingTop == top && paddingRight == right && paddingBottom == bottom) return;
            paddingLeft = left; paddingTop = top; paddingRight = right; paddingBottom = bottom;
            RequestLayout(); Invalidate();
        }
        public virtual void SetPaddingRelative(int start, int top, int end, int bottom) => SetPadding(start, top, end, bottom);
        public virtual int Baseline => -1;
        public virtual int MinimumWidth => minWidth;
        public virtual int MinimumHeight => minHeight;
        public virtual void SetMinimumWidth(int minWidth) { this.minWidth = minWidth; RequestLayout(); }
        public virtual void SetMinimumHeight(int minHeight) { this.minHeight = minHeight; RequestLayout(); }
        protected virtual int SuggestedMinimumWidth => background == null ? minWidth : System.Math.Max(minWidth, background.MinimumWidth);
        protected virtual int SuggestedMinimumHeight => background == null ? minHeight : System.Math.Max(minHeight, background.MinimumHeight);

        public virtual void GetLocationInWindow(int[] location)
        {
            float x = 0, y = 0;
            View v = this;
            while (v != null)
            {
                // Only left, top, translation and the parents' scroll are summed; scale, rotation
                // and pivot are ignored. Android maps the point through each view's transformation
                // matrix.
                x += v.left + v.TranslationX; y += v.top + v.TranslationY;
                var p = v.Parent as View;
                if (p != null) { x -= p.scrollX; y -= p.scrollY; }
                v = p;
            }
            location[0] = (int)(x + 0.5f); location[1] = (int)(y + 0.5f);
        }
        /// <summary>
        /// This gives the same result as the window location. Android adds the window's own offset
        /// on the screen.
        /// </summary>
        public virtual void GetLocationOnScreen(int[] location) => GetLocationInWindow(location);
        public bool GetGlobalVisibleRect(Rect r) => GetGlobalVisibleRect(r, null);
        public virtual bool GetGlobalVisibleRect(Rect r, Point globalOffset)
        {
            var loc = new int[2];
            GetLocationInWindow(loc);
            r.Set(loc[0], loc[1], loc[0] + Width, loc[1] + Height);
            globalOffset?.Set(loc[0] - scrollX, loc[1] - scrollY);
            return IsShown && Width > 0 && Height > 0;
        }
        public bool GetLocalVisibleRect(Rect r) { r.Set(scrollX, scrollY, scrollX + Width, scrollY + Height); return IsShown && Width > 0 && Height > 0; }
        public virtual void GetHitRect(Rect outRect) { outRect.Set(left, top, right, bottom); }
        public virtual void GetDrawingRect(Rect outRect) { outRect.Set(scrollX, scrollY, scrollX + Width, scrollY + Height); }
        public virtual void GetFocusedRect(Rect r) => GetDrawingRect(r);
        public virtual void OffsetTopAndBottom(int offset) { top += offset; bottom += offset; }
        public virtual void OffsetLeftAndRight(int offset) { left += offset; right += offset; }

        // Layout parameters
        public virtual ViewGroup.LayoutParams LayoutParameters
        {
            get => layoutParams;
            set
            {
                layoutParams = value ?? throw new NullPointerException("Layout parameters cannot be null");
                if (Parent is ViewGroup g) g.OnSetLayoutParams(this, value);
                RequestLayout();
            }
        }

        // Background and drawing
        public virtual Drawable Background { get => background; set => SetBackgroundDrawable(value); }
        public virtual void SetBackgroundDrawable(Drawable background)
        {
            if (this.background == background) return;
            if (this.background != null) this.background.SetCallback(null);
            this.background = background;
            if (background != null) { background.SetCallback(this); if (background.IsStateful) background.SetState(GetDrawableState()); }
            RequestLayout(); Invalidate();
        }
        public virtual void SetBackground(Drawable background) => SetBackgroundDrawable(background);
        public virtual void SetBackgroundColor(Color color)
        {
            if (background is ColorDrawable cd) { cd.Mutate(); cd.Color = color; Invalidate(); }
            else SetBackgroundDrawable(new ColorDrawable(color));
        }
        public virtual void SetBackgroundResource(int resid) => SetBackgroundDrawable(resid == 0 ? null : Resources.GetDrawable(resid, context?.Theme));
        public virtual ColorStateList BackgroundTintList { get; set; }
        public virtual Drawable Foreground { get => foreground; set { foreground = value; Invalidate(); } }
        public virtual void Invalidate() { }
        public virtual void BringToFront() { if (Parent is ViewGroup group && group.RawChildren.Remove(this)) { group.RawChildren.Add(this); group.RequestLayout(); } }
        public virtual void Invalidate(Rect dirty) => Invalidate();
        public virtual void Invalidate(int l, int t, int r, int b) => Invalidate();
        public virtual void PostInvalidate() => Post(Invalidate);
        public virtual void PostInvalidate(int left, int top, int right, int bottom) => Post(Invalidate);
        public virtual void PostInvalidateDelayed(long delayMilliseconds) => PostDelayed(Invalidate, delayMilliseconds);
        public virtual void PostInvalidateOnAnimation() => Post(Invalidate);
        public virtual void InvalidateDrawable(Drawable drawable) => Invalidate();
        public virtual void ScheduleDrawable(Drawable who, IRunnable what, long when) => Handler.PostAtTime(what, when);
        public virtual void UnscheduleDrawable(Drawable who, IRunnable what) => Handler.RemoveCallbacks(what);
        protected virtual bool VerifyDrawable(Drawable who) => who == background || who == foreground;
        public virtual void SetWillNotDraw(bool willNotDraw) { WillNotDrawFlag = willNotDraw; }
        public virtual bool WillNotDraw() => WillNotDrawFlag;
        internal bool WillNotDrawFlag;
        internal ViewGroup.LayoutParams LayoutParametersInternal { set => layoutParams = value; }
        public virtual void SetLayerType(LayerType layerType, Paint paint) { LayerType = layerType; }
        public virtual LayerType LayerType { get; private set; }
        public virtual void Draw(Canvas canvas)
        {
            background?.SetBounds(0, 0, Width, Height);
            background?.Draw(canvas);
            if (!WillNotDrawFlag) OnDraw(canvas);
            DispatchDraw(canvas);
            foreground?.Draw(canvas);
        }
        protected virtual void OnDraw(Canvas canvas) { }
        protected virtual void DispatchDraw(Canvas canvas) { }
        public virtual void OnDrawForeground(Canvas canvas) { }

        // Drawable state
        public int[] GetDrawableState()
        {
            var s = new List<int>();
            if (enabled) s.Add(StateEnabled);
            if (focused) s.Add(StateFocused);
            if (pressed) s.Add(StatePressed);
            if (selected) s.Add(StateSelected);
            if (activated) s.Add(StateActivated);
            // state_window_focused is added whenever the view is attached. Android adds it only
            // while the window has input focus.
            if (attached) s.Add(StateWindowFocused);
            return OnCreateDrawableState(s);
        }
        // android.R.attr.state_* ids, as the framework declares them.
        internal const int StateEnabled = 16842910, StateFocused = 16842908, StatePressed = 16842919, StateSelected = 16842913, StateActivated = 16843518, StateWindowFocused = 16842909, StateChecked = 16842912;
        internal virtual int[] OnCreateDrawableState(List<int> state) => state.ToArray();
        /// <summary>
        /// GetDrawableState builds its array through the internal List overload and never calls
        /// this one, so overriding this does not change the drawable state. On Android,
        /// getDrawableState goes through onCreateDrawableState(0).
        /// </summary>
        protected virtual int[] OnCreateDrawableState(int extraSpace) => GetDrawableState();
        public virtual void RefreshDrawableState() { DrawableStateChanged(); (Parent as ViewGroup)?.ChildDrawableStateChanged(this); }
        protected virtual void DrawableStateChanged() { var state = GetDrawableState(); if (background != null && background.IsStateful) background.SetState(state); if (foreground != null && foreground.IsStateful) foreground.SetState(state); }
        public virtual void JumpDrawablesToCurrentState() { }

        // Measure and layout
        public void Measure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // OnMeasure always runs, and nothing checks that it called SetMeasuredDimension.
            // Android skips onMeasure when the specs are unchanged and no layout was forced, and
            // throws IllegalStateException when an override does not set the measured size.
            OnMeasure(widthMeasureSpec, heightMeasureSpec);
            layoutRequested = false;
        }
        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            SetMeasuredDimension(GetDefaultSize(SuggestedMinimumWidth, widthMeasureSpec), GetDefaultSize(SuggestedMinimumHeight, heightMeasureSpec));
        }
        protected void SetMeasuredDimension(int measuredWidth, int measuredHeight) { this.measuredWidth = measuredWidth; this.measuredHeight = measuredHeight; }
        public static int GetDefaultSize(int size, int measureSpec)
        {
            var mode = MeasureSpec.GetMode(measureSpec);
            return mode == MeasureSpecMode.AtMost || mode == MeasureSpecMode.Exactly ? MeasureSpec.GetSize(measureSpec) : size;
        }
        public static int ResolveSize(int size, int measureSpec) => ResolveSizeAndState(size, measureSpec, 0) & 0x00ffffff;
        public static int ResolveSizeAndState(int size, int measureSpec, int childMeasuredState)
        {
            var mode = MeasureSpec.GetMode(measureSpec);
            int specSize = MeasureSpec.GetSize(measureSpec), result;
            if (mode == MeasureSpecMode.AtMost) result = specSize < size ? (specSize | 0x01000000) : size;
            else if (mode == MeasureSpecMode.Exactly) result = specSize;
            else result = size;
            return result | (childMeasuredState & unchecked((int)0xff000000));
        }
        public static int CombineMeasuredStates(int curState, int newState) => curState | newState;
        public virtual void Layout(int l, int t, int r, int b)
        {
            int oldL = left, oldT = top, oldR = right, oldB = bottom;
            bool changed = SetFrame(l, t, r, b);
            // OnLayout and the layout-change listeners and event run on every call, even with the
            // same bounds and no pending request (changed is then false). Android runs them only
            // when the bounds changed or a layout was required.
            OnLayout(changed, l, t, r, b);
            IsLaidOut = true;
            layoutRequested = false;
            foreach (var listener in layoutChangeListeners.ToArray()) listener.OnLayoutChange(this, l, t, r, b, oldL, oldT, oldR, oldB);
            LayoutChange?.Invoke(this, new LayoutChangeEventArgs(l, t, r, b, oldL, oldT, oldR, oldB));
            if (Parent == null && attached) ViewTreeObserver.DispatchOnGlobalLayout();
        }
        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom) { }
        bool SetFrame(int l, int t, int r, int b)
        {
            if (left == l && top == t && right == r && bottom == b) return false;
            int oldW = Width, oldH = Height;
            left = l; top = t; right = r; bottom = b;
            if (oldW != Width || oldH != Height) OnSizeChanged(Width, Height, oldW, oldH);
            return true;
        }
        protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh) { }
        public virtual void RequestLayout()
        {
            layoutRequested = true;
            if (Parent != null && !Parent.IsLayoutRequested) Parent.RequestLayout();
        }
        public virtual void ForceLayout() { layoutRequested = true; }
        public virtual void AddOnLayoutChangeListener(IOnLayoutChangeListener listener) { layoutChangeListeners.Add(listener); }
        public virtual void RemoveOnLayoutChangeListener(IOnLayoutChangeListener listener) { layoutChangeListeners.Remove(listener); }
        public event EventHandler<LayoutChangeEventArgs> LayoutChange;

        public static class MeasureSpec
        {
            const int ModeMask = unchecked((int)0xC0000000);
            public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & ~ModeMask) | ((int)mode & ModeMask);
            public static MeasureSpecMode GetMode(int measureSpec) => (MeasureSpecMode)(measureSpec & ModeMask);
            public static int GetSize(int measureSpec) => measureSpec & ~ModeMask;
            public static string ToString(int measureSpec) => "MeasureSpec: " + GetMode(measureSpec) + " " + GetSize(measureSpec);
        }

        // Tree
        public virtual ViewTreeObserver ViewTreeObserver
        {
            get
            {
                var root = RootView;
                if (root.floatingTreeObserver == null || !root.floatingTreeObserver.IsAlive) root.floatingTreeObserver = new ViewTreeObserver();
                return root.floatingTreeObserver;
            }
        }
        internal void MergeTreeObserverInto(View newRoot)
        {
            if (floatingTreeObserver != null && floatingTreeObserver != newRoot.ViewTreeObserver) newRoot.ViewTreeObserver.Merge(floatingTreeObserver);
            floatingTreeObserver = null;
        }
        public View FindViewById(int id) => id == NoId ? null : FindViewTraversal(id);
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
        internal virtual View FindViewTraversal(int id) => Id == id ? this : null;
        public View FindViewWithTag(Java.Lang.Object tag) => tag == null ? null : FindViewWithTagTraversal(tag);
        internal virtual View FindViewWithTagTraversal(Java.Lang.Object tag) => tag.Equals(this.tag) ? this : null;
        /// <summary>
        /// There is no focus search; this always returns null. Android finds the next view in that
        /// direction through FocusFinder.
        /// </summary>
        public virtual View FocusSearch(FocusSearchDirection direction) => null;
        public virtual View FindFocus() => focused ? this : null;

        // Attach state
        internal virtual void DispatchAttachedToWindow()
        {
            if (attached) return;
            attached = true;
            OnAttachedToWindow();
            foreach (var l in attachStateListeners.ToArray()) l.OnViewAttachedToWindow(this);
            ViewAttachedToWindow?.Invoke(this, new ViewAttachedToWindowEventArgs(this));
            RefreshDrawableState();
        }
        internal virtual void DispatchDetachedFromWindow()
        {
            if (!attached) return;
            if (focused) ClearFocus();
            OnDetachedFromWindow();
            attached = false;
            foreach (var l in attachStateListeners.ToArray()) l.OnViewDetachedFromWindow(this);
            ViewDetachedFromWindow?.Invoke(this, new ViewDetachedFromWindowEventArgs(this));
        }
        protected virtual void OnAttachedToWindow() { }
        protected virtual void OnDetachedFromWindow() { if (animator != null) animator.Cancel(); Animation?.Cancel(); }
        public virtual void OnWindowFocusChanged(bool hasWindowFocus) { }
        protected virtual void OnWindowVisibilityChanged(ViewStates visibility) { }
        protected virtual void OnFinishInflate() { }
        // The inflater calls this when the view's children have been inflated (View.onFinishInflate is protected).
        internal void DispatchFinishInflate() => OnFinishInflate();
        public virtual void AddOnAttachStateChangeListener(IOnAttachStateChangeListener listener) { attachStateListeners.Add(listener); }
        public virtual void RemoveOnAttachStateChangeListener(IOnAttachStateChangeListener listener) { attachStateListeners.Remove(listener); }
        public event EventHandler<ViewAttachedToWindowEventArgs> ViewAttachedToWindow;
        public event EventHandler<ViewDetachedFromWindowEventArgs> ViewDetachedFromWindow;

        // Posting
        public virtual bool Post(Action action) => Handler.Post(action);
        public virtual bool Post(IRunnable action) => Handler.Post(action);
        public virtual bool PostDelayed(Action action, long delayMillis) => Handler.PostDelayed(action, delayMillis);
        public virtual bool PostDelayed(IRunnable action, long delayMillis) => Handler.PostDelayed(action, delayMillis);
        public virtual void PostOnAnimation(Action action) => Handler.Post(action);
        public virtual void PostOnAnimation(IRunnable action) => Handler.Post(action);
        public virtual void PostOnAnimationDelayed(Action action, long delayMillis) => Handler.PostDelayed(action, delayMillis);
        public virtual bool RemoveCallbacks(Action action) { Handler.RemoveCallbacks(action); return true; }
        public virtual bool RemoveCallbacks(IRunnable action) { Handler.RemoveCallbacks(action); return true; }

        // Click / long click
        public event EventHandler Click { add { click += value; Clickable = true; } remove { click -= value; } }
        public event EventHandler<LongClickEventArgs> LongClick { add { longClick += value; LongClickable = true; } remove { longClick -= value; } }
        public virtual void SetOnClickListener(IOnClickListener l) { if (l != null && !Clickable) Clickable = true; onClickListener = l; }
        public virtual void SetOnLongClickListener(IOnLongClickListener l) { if (l != null && !LongClickable) LongClickable = true; onLongClickListener = l; }
        public virtual bool HasOnClickListeners => onClickListener != null || click != null;
        /// <summary>
        /// Both the IOnClickListener and the Click handlers run, and the result is true if either
        /// exists. In Xamarin.Android the Click event is itself registered through
        /// SetOnClickListener, so setting one replaces the other.
        /// </summary>
        public virtual bool PerformClick()
        {
            bool result = false;
            if (onClickListener != null) { onClickListener.OnClick(this); result = true; }
            if (click != null) { click(this, EventArgs.Empty); result = true; }
            return result;
        }
        public virtual bool CallOnClick() => PerformClick();
        public virtual bool PerformLongClick()
        {
            bool handled = false;
            if (onLongClickListener != null) handled = onLongClickListener.OnLongClick(this);
            if (!handled && longClick != null) { var args = new LongClickEventArgs(true); longClick(this, args); handled = args.Handled; }
            return handled;
        }
        public virtual bool PerformContextClick() => false;
        public virtual bool PerformHapticFeedback(FeedbackConstants feedbackConstant) => HapticFeedbackEnabled;
        public virtual void PlaySoundEffect(SoundEffects soundConstant) { }

        // Touch
        public event EventHandler<TouchEventArgs> Touch;
        public virtual void SetOnTouchListener(IOnTouchListener l) { onTouchListener = l; }
        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            if (enabled)
            {
                if (onTouchListener != null && onTouchListener.OnTouch(this, e)) return true;
                if (Touch != null) { var args = new TouchEventArgs(true, e); Touch(this, args); if (args.Handled) return true; }
            }
            return OnTouchEvent(e);
        }
        public virtual bool OnTouchEvent(MotionEvent e)
        {
            bool clickable = Clickable || LongClickable;
            if (!enabled) { if (e.ActionMasked == MotionEventActions.Up) Pressed = false; return clickable; }
            if (!clickable) return false;
            switch (e.ActionMasked)
            {
                case MotionEventActions.Down:
                    Pressed = true;
                    // When the view takes focus here, the same tap still clicks on Up. Android
                    // skips the click for the tap that gave a focusable-in-touch-mode view its
                    // focus.
                    if (FocusableInTouchMode && !focused) RequestFocus();
                    break;
                case MotionEventActions.Up:
                    if (pressed)
                    {
                        Pressed = false;
                        // A long press is detected only at Up, from EventTime - DownTime of at
                        // least 500 ms; Android fires it from a timer while the finger is still
                        // down. Example: down at 1000 and up at 1600 gives 600, so
                        // PerformLongClick runs, and if it returns true no click follows.
                        if (LongClickable && e.EventTime - e.DownTime >= ViewConfiguration.LongPressTimeout && PerformLongClick()) break;
                        PerformClick();
                    }
                    break;
                case MotionEventActions.Cancel:
                    Pressed = false;
                    break;
                case MotionEventActions.Move:
                    // Leaving the bounds by more than 1 px cancels the press. Android allows the
                    // scaled touch slop around the view.
                    if (e.GetX() < -1 || e.GetY() < -1 || e.GetX() > Width + 1 || e.GetY() > Height + 1) Pressed = false;
                    break;
            }
            return true;
        }
        public virtual bool OnGenericMotionEvent(MotionEvent e) => false;
        public virtual bool OnInterceptTouchEventCompat(MotionEvent e) => false;

        // Keys
        public event EventHandler<KeyEventArgs> KeyPress;
        public virtual void SetOnKeyListener(IOnKeyListener l) { onKeyListener = l; }
        public virtual bool DispatchKeyEvent(KeyEvent e)
        {
            if (enabled)
            {
                if (onKeyListener != null && onKeyListener.OnKey(this, e.KeyCode, e)) return true;
                if (KeyPress != null) { var args = new KeyEventArgs(true, e.KeyCode, e); KeyPress(this, args); if (args.Handled) return true; }
            }
            return e.Action == KeyEventActions.Down ? OnKeyDown(e.KeyCode, e) : e.Action == KeyEventActions.Up ? OnKeyUp(e.KeyCode, e) : OnKeyMultiple(e.KeyCode, 1, e);
        }
        public virtual bool OnKeyDown(Keycode keyCode, KeyEvent e) => (keyCode == Keycode.Enter || keyCode == Keycode.DpadCenter) && enabled && (Clickable || LongClickable) && (Pressed = true);
        public virtual bool OnKeyUp(Keycode keyCode, KeyEvent e)
        {
            if ((keyCode == Keycode.Enter || keyCode == Keycode.DpadCenter) && enabled && pressed) { Pressed = false; return PerformClick(); }
            return false;
        }
        public virtual bool OnKeyLongPress(Keycode keyCode, KeyEvent e) => false;
        public virtual bool OnKeyMultiple(Keycode keyCode, int count, KeyEvent e) => false;
        public virtual bool OnKeyPreIme(Keycode keyCode, KeyEvent e) => false;
        public virtual bool OnCheckIsTextEditor() => false;
        public virtual IInputConnection OnCreateInputConnection(EditorInfo outAttrs) => null;

        // Focus
        public event EventHandler<FocusChangeEventArgs> FocusChange;
        public virtual IOnFocusChangeListener OnFocusChangeListener { get => onFocusChangeListener; set => onFocusChangeListener = value; }
        public bool RequestFocus() => RequestFocus(FocusSearchDirection.Down, null);
        public bool RequestFocus(FocusSearchDirection direction) => RequestFocus(direction, null);
        public virtual bool RequestFocus(FocusSearchDirection direction, Rect previouslyFocusedRect)
        {
            // In touch mode, which IsInTouchMode always reports here, Android refuses focus to a
            // view that is Focusable but not FocusableInTouchMode. Here either flag is enough.
            if (!(Focusable || FocusableInTouchMode) || visibility != ViewStates.Visible || !enabled) return false;
            for (var p = Parent as View; p != null; p = p.Parent as View)
                if (p is ViewGroup g && g.DescendantFocusability == DescendantFocusability.BlockDescendants) return false;
            HandleFocusGainInternal(direction, previouslyFocusedRect);
            return true;
        }
        public bool RequestFocusFromTouch() => RequestFocus();
        internal void HandleFocusGainInternal(FocusSearchDirection direction, Rect previouslyFocusedRect)
        {
            if (focused) return;
            var root = RootView;
            var old = root.FindFocus();
            if (old != null && old != this) old.UnFocus();
            focused = true;
            (Parent as ViewGroup)?.RequestChildFocus(this, this);
            OnFocusChanged(true, direction, previouslyFocusedRect);
            RefreshDrawableState();
            if (attached) ViewTreeObserver.DispatchOnGlobalFocusChange(old, this);
        }
        internal void UnFocus()
        {
            if (!focused) return;
            focused = false;
            (Parent as ViewGroup)?.ClearChildFocus(this);
            OnFocusChanged(false, 0, null);
            RefreshDrawableState();
        }
        public virtual void ClearFocus()
        {
            if (!focused) return;
            UnFocus();
            if (attached) ViewTreeObserver.DispatchOnGlobalFocusChange(this, null);
        }
        protected virtual void OnFocusChanged(bool gainFocus, FocusSearchDirection direction, Rect previouslyFocusedRect)
        {
            onFocusChangeListener?.OnFocusChange(this, gainFocus);
            FocusChange?.Invoke(this, new FocusChangeEventArgs(true, gainFocus));
        }

        // Drag and drop
        public event EventHandler<DragEventArgs> Drag;
        public virtual void SetOnDragListener(IOnDragListener l) { onDragListener = l; }
        public bool StartDrag(ClipData data, DragShadowBuilder shadowBuilder, Java.Lang.Object myLocalState, int flags) => StartDragAndDrop(data, shadowBuilder, myLocalState, flags);
        // The drag itself is driven by the host (no pointer here): the drag is accepted and its state kept for the host.
        public bool StartDragAndDrop(ClipData data, DragShadowBuilder shadowBuilder, Java.Lang.Object myLocalState, int flags)
        {
            CurrentDrag = new DragState { Data = data, ShadowBuilder = shadowBuilder, LocalState = myLocalState, Flags = flags, Source = this };
            return attached;
        }
        internal static DragState CurrentDrag;
        internal sealed class DragState { public ClipData Data; public DragShadowBuilder ShadowBuilder; public Java.Lang.Object LocalState; public int Flags; public View Source; }
        public virtual void CancelDragAndDrop() { CurrentDrag = null; }
        public virtual bool DispatchDragEvent(DragEvent e)
        {
            if (enabled)
            {
                if (onDragListener != null && onDragListener.OnDrag(this, e)) return true;
                if (Drag != null) { var args = new DragEventArgs(true, e); Drag(this, args); if (args.Handled) return true; }
            }
            return OnDragEvent(e);
        }
        public virtual bool OnDragEvent(DragEvent e) => false;

        // System UI
        public event EventHandler<SystemUiVisibilityChangeEventArgs> SystemUiVisibilityChange;
        public event EventHandler<ScrollChangeEventArgs> ScrollChange;
        public virtual void SetOnSystemUiVisibilityChangeListener(IOnSystemUiVisibilityChangeListener l) { onSystemUiVisibilityChangeListener = l; }

        // Animation
        public virtual Android.Views.Animations.Animation Animation { get; set; }
        public virtual void StartAnimation(Android.Views.Animations.Animation animation)
        {
            animation.StartTime = Android.Views.Animations.Animation.StartOnFirstFrame;
            Animation = animation;
            animation.Run(this);
            Invalidate();
        }
        public virtual void ClearAnimation() { var a = Animation; Animation = null; a?.Detach(this); }
        public virtual ViewPropertyAnimator Animate() => animator ?? (animator = new ViewPropertyAnimator(this));
        protected virtual void OnAnimationStart() { }
        protected virtual void OnAnimationEnd() { }
        internal void DispatchAnimationEnd() => OnAnimationEnd();

        // State saving
        protected virtual IParcelable OnSaveInstanceState() => BaseSavedState.EmptyState;
        protected virtual void OnRestoreInstanceState(IParcelable state) { }
        public virtual void SaveHierarchyState(SparseArray container) { DispatchSaveInstanceState(container); }
        public virtual void RestoreHierarchyState(SparseArray container) { DispatchRestoreInstanceState(container); }
        protected virtual void DispatchSaveInstanceState(SparseArray container)
        {
            if (Id != NoId && SaveEnabled) { var s = OnSaveInstanceState(); if (s != null) container.Put(Id, (Java.Lang.Object)s); }
        }
        protected virtual void DispatchRestoreInstanceState(SparseArray container)
        {
            if (Id != NoId && container.Get(Id) is IParcelable s) OnRestoreInstanceState(s);
        }

        public static View Inflate(Context context, int resource, ViewGroup root) => LayoutInflater.From(context).Inflate(resource, root);

        public override string ToString() => GetType().FullName + "{" + (visibility == ViewStates.Visible ? "V" : visibility == ViewStates.Invisible ? "I" : "G") + (enabled ? "E" : ".") + (focused ? "F" : ".") + " " + left + "," + top + "-" + right + "," + bottom + (Id != NoId ? " #" + Id.ToString("x") : "") + "}";

        public class BaseSavedState : AbsSavedState
        {
            public BaseSavedState(IParcelable superState) : base(superState) { }
            internal static readonly BaseSavedState EmptyState = new BaseSavedState((IParcelable)null);
        }

        public class DragShadowBuilder : Java.Lang.Object
        {
            public DragShadowBuilder() { }
            public DragShadowBuilder(View view) { View = view; }
            public View View { get; }
            public virtual void OnProvideShadowMetrics(Point outShadowSize, Point outShadowTouchPoint)
            {
                if (View != null) { outShadowSize.Set(View.Width, View.Height); outShadowTouchPoint.Set(View.Width / 2, View.Height / 2); }
            }
            public virtual void OnDrawShadow(Canvas canvas) { View?.Draw(canvas); }
        }

        public interface IOnClickListener : IJavaObject, IDisposable { void OnClick(View v); }
        public interface IOnLongClickListener : IJavaObject, IDisposable { bool OnLongClick(View v); }
        public interface IOnTouchListener : IJavaObject, IDisposable { bool OnTouch(View v, MotionEvent e); }
        public interface IOnFocusChangeListener : IJavaObject, IDisposable { void OnFocusChange(View v, bool hasFocus); }
        public interface IOnDragListener : IJavaObject, IDisposable { bool OnDrag(View v, DragEvent e); }
        public interface IOnKeyListener : IJavaObject, IDisposable { bool OnKey(View v, Keycode keyCode, KeyEvent e); }
        public interface IOnSystemUiVisibilityChangeListener : IJavaObject, IDisposable { void OnSystemUiVisibilityChange(StatusBarVisibility visibility); }
        public interface IOnAttachStateChangeListener : IJavaObject, IDisposable { void OnViewAttachedToWindow(View attachedView); void OnViewDetachedFromWindow(View detachedView); }
        public interface IOnLayoutChangeListener : IJavaObject, IDisposable { void OnLayoutChange(View v, int left, int top, int right, int bottom, int oldLeft, int oldTop, int oldRight, int oldBottom); }
        public interface IOnScrollChangeListener : IJavaObject, IDisposable { void OnScrollChange(View v, int scrollX, int scrollY, int oldScrollX, int oldScrollY); }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e) { Handled = handled; Event = e; }
            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }
        public class LongClickEventArgs : EventArgs { public LongClickEventArgs(bool handled) { Handled = handled; } public bool Handled { get; set; } }
        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool handled, bool hasFocus) { Handled = handled; HasFocus = hasFocus; }
            public bool Handled { get; set; }
            public bool HasFocus { get; }
        }
        public class DragEventArgs : EventArgs
        {
            public DragEventArgs(bool handled, DragEvent e) { Handled = handled; Event = e; }
            public bool Handled { get; set; }
            public DragEvent Event { get; }
        }
        public class KeyEventArgs : EventArgs
        {
            public KeyEventArgs(bool handled, Keycode keyCode, KeyEvent e) { Handled = handled; KeyCode = keyCode; Event = e; }
            public bool Handled { get; set; }
            public Keycode KeyCode { get; }
            public KeyEvent Event { get; }
        }
        public class SystemUiVisibilityChangeEventArgs : EventArgs { public SystemUiVisibilityChangeEventArgs(StatusBarVisibility visibility) { Visibility = visibility; } public StatusBarVisibility Visibility { get; } }
        public class ViewAttachedToWindowEventArgs : EventArgs { public ViewAttachedToWindowEventArgs(View attachedView) { AttachedView = attachedView; } public View AttachedView { get; } }
        public class ViewDetachedFromWindowEventArgs : EventArgs { public ViewDetachedFromWindowEventArgs(View detachedView) { DetachedView = detachedView; } public View DetachedView { get; } }
        public class ScrollChangeEventArgs : EventArgs
        {
            public ScrollChangeEventArgs(View v, int scrollX, int scrollY, int oldScrollX, int oldScrollY) { V = v; ScrollX = scrollX; ScrollY = scrollY; OldScrollX = oldScrollX; OldScrollY = oldScrollY; }
            public View V { get; }
            public int ScrollX { get; }
            public int ScrollY { get; }
            public int OldScrollX { get; }
            public int OldScrollY { get; }
        }
        public class LayoutChangeEventArgs : EventArgs
        {
            public LayoutChangeEventArgs(int left, int top, int right, int bottom, int oldLeft, int oldTop, int oldRight, int oldBottom)
            { Left = left; Top = top; Right = right; Bottom = bottom; OldLeft = oldLeft; OldTop = oldTop; OldRight = oldRight; OldBottom = oldBottom; }
            public int Left { get; } public int Top { get; } public int Right { get; } public int Bottom { get; }
            public int OldLeft { get; } public int OldTop { get; } public int OldRight { get; } public int OldBottom { get; }
        }
    }

    public enum OverScrollMode { Always = 0, IfContentScrolls = 1, Never = 2 }
    public enum SoundEffects { Click = 0, NavigationLeft = 1, NavigationUp = 2, NavigationRight = 3, NavigationDown = 4 }

    public abstract class AbsSavedState : Java.Lang.Object, IParcelable
    {
        /// <summary>
        /// A null super state is accepted, and BaseSavedState.EmptyState relies on that. Android's
        /// AbsSavedState constructor throws IllegalArgumentException for null.
        /// </summary>
        protected AbsSavedState(IParcelable superState) { SuperState = superState; }
        public IParcelable SuperState { get; }
    }

    public abstract class ViewGroup : View, IViewParent, IViewManager
    {
        readonly List<View> children = new List<View>();
        View focusedChild, touchTarget;
        bool disallowIntercept;
        IOnHierarchyChangeListener hierarchyListener;

        // A ViewGroup does not draw itself unless told to (SetWillNotDraw(false)), as on Android.
        public ViewGroup(Context context) : base(context) { WillNotDrawFlag = true; }
        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { WillNotDrawFlag = true; }
        public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { WillNotDrawFlag = true; }
        public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { WillNotDrawFlag = true; }
        protected ViewGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { WillNotDrawFlag = true; }

        // Lets adapter views (re)build their item children before the list is read, as Android does in its layout pass.
        internal virtual void SyncChildren() { }
        internal IList<View> Children { get { SyncChildren(); return children; } }
        internal List<View> RawChildren => children;
        public int ChildCount { get { SyncChildren(); return children.Count; } }
        public View GetChildAt(int index) { SyncChildren(); return index >= 0 && index < children.Count ? children[index] : null; }
        public int IndexOfChild(View child) { SyncChildren(); return children.IndexOf(child); }
        public virtual View FocusedChild => focusedChild;
        public virtual DescendantFocusability DescendantFocusability { get; set; } = DescendantFocusability.BeforeDescendants;
        public virtual bool ClipChildren { get; private set; } = true;
        public virtual void SetClipChildren(bool clipChildren) { ClipChildren = clipChildren; }
        public virtual bool ClipToPadding { get; private set; } = true;
        public virtual void SetClipToPadding(bool clipToPadding) { ClipToPadding = clipToPadding; }
        public virtual bool MotionEventSplittingEnabled { get; set; } = true;
        public virtual bool AlwaysDrawnWithCacheEnabled { get; set; }
        public virtual bool AddStatesFromChildren { get; set; }
        public virtual Android.Animation.LayoutTransition LayoutTransition { get; set; }
        public virtual LayoutAnimationController LayoutAnimation { get; set; }
        public virtual void SetOnHierarchyChangeListener(IOnHierarchyChangeListener listener) { hierarchyListener = listener; }
        public event EventHandler<ChildViewAddedEventArgs> ChildViewAdded;
        public event EventHandler<ChildViewRemovedEventArgs> ChildViewRemoved;

        public virtual void AddView(View child) => AddView(child, -1);
        public virtual void AddView(View child, int index)
        {
            if (child == null) throw new IllegalArgumentException("Cannot add a null child view to a ViewGroup");
            var lp = child.LayoutParameters ?? GenerateDefaultLayoutParams();
            if (lp == null) throw new IllegalArgumentException("generateDefaultLayoutParams() cannot return null");
            AddView(child, index, lp);
        }
        public virtual void AddView(View child, int width, int height)
        {
            var lp = GenerateDefaultLayoutParams();
            lp.Width = width; lp.Height = height;
            AddView(child, -1, lp);
        }
        public virtual void AddView(View child, LayoutParams @params) => AddView(child, -1, @params);
        public virtual void AddView(View child, int index, LayoutParams @params)
        {
            RequestLayout();
            Invalidate();
            AddViewInner(child, index, @params);
        }
        protected bool AddViewInLayout(View child, int index, LayoutParams @params) { AddViewInner(child, index, @params); return true; }
        void AddViewInner(View child, int index, LayoutParams @params)
        {
            if (child.Parent != null) throw new IllegalStateException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            if (!CheckLayoutParams(@params)) @params = GenerateLayoutParams(@params);
            child.LayoutParametersInternal = @params;
            SyncChildren();
            // An index past the end appends here. Android appends for a negative index or exactly
            // the child count, and throws IndexOutOfBoundsException for a larger one.
            if (index < 0 || index > children.Count) index = children.Count;
            children.Insert(index, child);
            child.Parent = this;
            child.MergeTreeObserverInto(RootView);
            if (child.HasFocus) RequestChildFocus(child, child.FindFocus());
            if (IsAttachedToWindow) child.DispatchAttachedToWindow();
            OnViewAdded(child);
            hierarchyListener?.OnChildViewAdded(this, child);
            ChildViewAdded?.Invoke(this, new ChildViewAddedEventArgs(this, child));
        }
        public virtual void OnViewAdded(View child) { }
        public virtual void OnViewRemoved(View child) { }
        internal void OnSetLayoutParams(View child, LayoutParams lp) { }
        public virtual void RemoveView(View view)
        {
            if (RemoveViewInternal(view)) { RequestLayout(); Invalidate(); }
        }
        public virtual void RemoveViewInLayout(View view) => RemoveViewInternal(view);
        public virtual void RemoveViewAt(int index) { SyncChildren(); if (index >= 0 && index < children.Count) RemoveView(children[index]); }
        public virtual void RemoveViews(int start, int count) { SyncChildren(); foreach (var v in children.Skip(start).Take(count).ToArray()) RemoveViewInternal(v); RequestLayout(); Invalidate(); }
        public virtual void RemoveViewsInLayout(int start, int count) { SyncChildren(); foreach (var v in children.Skip(start).Take(count).ToArray()) RemoveViewInternal(v); }
        public virtual void RemoveAllViews() { RemoveAllViewsInLayout(); RequestLayout(); Invalidate(); }
        public virtual void RemoveAllViewsInLayout() { foreach (var v in children.ToArray()) RemoveViewInternal(v); }
        protected void RemoveDetachedView(View child, bool animate) => RemoveViewInternal(child);
        internal bool RemoveViewInternal(View view)
        {
            int index = children.IndexOf(view);
            if (index < 0) return false;
            if (view == focusedChild || view.HasFocus) { var f = view.FindFocus(); f?.ClearFocus(); focusedChild = null; }
            if (view == touchTarget) touchTarget = null;
            if (view.IsAttachedToWindow) view.DispatchDetachedFromWindow();
            children.RemoveAt(index);
            view.Parent = null;
            OnViewRemoved(view);
            hierarchyListener?.OnChildViewRemoved(this, view);
            ChildViewRemoved?.Invoke(this, new ChildViewRemovedEventArgs(this, view));
            return true;
        }
        public virtual void UpdateViewLayout(View view, LayoutParams @params)
        {
            if (!CheckLayoutParams(@params)) throw new IllegalArgumentException("Invalid LayoutParams supplied to " + this);
            if (view.Parent != this) throw new IllegalArgumentException("Given view not a child of " + this);
            view.LayoutParameters = @params;
        }
        public virtual void BringChildToFront(View child)
        {
            if (children.Remove(child)) { children.Add(child); RequestLayout(); Invalidate(); }
        }
        protected virtual bool CheckLayoutParams(LayoutParams p) => p != null;
        protected virtual LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
        public virtual LayoutParams GenerateLayoutParams(IAttributeSet attrs) => new LayoutParams(Context, attrs);
        protected virtual LayoutParams GenerateLayoutParams(LayoutParams p) => p;

        internal override View FindViewTraversal(int id)
        {
            if (Id == id) return this;
            foreach (var c in Children.ToArray()) { var v = c.FindViewTraversal(id); if (v != null) return v; }
            return null;
        }
        internal override View FindViewWithTagTraversal(Java.Lang.Object tag)
        {
            if (tag.Equals(Tag)) return this;
            foreach (var c in Children.ToArray()) { var v = c.FindViewWithTagTraversal(tag); if (v != null) return v; }
            return null;
        }
        public override View FindFocus()
        {
            if (IsFocused) return this;
            return focusedChild?.FindFocus();
        }
        public override bool HasFocus => IsFocused || focusedChild != null;
        public virtual void RequestChildFocus(View child, View focused)
        {
            if (DescendantFocusability == DescendantFocusability.BlockDescendants) return;
            if (IsFocused) UnFocus();
            focusedChild = child;
            (Parent as ViewGroup)?.RequestChildFocus(this, focused);
        }
        public virtual void ClearChildFocus(View child)
        {
            focusedChild = null;
            (Parent as ViewGroup)?.ClearChildFocus(this);
        }
        public virtual void FocusableViewAvailable(View v) => (Parent as ViewGroup)?.FocusableViewAvailable(v);
        public virtual void ChildDrawableStateChanged(View child) { if (AddStatesFromChildren) RefreshDrawableState(); }
        public virtual bool GetChildVisibleRect(View child, Rect r, Point offset) => child.GetGlobalVisibleRect(r, offset);
        public override bool RequestFocus(FocusSearchDirection direction, Rect previouslyFocusedRect)
        {
            switch (DescendantFocusability)
            {
                case DescendantFocusability.BlockDescendants: return base.RequestFocus(direction, previouslyFocusedRect);
                case DescendantFocusability.BeforeDescendants: return base.RequestFocus(direction, previouslyFocusedRect) || OnRequestFocusInDescendants(direction, previouslyFocusedRect);
                default: return OnRequestFocusInDescendants(direction, previouslyFocusedRect) || base.RequestFocus(direction, previouslyFocusedRect);
            }
        }
        protected virtual bool OnRequestFocusInDescendants(FocusSearchDirection direction, Rect previouslyFocusedRect)
        {
            // Children are always tried from first to last. Android walks them last to first when
            // the direction lacks the forward bit, as for Backward (1), Left (17) or Up (33).
            foreach (var c in Children.ToArray()) if (c.Visibility == ViewStates.Visible && c.RequestFocus(direction, previouslyFocusedRect)) return true;
            return false;
        }
        public override void ClearFocus() { if (IsFocused) base.ClearFocus(); else focusedChild?.ClearFocus(); }

        bool IViewParent.IsLayoutRequested => IsLayoutRequested;
        IViewParent IViewParent.Parent => Parent;

        internal override void DispatchAttachedToWindow()
        {
            base.DispatchAttachedToWindow();
            foreach (var c in Children.ToArray()) c.DispatchAttachedToWindow();
        }
        internal override void DispatchDetachedFromWindow()
        {
            foreach (var c in children.ToArray()) c.DispatchDetachedFromWindow();
            base.DispatchDetachedFromWindow();
        }
        protected override void DispatchSaveInstanceState(SparseArray container)
        {
            base.DispatchSaveInstanceState(container);
            foreach (var c in Children.ToArray()) c.SaveHierarchyState(container);
        }
        protected override void DispatchRestoreInstanceState(SparseArray container)
        {
            base.DispatchRestoreInstanceState(container);
            foreach (var c in Children.ToArray()) c.RestoreHierarchyState(container);
        }
        protected override void DispatchSetPressed(bool pressed) { foreach (var c in children) if (!pressed || (!c.Clickable && !c.LongClickable)) c.Pressed = pressed; }

        // Touch dispatch: the child under the pointer gets the gesture unless this group intercepts it.
        public virtual bool OnInterceptTouchEvent(MotionEvent ev) => false;
        public virtual void RequestDisallowInterceptTouchEvent(bool disallowIntercept)
        {
            this.disallowIntercept = disallowIntercept;
            Parent?.RequestDisallowInterceptTouchEvent(disallowIntercept);
        }
        public override bool DispatchTouchEvent(MotionEvent ev)
        {
            var action = ev.ActionMasked;
            if (action == MotionEventActions.Down) { touchTarget = null; disallowIntercept = false; }
            bool intercepted = (action == MotionEventActions.Down || touchTarget != null) && !disallowIntercept && OnInterceptTouchEvent(ev);
            if (intercepted && touchTarget != null)
            {
                var cancel = MotionEvent.Obtain(ev);
                cancel.Action = MotionEventActions.Cancel;
                DispatchToChild(touchTarget, cancel);
                touchTarget = null;
                return base.DispatchTouchEvent(ev);
            }
            if (!intercepted && action == MotionEventActions.Down)
            {
                float x = ev.GetX() + ScrollX, y = ev.GetY() + ScrollY;
                var list = Children;
                for (int i = list.Count - 1; i >= 0; i--)
                {
                    var c = list[i];
                    if (c.Visibility != ViewStates.Visible && c.Animation == null) continue;
                    // The hit test and DispatchToChild shift only by the child's left/top and
                    // translation, ignoring scale, rotation and pivot; Android maps the point
                    // through the child's inverse matrix. Example: a child at Left 10 with
                    // TranslationX 5 receives a touch at parent x 20 as x 5, even with ScaleX 2.
                    float cx = x - c.Left - c.TranslationX, cy = y - c.Top - c.TranslationY;
                    if (cx < 0 || cy < 0 || cx >= c.Width || cy >= c.Height) continue;
                    if (DispatchToChild(c, ev)) { touchTarget = c; return true; }
                }
            }
            else if (!intercepted && touchTarget != null)
            {
                var target = touchTarget;
                if (action == MotionEventActions.Up || action == MotionEventActions.Cancel) touchTarget = null;
                return DispatchToChild(target, ev);
            }
            return base.DispatchTouchEvent(ev);
        }
        bool DispatchToChild(View child, MotionEvent ev)
        {
            float dx = ScrollX - child.Left - child.TranslationX, dy = ScrollY - child.Top - child.TranslationY;
            ev.OffsetLocation(dx, dy);
            try { return child.DispatchTouchEvent(ev); }
            finally { ev.OffsetLocation(-dx, -dy); }
        }
        public override bool DispatchKeyEvent(KeyEvent e) => (IsFocused && base.DispatchKeyEvent(e)) || (focusedChild != null && focusedChild.DispatchKeyEvent(e));
        public override bool DispatchDragEvent(DragEvent e)
        {
            bool handled = false;
            // Every visible child gets every drag event, whatever the action or position, with
            // coordinates not shifted into the child. Android sends Started and Ended to all
            // children, but location and drop events only to the child under the point, in that
            // child's own coordinates.
            foreach (var c in Children.ToArray()) if (c.Visibility == ViewStates.Visible) handled |= c.DispatchDragEvent(e);
            return base.DispatchDragEvent(e) || handled;
        }

        // Measure and layout helpers
        protected abstract override void OnLayout(bool changed, int l, int t, int r, int b);
        protected override void DispatchDraw(Canvas canvas)
        {
            foreach (var c in Children.ToArray()) if (c.Visibility == ViewStates.Visible || c.Animation != null) DrawChild(canvas, c, 0);
        }
        protected virtual bool DrawChild(Canvas canvas, View child, long drawingTime)
        {
            canvas.Save();
            canvas.Translate(child.Left - ScrollX + child.TranslationX, child.Top - ScrollY + child.TranslationY);
            child.Draw(canvas);
            canvas.Restore();
            return false;
        }
        public virtual void OnDescendantInvalidated(View child, View target) => (Parent as ViewGroup)?.OnDescendantInvalidated(this, target);
        protected virtual void MeasureChildren(int widthMeasureSpec, int heightMeasureSpec)
        {
            foreach (var c in Children.ToArray()) if (c.Visibility != ViewStates.Gone) MeasureChild(c, widthMeasureSpec, heightMeasureSpec);
        }
        protected virtual void MeasureChild(View child, int parentWidthMeasureSpec, int parentHeightMeasureSpec)
        {
            var lp = child.LayoutParameters;
            child.Measure(GetChildMeasureSpec(parentWidthMeasureSpec, PaddingLeft + PaddingRight, lp.Width),
                          GetChildMeasureSpec(parentHeightMeasureSpec, PaddingTop + PaddingBottom, lp.Height));
        }
        protected virtual void MeasureChildWithMargins(View child, int parentWidthMeasureSpec, int widthUsed, int parentHeightMeasureSpec, int heightUsed)
        {
            var lp = child.LayoutParameters;
            var m = lp as MarginLayoutParams;
            child.Measure(GetChildMeasureSpec(parentWidthMeasureSpec, PaddingLeft + PaddingRight + (m?.LeftMargin ?? 0) + (m?.RightMargin ?? 0) + widthUsed, lp.Width),
                          GetChildMeasureSpec(parentHeightMeasureSpec, PaddingTop + PaddingBottom + (m?.TopMargin ?? 0) + (m?.BottomMargin ?? 0) + heightUsed, lp.Height));
        }
        public static int GetChildMeasureSpec(int spec, int padding, int childDimension)
        {
            var specMode = MeasureSpec.GetMode(spec);
            int size = System.Math.Max(0, MeasureSpec.GetSize(spec) - padding), resultSize = 0;
            var resultMode = MeasureSpecMode.Unspecified;
            // When the parent spec is Unspecified, a MatchParent or WrapContent child gets
            // Unspecified with size 0. Android, for apps targeting API 23 or later, passes the
            // parent's size minus padding as a hint. Example: parent Unspecified 500, padding 20,
            // child WrapContent gives Unspecified 0 here and Unspecified 480 on Android.
            if (childDimension >= 0) { resultSize = childDimension; resultMode = MeasureSpecMode.Exactly; }
            else if (specMode == MeasureSpecMode.Exactly) { resultSize = size; resultMode = childDimension == LayoutParams.MatchParent ? MeasureSpecMode.Exactly : MeasureSpecMode.AtMost; }
            else if (specMode == MeasureSpecMode.AtMost) { resultSize = size; resultMode = MeasureSpecMode.AtMost; }
            else { resultSize = 0; resultMode = MeasureSpecMode.Unspecified; }
            return MeasureSpec.MakeMeasureSpec(resultSize, resultMode);
        }

        void IViewManager.AddView(View view, LayoutParams @params) => AddView(view, @params);
        void IViewManager.RemoveView(View view) => RemoveView(view);
        void IViewManager.UpdateViewLayout(View view, LayoutParams @params) => UpdateViewLayout(view, @params);

        public interface IOnHierarchyChangeListener : IJavaObject, IDisposable { void OnChildViewAdded(View parent, View child); void OnChildViewRemoved(View parent, View child); }
        public class ChildViewAddedEventArgs : EventArgs { public ChildViewAddedEventArgs(View parent, View child) { Parent = parent; Child = child; } public View Parent { get; } public View Child { get; } }
        public class ChildViewRemovedEventArgs : EventArgs { public ChildViewRemovedEventArgs(View parent, View child) { Parent = parent; Child = child; } public View Parent { get; } public View Child { get; } }

        public class LayoutParams : Java.Lang.Object
        {
            public const int FillParent = -1, MatchParent = -1, WrapContent = -2;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public LayoutParams(LayoutParams source) { Width = source.Width; Height = source.Height; }
            /// <summary>
            /// Nothing is read from attrs: both sizes start as WrapContent, and a missing
            /// layout_width or layout_height does not throw. Android's constructor reads both and
            /// throws when either is missing. The inflater sets the sizes afterwards.
            /// </summary>
            public LayoutParams(Context c, IAttributeSet attrs) { Width = WrapContent; Height = WrapContent; }
            protected LayoutParams(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
            public int Width { get; set; }
            public int Height { get; set; }
            public override string ToString() => GetType().Name + "(" + Dim(Width) + ", " + Dim(Height) + ")";
            internal static string Dim(int d) => d == MatchParent ? "match-parent" : d == WrapContent ? "wrap-content" : d.ToString();
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }
            public MarginLayoutParams(LayoutParams source) : base(source) { }
            public MarginLayoutParams(MarginLayoutParams source) : base(source) { LeftMargin = source.LeftMargin; TopMargin = source.TopMargin; RightMargin = source.RightMargin; BottomMargin = source.BottomMargin; }
            public MarginLayoutParams(Context c, IAttributeSet attrs) : base(c, attrs) { }
            protected MarginLayoutParams(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }
            public int MarginStart { get => LeftMargin; set => LeftMargin = value; }
            public int MarginEnd { get => RightMargin; set => RightMargin = value; }
            public virtual void SetMargins(int left, int top, int right, int bottom) { LeftMargin = left; TopMargin = top; RightMargin = right; BottomMargin = bottom; }
            public virtual void SetMarginsRelative(int start, int top, int end, int bottom) => SetMargins(start, top, end, bottom);
        }
    }

    public class WindowManagerLayoutParams : ViewGroup.LayoutParams, IParcelable
    {
        public WindowManagerLayoutParams() : base(MatchParent, MatchParent) { }
        public WindowManagerLayoutParams(int w, int h) : base(w, h) { }
        public WindowManagerLayoutParams(WindowManagerTypes type) : this() { Type = type; }
        public WindowManagerFlags Flags { get; set; }
        public GravityFlags Gravity { get; set; }
        public SoftInput SoftInputMode { get; set; }
        public WindowManagerTypes Type { get; set; } = WindowManagerTypes.Application;
        public Format Format { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
        public float Alpha { get; set; } = 1f;
        public float DimAmount { get; set; } = 1f;
        public float ScreenBrightness { get; set; } = -1f;
        public int WindowAnimations { get; set; }
        public IBinder Token { get; set; }
        public ICharSequence TitleFormatted { get; set; }
    }
    public enum WindowManagerTypes { BaseApplication = 1, Application = 2, ApplicationStarting = 3, ApplicationPanel = 1000, ApplicationSubPanel = 1002, Toast = 2005, SystemAlert = 2003, ApplicationOverlay = 2038 }

    // Android's Window is abstract with PhoneWindow as its hidden implementation; here the class itself is that window:
    // a decor FrameLayout holding the content FrameLayout (android.R.id.content).
    public class Window : Java.Lang.Object
    {
        internal const int ContentId = 0x01020002; // android.R.id.content
        readonly WindowManagerLayoutParams attributes = new WindowManagerLayoutParams();
        readonly HashSet<WindowFeatures> features = new HashSet<WindowFeatures>();
        FrameLayoutDecor decor;
        Android.Widget.FrameLayout contentParent;
        IWindowManager windowManager;

        public Window(Context context) { Context = context; }
        public Context Context { get; }
        /// <summary>
        /// Only flags, gravity, soft input mode, size, position, alpha, dim amount and animations
        /// are copied, and no change notification follows. Type, Format, Token and title are not
        /// copied. Android's setAttributes copies the fields through copyFrom and notifies the
        /// callback.
        /// </summary>
        public virtual WindowManagerLayoutParams Attributes { get => attributes; set { if (value != null) { attributes.Flags = value.Flags; attributes.Gravity = value.Gravity; attributes.SoftInputMode = value.SoftInputMode; attributes.Width = value.Width; attributes.Height = value.Height; attributes.X = value.X; attributes.Y = value.Y; attributes.Alpha = value.Alpha; attributes.DimAmount = value.DimAmount; attributes.WindowAnimations = value.WindowAnimations; } } }
        public virtual IWindowManager WindowManager { get => windowManager ?? (windowManager = new WindowManagerImpl(new Display(Context?.Resources?.DisplayMetrics))); set => windowManager = value; }
        public virtual void SetWindowManager(IWindowManager wm, IBinder appToken, string appName) { windowManager = wm; }
        public virtual LayoutInflater LayoutInflater => LayoutInflater.From(Context);
        public virtual View DecorView { get { InstallDecor(); return decor; } }
        public virtual View PeekDecorView() => decor;
        public virtual View CurrentFocus => decor?.FindFocus();
        public virtual bool IsActive { get; internal set; }
        public virtual bool IsFloating => false;
        public Drawable BackgroundDrawable { get; private set; }
        void InstallDecor()
        {
            if (decor != null) return;
            decor = new FrameLayoutDecor(Context, this);
            decor.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            contentParent = new Android.Widget.FrameLayout(Context) { Id = ContentId };
            decor.AddView(contentParent, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
            if (BackgroundDrawable != null) decor.SetBackgroundDrawable(BackgroundDrawable);
        }
        internal sealed class FrameLayoutDecor : Android.Widget.FrameLayout
        {
            public FrameLayoutDecor(Context context, Window window) : base(context) { Window = window; }
            public Window Window { get; }
        }
        public virtual View FindViewById(int id) => DecorView.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
        public virtual void SetContentView(int layoutResID)
        {
            InstallDecor();
            contentParent.RemoveAllViews();
            LayoutInflater.From(Context).Inflate(layoutResID, contentParent, true);
        }
        public virtual void SetContentView(View view) => SetContentView(view, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
        public virtual void SetContentView(View view, ViewGroup.LayoutParams @params)
        {
            InstallDecor();
            contentParent.RemoveAllViews();
            contentParent.AddView(view, @params);
        }
        public virtual void AddContentView(View view, ViewGroup.LayoutParams @params) { InstallDecor(); contentParent.AddView(view, @params); }
        public virtual bool RequestFeature(WindowFeatures featureId)
        {
            if (contentParent != null && contentParent.ChildCount > 0) throw new AndroidRuntimeException("requestFeature() must be called before adding content");
            // Every feature returns true, and the throw happens only while the content frame has
            // children. Android's PhoneWindow throws once content has been set at all, and it
            // refuses some feature combinations.
            return features.Add(featureId) || true;
        }
        public virtual bool HasFeature(WindowFeatures feature) => features.Contains(feature);
        public virtual void SetSoftInputMode(SoftInput mode) { attributes.SoftInputMode = mode; }
        public virtual void SetLayout(int width, int height) { attributes.Width = width; attributes.Height = height; }
        public virtual void SetGravity(GravityFlags gravity) { attributes.Gravity = gravity; }
        public virtual void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) { attributes.Flags = (attributes.Flags & ~mask) | (flags & mask); }
        public virtual void AddFlags(WindowManagerFlags flags) => SetFlags(flags, flags);
        public virtual void ClearFlags(WindowManagerFlags flags) => SetFlags(0, flags);
        public virtual void SetDimAmount(float amount) { attributes.DimAmount = amount; }
        public virtual void SetWindowAnimations(int resId) { attributes.WindowAnimations = resId; }
        public virtual void SetType(WindowManagerTypes type) { attributes.Type = type; }
        public virtual void SetBackgroundDrawable(Drawable drawable) { BackgroundDrawable = drawable; decor?.SetBackgroundDrawable(drawable); }
        public virtual void SetBackgroundDrawableResource(int resId) => SetBackgroundDrawable(Context.Resources.GetDrawable(resId, Context.Theme));
        public virtual void SetTitle(ICharSequence title) { attributes.TitleFormatted = title; }
        public void SetTitle(string title) => SetTitle(title == null ? null : (ICharSequence)new Java.Lang.String(title));
        public virtual Color StatusBarColor { get; set; }
        public virtual Color NavigationBarColor { get; set; }
        public virtual void SetStatusBarColor(Color color) { StatusBarColor = color; }
        public virtual void SetNavigationBarColor(Color color) { NavigationBarColor = color; }
        public virtual void TakeKeyEvents(bool get) { }
        public virtual bool SuperDispatchTouchEvent(MotionEvent e) => DecorView.DispatchTouchEvent(e);
        public virtual bool SuperDispatchKeyEvent(KeyEvent e) => DecorView.DispatchKeyEvent(e);
        public virtual ICallback Callback { get; set; }
        public interface ICallback : IJavaObject, IDisposable
        {
            bool DispatchTouchEvent(MotionEvent e);
            bool DispatchKeyEvent(KeyEvent e);
            void OnWindowFocusChanged(bool hasFocus);
            void OnAttachedToWindow();
            void OnDetachedFromWindow();
        }
    }

    // LayoutInflater: Android's is abstract (PhoneLayoutInflater is the real one). Inflating the XML layouts is in
    // Android.Views.LayoutInflater.cs.
    public partial class LayoutInflater : Java.Lang.Object
    {
        protected LayoutInflater(Context context) { Context = context; }
        protected LayoutInflater(LayoutInflater original, Context newContext) { Context = newContext; Factory = original?.Factory; Factory2 = original?.Factory2; }
        public virtual Context Context { get; }
        public virtual IFactory Factory { get; set; }
        public virtual IFactory2 Factory2 { get; set; }
        // The host can replace how inflaters are made (android's PhoneLayoutInflater), e.g. to inflate the XML layouts.
        public static Func<Context, LayoutInflater> Create { get; set; } = c => new LayoutInflater(c);
        public static LayoutInflater From(Context context)
        {
            if (context == null) throw new ArgumentNullException(nameof(context));
            // A context with no inflater service gets Create(context). Android's from throws an
            // AssertionError in that case.
            return context.GetSystemService(Context.LayoutInflaterService) as LayoutInflater ?? Create(context);
        }
        public static LayoutInflater FromContext(Context context) => From(context);
        /// <summary>
        /// The default Create makes a plain inflater, so Factory and Factory2 are not carried over.
        /// Android's cloneInContext keeps the original's factories.
        /// </summary>
        public virtual LayoutInflater CloneInContext(Context newContext) => Create(newContext);
        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);
        public virtual View Inflate(System.Xml.XmlReader parser, ViewGroup root) => Inflate(parser, root, root != null);
        public interface IFactory : IJavaObject, IDisposable { View OnCreateView(string name, Context context, IAttributeSet attrs); }
        public interface IFactory2 : IFactory { View OnCreateView(View parent, string name, Context context, IAttributeSet attrs); }
    }

    public class ViewPropertyAnimator : Java.Lang.Object
    {
        readonly View view;
        readonly List<Action> endActions = new List<Action>();
        readonly List<Action> pending = new List<Action>();
        Action startAction;
        internal ViewPropertyAnimator(View view) { this.view = view; }
        public long Duration { get; private set; } = 300;
        public long StartDelay { get; private set; }
        public Android.Animation.ITimeInterpolator Interpolator { get; private set; }
        Android.Animation.Animator.IAnimatorListener listener;
        ViewPropertyAnimator Add(Action a) { pending.Add(a); return this; }
        public ViewPropertyAnimator SetDuration(long duration) { if (duration < 0) throw new IllegalArgumentException("Animators cannot have negative duration: " + duration); Duration = duration; return this; }
        public ViewPropertyAnimator SetStartDelay(long startDelay) { StartDelay = startDelay; return this; }
        public ViewPropertyAnimator SetInterpolator(Android.Animation.ITimeInterpolator interpolator) { Interpolator = interpolator; return this; }
        public ViewPropertyAnimator SetListener(Android.Animation.Animator.IAnimatorListener listener) { this.listener = listener; return this; }
        public ViewPropertyAnimator WithEndAction(Action runnable) { endActions.Add(runnable); return this; }
        public ViewPropertyAnimator WithEndAction(IRunnable runnable) { endActions.Add(runnable.Run); return this; }
        public ViewPropertyAnimator WithStartAction(Action runnable) { startAction = runnable; return this; }
        public ViewPropertyAnimator WithStartAction(IRunnable runnable) { startAction = runnable.Run; return this; }
        public ViewPropertyAnimator WithLayer() => this;
        public ViewPropertyAnimator Alpha(float value) => Add(() => view.Alpha = value);
        public ViewPropertyAnimator AlphaBy(float value) => Add(() => view.Alpha += value);
        public ViewPropertyAnimator TranslationX(float value) => Add(() => view.TranslationX = value);
        public ViewPropertyAnimator TranslationXBy(float value) => Add(() => view.TranslationX += value);
        public ViewPropertyAnimator TranslationY(float value) => Add(() => view.TranslationY = value);
        public ViewPropertyAnimator TranslationYBy(float value) => Add(() => view.TranslationY += value);
        public ViewPropertyAnimator TranslationZ(float value) => Add(() => view.TranslationZ = value);
        public ViewPropertyAnimator X(float value) => Add(() => view.SetX(value));
        public ViewPropertyAnimator XBy(float value) => Add(() => view.SetX(view.GetX() + value));
        public ViewPropertyAnimator Y(float value) => Add(() => view.SetY(value));
        public ViewPropertyAnimator YBy(float value) => Add(() => view.SetY(view.GetY() + value));
        public ViewPropertyAnimator Z(float value) => Add(() => view.SetZ(value));
        public ViewPropertyAnimator Rotation(float value) => Add(() => view.Rotation = value);
        public ViewPropertyAnimator RotationBy(float value) => Add(() => view.Rotation += value);
        public ViewPropertyAnimator RotationX(float value) => Add(() => view.RotationX = value);
        public ViewPropertyAnimator RotationY(float value) => Add(() => view.RotationY = value);
        public ViewPropertyAnimator ScaleX(float value) => Add(() => view.ScaleX = value);
        public ViewPropertyAnimator ScaleXBy(float value) => Add(() => view.ScaleX += value);
        public ViewPropertyAnimator ScaleY(float value) => Add(() => view.ScaleY = value);
        public ViewPropertyAnimator ScaleYBy(float value) => Add(() => view.ScaleY += value);
        // The properties reach their end values when the animation's time (delay + duration) has passed on the main looper;
        // as on Android, the animation starts on its own (next frame) when Start() is not called.
        public void Start()
        {
            if (pending.Count == 0 && endActions.Count == 0 && startAction == null) return;
            var run = pending.ToArray(); var ends = endActions.ToArray(); var start = startAction; var l = listener;
            pending.Clear(); endActions.Clear(); startAction = null;
            start?.Invoke();
            // The listener gets null as its Animator at start and end, and OnAnimationCancel is
            // never called. Android passes the running animator.
            l?.OnAnimationStart(null);
            view.PostDelayed(() =>
            {
                foreach (var a in run) a();
                view.Invalidate();
                l?.OnAnimationEnd(null);
                foreach (var a in ends) a();
            }, StartDelay + Duration);
        }
        /// <summary>
        /// Only steps not yet started are cleared. A PostDelayed from an earlier Start stays queued
        /// and still sets the end values and runs the end actions. Android's cancel stops the
        /// running animation where it is and calls the listener's OnAnimationCancel and
        /// OnAnimationEnd.
        /// </summary>
        public void Cancel() { pending.Clear(); endActions.Clear(); startAction = null; }
    }

    public class GestureDetector : Java.Lang.Object
    {
        readonly IOnGestureListener listener;
        IOnDoubleTapListener doubleTapListener;
        MotionEvent currentDown;
        bool inLongPress, alwaysInTapRegion;
        float downX, downY, lastX, lastY;
        public GestureDetector(IOnGestureListener listener) : this(null, listener) { }
        public GestureDetector(Context context, IOnGestureListener listener) : this(context, listener, null) { }
        public GestureDetector(Context context, IOnGestureListener listener, Handler handler)
        {
            this.listener = listener ?? throw new NullPointerException("OnGestureListener must not be null");
            doubleTapListener = listener as IOnDoubleTapListener;
        }
        public bool IsLongpressEnabled { get; set; } = true;
        public void SetOnDoubleTapListener(IOnDoubleTapListener onDoubleTapListener) { doubleTapListener = onDoubleTapListener; }
        // Taps are recognised when the finger goes up (no timers run here): a press held for the long-press timeout is a long press,
        // a shorter one in the tap region is a single tap, confirmed at once.
        public virtual bool OnTouchEvent(MotionEvent ev)
        {
            bool handled = false;
            float x = ev.GetX(), y = ev.GetY();
            switch (ev.ActionMasked)
            {
                case MotionEventActions.Down:
                    currentDown = MotionEvent.Obtain(ev);
                    downX = lastX = x; downY = lastY = y;
                    alwaysInTapRegion = true; inLongPress = false;
                    handled = listener.OnDown(ev);
                    break;
                case MotionEventActions.Move:
                    if (currentDown == null) break;
                    float dx = lastX - x, dy = lastY - y;
                    // The tap region is a fixed 8 px radius (64 is 8 squared), not scaled by
                    // density. Android uses the scaled touch slop, for example 16 px at density 2.
                    if (alwaysInTapRegion && ((x - downX) * (x - downX) + (y - downY) * (y - downY)) > 64) alwaysInTapRegion = false;
                    if (!alwaysInTapRegion && (System.Math.Abs(dx) >= 1 || System.Math.Abs(dy) >= 1)) { handled = listener.OnScroll(currentDown, ev, dx, dy); lastX = x; lastY = y; }
                    break;
                // No fling is ever reported because no velocity is tracked, and OnDoubleTap,
                // OnDoubleTapEvent and OnShowPress are never called. Android's detector calls
                // OnFling above the minimum fling velocity and recognises double taps.
                case MotionEventActions.Up:
                    if (currentDown == null) break;
                    if (alwaysInTapRegion)
                    {
                        if (IsLongpressEnabled && ev.EventTime - currentDown.EventTime >= ViewConfiguration.LongPressTimeout) { inLongPress = true; listener.OnLongPress(currentDown); }
                        else
                        {
                            handled = listener.OnSingleTapUp(ev);
                            if (doubleTapListener != null) handled |= doubleTapListener.OnSingleTapConfirmed(ev);
                        }
                    }
                    currentDown = null;
                    break;
                case MotionEventActions.Cancel:
                    currentDown = null; inLongPress = false;
                    break;
            }
            return handled;
        }

        public interface IOnGestureListener : IJavaObject, IDisposable
        {
            bool OnDown(MotionEvent e);
            bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY);
            void OnLongPress(MotionEvent e);
            bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY);
            void OnShowPress(MotionEvent e);
            bool OnSingleTapUp(MotionEvent e);
        }
        public interface IOnDoubleTapListener : IJavaObject, IDisposable
        {
            bool OnDoubleTap(MotionEvent e);
            bool OnDoubleTapEvent(MotionEvent e);
            bool OnSingleTapConfirmed(MotionEvent e);
        }
        public interface IOnContextClickListener : IJavaObject, IDisposable { bool OnContextClick(MotionEvent e); }
        public class SimpleOnGestureListener : Java.Lang.Object, IOnGestureListener, IOnDoubleTapListener, IOnContextClickListener
        {
            public SimpleOnGestureListener() { }
            protected SimpleOnGestureListener(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
            public virtual bool OnDown(MotionEvent e) => false;
            public virtual bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY) => false;
            public virtual void OnLongPress(MotionEvent e) { }
            public virtual bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY) => false;
            public virtual void OnShowPress(MotionEvent e) { }
            public virtual bool OnSingleTapUp(MotionEvent e) => false;
            public virtual bool OnDoubleTap(MotionEvent e) => false;
            public virtual bool OnDoubleTapEvent(MotionEvent e) => false;
            public virtual bool OnSingleTapConfirmed(MotionEvent e) => false;
            public virtual bool OnContextClick(MotionEvent e) => false;
        }
    }

    public interface IMenu : IJavaObject, IDisposable
    {
        IMenuItem Add(int titleRes);
        IMenuItem Add(ICharSequence title);
        IMenuItem Add(int groupId, int itemId, int order, int titleRes);
        IMenuItem Add(int groupId, int itemId, int order, ICharSequence title);
        void Clear();
        void Close();
        IMenuItem FindItem(int id);
        IMenuItem GetItem(int index);
        bool HasVisibleItems { get; }
        void RemoveItem(int id);
        void RemoveGroup(int groupId);
        void SetGroupVisible(int group, bool visible);
        void SetGroupEnabled(int group, bool enabled);
        int Size();
    }

    public static class IMenuExtensions
    {
        public static IMenuItem Add(this IMenu self, string title) => self.Add(title == null ? null : (ICharSequence)new Java.Lang.String(title));
        public static IMenuItem Add(this IMenu self, int groupId, int itemId, int order, string title) => self.Add(groupId, itemId, order, title == null ? null : (ICharSequence)new Java.Lang.String(title));
    }

    public interface IMenuItem : IJavaObject, IDisposable
    {
        int ItemId { get; }
        int GroupId { get; }
        int Order { get; }
        ICharSequence TitleFormatted { get; }
        IMenuItem SetTitle(ICharSequence title);
        IMenuItem SetTitle(int title);
        bool IsVisible { get; }
        IMenuItem SetVisible(bool visible);
        bool IsEnabled { get; }
        IMenuItem SetEnabled(bool enabled);
        bool IsCheckable { get; }
        IMenuItem SetCheckable(bool checkable);
        bool IsChecked { get; }
        IMenuItem SetChecked(bool @checked);
        Drawable Icon { get; }
        IMenuItem SetIcon(Drawable icon);
        IMenuItem SetIcon(int iconRes);
        View ActionView { get; }
        IMenuItem SetActionView(View view);
        void SetShowAsAction(ShowAsAction actionEnum);
        IMenuItem SetOnMenuItemClickListener(IMenuItemOnMenuItemClickListener menuItemClickListener);
    }

    public interface IMenuItemOnMenuItemClickListener : IJavaObject, IDisposable { bool OnMenuItemClick(IMenuItem item); }

    public static class IMenuItemExtensions
    {
        public static IMenuItem SetTitle(this IMenuItem self, string title) => self.SetTitle(title == null ? null : (ICharSequence)new Java.Lang.String(title));
    }

    // A plain menu: items kept in order (android's MenuBuilder, hidden).
    internal sealed class Menu : Java.Lang.Object, IMenu
    {
        readonly List<MenuItem> items = new List<MenuItem>();
        readonly Context context;
        public Menu(Context context) { this.context = context; }
        public IMenuItem Add(int titleRes) => Add(0, 0, 0, titleRes);
        public IMenuItem Add(ICharSequence title) => Add(0, 0, 0, title);
        public IMenuItem Add(int groupId, int itemId, int order, int titleRes) => Add(groupId, itemId, order, context?.Resources.GetTextFormatted(titleRes));
        public IMenuItem Add(int groupId, int itemId, int order, ICharSequence title)
        {
            var item = new MenuItem(context, groupId, itemId, order, title);
            int i = items.FindIndex(x => x.Order > order);
            if (i < 0) items.Add(item); else items.Insert(i, item);
            return item;
        }
        public void Clear() => items.Clear();
        public void Close() { }
        public IMenuItem FindItem(int id) => items.FirstOrDefault(x => x.ItemId == id);
        public IMenuItem GetItem(int index) => items[index];
        public bool HasVisibleItems => items.Any(x => x.IsVisible);
        public void RemoveItem(int id) => items.RemoveAll(x => x.ItemId == id);
        public void RemoveGroup(int groupId) => items.RemoveAll(x => x.GroupId == groupId);
        public void SetGroupVisible(int group, bool visible) { foreach (var x in items) if (x.GroupId == group) x.SetVisible(visible); }
        public void SetGroupEnabled(int group, bool enabled) { foreach (var x in items) if (x.GroupId == group) x.SetEnabled(enabled); }
        public int Size() => items.Count;
    }

    internal sealed class MenuItem : Java.Lang.Object, IMenuItem
    {
        readonly Context context;
        public MenuItem(Context context, int groupId, int itemId, int order, ICharSequence title) { this.context = context; GroupId = groupId; ItemId = itemId; Order = order; TitleFormatted = title; }
        public int ItemId { get; }
        public int GroupId { get; }
        public int Order { get; }
        public ICharSequence TitleFormatted { get; private set; }
        public IMenuItem SetTitle(ICharSequence title) { TitleFormatted = title; return this; }
        public IMenuItem SetTitle(int title) { TitleFormatted = context?.Resources.GetTextFormatted(title); return this; }
        public bool IsVisible { get; private set; } = true;
        public IMenuItem SetVisible(bool visible) { IsVisible = visible; return this; }
        public bool IsEnabled { get; private set; } = true;
        public IMenuItem SetEnabled(bool enabled) { IsEnabled = enabled; return this; }
        public bool IsCheckable { get; private set; }
        public IMenuItem SetCheckable(bool checkable) { IsCheckable = checkable; return this; }
        public bool IsChecked { get; private set; }
        public IMenuItem SetChecked(bool @checked) { IsChecked = @checked; return this; }
        public Drawable Icon { get; private set; }
        public IMenuItem SetIcon(Drawable icon) { Icon = icon; return this; }
        public IMenuItem SetIcon(int iconRes) { Icon = iconRes == 0 ? null : context?.Resources.GetDrawable(iconRes); return this; }
        public View ActionView { get; private set; }
        public IMenuItem SetActionView(View view) { ActionView = view; return this; }
        public void SetShowAsAction(ShowAsAction actionEnum) { }
        public IMenuItemOnMenuItemClickListener ClickListener { get; private set; }
        public IMenuItem SetOnMenuItemClickListener(IMenuItemOnMenuItemClickListener l) { ClickListener = l; return this; }
    }

    public class MenuInflater : Java.Lang.Object
    {
        public MenuInflater(Context context) { Context = context; }
        public Context Context { get; }
        // Menu XML resources are read by the host's inflation step; no menu resource is used by the app's screens.
        public virtual void Inflate(int menuRes, IMenu menu) { }
        internal static IMenu NewMenu(Context context) => new Menu(context);
    }

    public abstract class ActionMode : Java.Lang.Object
    {
        public abstract IMenu Menu { get; }
        public abstract MenuInflater MenuInflater { get; }
        public abstract View CustomView { get; set; }
        public abstract ICharSequence TitleFormatted { get; set; }
        public abstract ICharSequence SubtitleFormatted { get; set; }
        public virtual Java.Lang.Object Tag { get; set; }
        public abstract void Finish();
        public abstract void Invalidate();
        public interface ICallback : IJavaObject, IDisposable
        {
            bool OnActionItemClicked(ActionMode mode, IMenuItem item);
            bool OnCreateActionMode(ActionMode mode, IMenu menu);
            void OnDestroyActionMode(ActionMode mode);
            bool OnPrepareActionMode(ActionMode mode, IMenu menu);
        }
    }

    public interface ISurfaceHolder : IJavaObject, IDisposable
    {
        void AddCallback(ISurfaceHolderCallback callback);
        void RemoveCallback(ISurfaceHolderCallback callback);
        bool IsCreating { get; }
        Surface Surface { get; }
        Rect SurfaceFrame { get; }
        Canvas LockCanvas();
        Canvas LockCanvas(Rect dirty);
        void UnlockCanvasAndPost(Canvas canvas);
        void SetFixedSize(int width, int height);
        void SetSizeFromLayout();
        void SetFormat(Format format);
        void SetKeepScreenOn(bool screenOn);
    }
    public interface ISurfaceHolderCallback : IJavaObject, IDisposable
    {
        void SurfaceChanged(ISurfaceHolder holder, [GeneratedEnum] Format format, int width, int height);
        void SurfaceCreated(ISurfaceHolder holder);
        void SurfaceDestroyed(ISurfaceHolder holder);
    }
    public class Surface : Java.Lang.Object
    {
        internal Surface() { }
        public bool IsValid { get; internal set; }
        public void Release() { IsValid = false; }
    }

    public class SurfaceView : View
    {
        readonly SurfaceHolderImpl holder;
        public SurfaceView(Context context) : base(context) { holder = new SurfaceHolderImpl(this); }
        public SurfaceView(Context context, IAttributeSet attrs) : base(context, attrs) { holder = new SurfaceHolderImpl(this); }
        public SurfaceView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { holder = new SurfaceHolderImpl(this); }
        protected SurfaceView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { holder = new SurfaceHolderImpl(this); }
        public virtual ISurfaceHolder Holder => holder;
        public virtual void SetZOrderOnTop(bool onTop) { }
        public virtual void SetZOrderMediaOverlay(bool isMediaOverlay) { }
        public virtual void SetSecure(bool isSecure) { }
        // The surface exists while the view is attached, as on Android; its canvas draws nothing.
        protected override void OnAttachedToWindow() { base.OnAttachedToWindow(); holder.Create(); }
        protected override void OnDetachedFromWindow() { holder.Destroy(); base.OnDetachedFromWindow(); }
        protected override void OnSizeChanged(int w, int h, int oldw, int oldh) { base.OnSizeChanged(w, h, oldw, oldh); holder.Change(); }

        sealed class SurfaceHolderImpl : Java.Lang.Object, ISurfaceHolder
        {
            readonly SurfaceView view;
            readonly List<ISurfaceHolderCallback> callbacks = new List<ISurfaceHolderCallback>();
            readonly Surface surface = new Surface();
            Format format = Format.Opaque;
            int fixedWidth = -1, fixedHeight = -1;
            Canvas locked;
            public SurfaceHolderImpl(SurfaceView view) { this.view = view; }
            public void AddCallback(ISurfaceHolderCallback callback) { if (!callbacks.Contains(callback)) callbacks.Add(callback); }
            public void RemoveCallback(ISurfaceHolderCallback callback) { callbacks.Remove(callback); }
            public bool IsCreating { get; private set; }
            public Surface Surface => surface;
            public Rect SurfaceFrame => new Rect(0, 0, fixedWidth >= 0 ? fixedWidth : view.Width, fixedHeight >= 0 ? fixedHeight : view.Height);
            public Canvas LockCanvas() => LockCanvas(null);
            public Canvas LockCanvas(Rect dirty)
            {
                if (!surface.IsValid || locked != null) return null;
                var f = SurfaceFrame;
                locked = new Canvas(Bitmap.CreateBitmap(System.Math.Max(1, f.Width()), System.Math.Max(1, f.Height()), Bitmap.Config.Argb8888));
                return locked;
            }
            public void UnlockCanvasAndPost(Canvas canvas)
            {
                if (canvas != locked) throw new IllegalArgumentException("canvas object must be the same instance that was previously returned by lockCanvas");
                locked = null;
            }
            public void SetFixedSize(int width, int height) { fixedWidth = width; fixedHeight = height; Change(); }
            public void SetSizeFromLayout() { fixedWidth = fixedHeight = -1; Change(); }
            public void SetFormat(Format format) { this.format = format; Change(); }
            public void SetKeepScreenOn(bool screenOn) { view.KeepScreenOn = screenOn; }
            public void Create()
            {
                if (surface.IsValid) return;
                surface.IsValid = true;
                IsCreating = true;
                foreach (var c in callbacks.ToArray()) c.SurfaceCreated(this);
                Change();
                IsCreating = false;
            }
            public void Change()
            {
                if (!surface.IsValid) return;
                var f = SurfaceFrame;
                foreach (var c in callbacks.ToArray()) c.SurfaceChanged(this, format, f.Width(), f.Height());
            }
            public void Destroy()
            {
                if (!surface.IsValid) return;
                foreach (var c in callbacks.ToArray()) c.SurfaceDestroyed(this);
                surface.IsValid = false;
            }
        }
    }
}
