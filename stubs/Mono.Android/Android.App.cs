// Stand-in for Xamarin.Android (Mono.Android): Android.App. Plain: the lifecycle methods are the virtuals a host
// calls; starting an activity or service is recorded in ContextImpl for the host; the Xamarin component attributes
// ([Activity], [Application], [Service], [BroadcastReceiver], [IntentFilter], [MetaData]) carry their properties.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Java.Lang;

namespace Android.App
{
    // The context every component's ContextWrapper ends at (android.app.ContextImpl): the package, its resources,
    // files, preferences, system services and registered receivers. Started activities and services are queued in
    // ActivityStarts / ServiceStarts for the host.
    public sealed class ContextImpl : Context
    {
        static ContextImpl defaultContext;
        static readonly object sync = new object();

        public static string DataRoot { get; set; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "android-standin", "data");
        public static string ExternalStorageRoot { get; set; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "android-standin", "sdcard");

        public static ContextImpl Default
        {
            // The package AndroidManifest.xml names.
            get { lock (sync) return defaultContext ??= new ContextImpl("android.core"); }
            set { lock (sync) defaultContext = value; }
        }

        public static readonly List<ActivityStart> ActivityStarts = new List<ActivityStart>();
        public static readonly List<Intent> ServiceStarts = new List<Intent>();

        readonly Dictionary<string, SharedPreferencesImpl> preferences = new Dictionary<string, SharedPreferencesImpl>();
        readonly Dictionary<string, Java.Lang.Object> services = new Dictionary<string, Java.Lang.Object>();
        readonly List<KeyValuePair<BroadcastReceiver, IntentFilter>> receivers = new List<KeyValuePair<BroadcastReceiver, IntentFilter>>();
        readonly LocalPackageManager packageManager;
        Resources.Theme theme;
        int themeResource;

        public ContextImpl(string packageName)
        {
            PackageName = packageName;
            Resources = new Resources(new AssetManager(), new DisplayMetrics(), new Configuration());
            ApplicationInfo = new ApplicationInfo { PackageName = packageName, Name = packageName, DataDir = DataDir, TargetSdkVersion = (int)Build.VERSION.SdkInt };
            PackageInfo = new PackageInfo { PackageName = packageName, VersionName = "1.0", VersionCode = 1, ApplicationInfo = ApplicationInfo, Signatures = new List<Signature>() };
            packageManager = new LocalPackageManager(() => PackageInfo);
            ContentResolver = new ContentResolver(this);
        }

        public PackageInfo PackageInfo { get; }
        public string DataDir => System.IO.Path.Combine(DataRoot, PackageName);

        // The application object, once the host made it; Application.Context answers it.
        public Application Application { get; set; }

        public override Context ApplicationContext => (Context)Application ?? (Context)Android.App.Application.Current ?? this;
        public override ApplicationInfo ApplicationInfo { get; }
        public override AssetManager Assets => Resources.Assets;
        public override ContentResolver ContentResolver { get; }
        public override PackageManager PackageManager => packageManager;
        public override string PackageName { get; }
        public override Resources Resources { get; }
        public override Looper MainLooper => Looper.MainLooper;

        public override Resources.Theme Theme
        {
            get
            {
                if (theme == null)
                {
                    theme = Resources.NewTheme();
                    if (themeResource != 0) theme.ApplyStyle(themeResource, true);
                }
                return theme;
            }
        }

        public override void SetTheme(int resid) { themeResource = resid; theme = null; }

        Java.IO.File Dir(params string[] parts)
        {
            var f = new Java.IO.File(System.IO.Path.Combine(parts));
            f.Mkdirs();
            return f;
        }

        public override Java.IO.File FilesDir => Dir(DataDir, "files");
        public override Java.IO.File CacheDir => Dir(DataDir, "cache");
        public override Java.IO.File ExternalCacheDir => Dir(ExternalStorageRoot, "Android", "data", PackageName, "cache");
        public override Java.IO.File GetExternalFilesDir(string type) => type == null ? Dir(ExternalStorageRoot, "Android", "data", PackageName, "files") : Dir(ExternalStorageRoot, "Android", "data", PackageName, "files", type);
        public override Java.IO.File GetDir(string name, FileCreationMode mode) => Dir(DataDir, "app_" + name);
        public override Java.IO.File GetDatabasePath(string name) => new Java.IO.File(Dir(DataDir, "databases"), name);

        // Host hook: the object GetSystemService answers for a service name.
        public void SetSystemService(string name, Java.Lang.Object service) { lock (services) services[name] = service; }

        public override Java.Lang.Object GetSystemService(string name)
        {
            lock (services)
            {
                if (services.TryGetValue(name, out var s)) return s;
                s = CreateSystemService(name);
                if (s != null) services[name] = s;
                return s;
            }
        }

        Java.Lang.Object CreateSystemService(string name)
        {
            switch (name)
            {
                case AlarmService: return new AlarmManager();
                case NotificationService: return new NotificationManager();
                case ClipboardService: return new ClipboardManager();
                case ConnectivityService: return new Android.Net.ConnectivityManager();
                case VibratorService: return new Vibrator();
                case TelephonyService: return new Android.Telephony.TelephonyManager();
                case LayoutInflaterService: return LayoutInflater.Create(this);
                case WindowService: return new WindowManagerImpl(new Display(Resources.DisplayMetrics));
                case InputMethodService: return Android.Views.InputMethods.InputMethodManager.Instance;
                default: return null;
            }
        }

        public override ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            lock (preferences)
            {
                if (!preferences.TryGetValue(name ?? "null", out var p))
                    preferences[name ?? "null"] = p = new SharedPreferencesImpl(name);
                return p;
            }
        }

        public override void StartActivity(Intent intent) => StartActivity(intent, null);
        public override void StartActivity(Intent intent, Bundle options) => StartActivity(this, intent, -1, options);

        internal static void StartActivity(Context source, Intent intent, int requestCode, Bundle options)
        {
            if (intent == null) throw new NullPointerException();
            lock (ActivityStarts) ActivityStarts.Add(new ActivityStart(source, new Intent(intent), requestCode, options));
        }

        public override ComponentName StartService(Intent service)
        {
            lock (ServiceStarts) ServiceStarts.Add(new Intent(service));
            return service.Component;
        }

        public override bool StopService(Intent service) => false;

        // Delivered on the main looper, to every receiver whose filter has the intent's action.
        public override void SendBroadcast(Intent intent)
        {
            List<BroadcastReceiver> targets;
            lock (receivers) targets = receivers.Where(r => r.Value.HasAction(intent.Action)).Select(r => r.Key).ToList();
            var copy = new Intent(intent);
            var handler = new Handler(Looper.MainLooper);
            foreach (var r in targets)
                handler.Post(() =>
                {
                    bool stillRegistered;
                    lock (receivers) stillRegistered = receivers.Any(p => p.Key == r);
                    if (stillRegistered) r.OnReceive(ApplicationContext, copy);
                });
        }

        public override Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            if (receiver != null)
                lock (receivers) receivers.Add(new KeyValuePair<BroadcastReceiver, IntentFilter>(receiver, filter));
            return null;
        }

        public override void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (receivers)
            {
                if (receivers.RemoveAll(p => p.Key == receiver) == 0)
                    throw new IllegalArgumentException("Receiver not registered: " + receiver);
            }
        }

        public override Permission CheckSelfPermission(string permission) => Permission.Granted;
        public override Permission CheckCallingOrSelfPermission(string permission) => Permission.Granted;
    }

    public sealed class ActivityStart
    {
        public ActivityStart(Context source, Intent intent, int requestCode, Bundle options)
        {
            Source = source; Intent = intent; RequestCode = requestCode; Options = options;
        }
        public Context Source { get; }
        public Intent Intent { get; }
        public int RequestCode { get; }
        public Bundle Options { get; }
    }

    // In-memory shared preferences (android.app.SharedPreferencesImpl); Commit and Apply publish the editor's changes.
    internal sealed class SharedPreferencesImpl : Java.Lang.Object, ISharedPreferences
    {
        readonly object sync = new object();
        readonly Dictionary<string, object> map = new Dictionary<string, object>();
        readonly List<ISharedPreferencesOnSharedPreferenceChangeListener> listeners = new List<ISharedPreferencesOnSharedPreferenceChangeListener>();

        public SharedPreferencesImpl(string name) { Name = name; }
        public string Name { get; }

        public IDictionary<string, object> All { get { lock (sync) return new Dictionary<string, object>(map); } }
        public bool Contains(string key) { lock (sync) return map.ContainsKey(key); }
        public ISharedPreferencesEditor Edit() => new Editor(this);

        T Get<T>(string key, T defValue)
        {
            lock (sync)
            {
                if (!map.TryGetValue(key, out var v)) return defValue;
                if (v is T t) return t;
                throw new ClassCastException(v?.GetType().Name + " cannot be cast to " + typeof(T).Name);
            }
        }

        public bool GetBoolean(string key, bool defValue) => Get(key, defValue);
        public float GetFloat(string key, float defValue) => Get(key, defValue);
        public int GetInt(string key, int defValue) => Get(key, defValue);
        public long GetLong(string key, long defValue) => Get(key, defValue);
        public string GetString(string key, string defValue) => Get(key, defValue);
        public ICollection<string> GetStringSet(string key, ICollection<string> defValues)
        {
            var set = Get<HashSet<string>>(key, null);
            return set == null ? defValues : new HashSet<string>(set);
        }

        public void RegisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener) { lock (sync) listeners.Add(listener); }
        public void UnregisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener) { lock (sync) listeners.Remove(listener); }

        void Apply(bool clear, Dictionary<string, object> changes)
        {
            List<string> changed = new List<string>();
            List<ISharedPreferencesOnSharedPreferenceChangeListener> toNotify;
            lock (sync)
            {
                if (clear) map.Clear();
                foreach (var kv in changes)
                {
                    if (kv.Value == null) { if (map.Remove(kv.Key)) changed.Add(kv.Key); }
                    else { map[kv.Key] = kv.Value; changed.Add(kv.Key); }
                }
                toNotify = listeners.ToList();
            }
            foreach (var key in changed)
                foreach (var l in toNotify)
                    l.OnSharedPreferenceChanged(this, key);
        }

        sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            readonly SharedPreferencesImpl prefs;
            readonly Dictionary<string, object> changes = new Dictionary<string, object>();
            bool clear;

            public Editor(SharedPreferencesImpl prefs) { this.prefs = prefs; }

            ISharedPreferencesEditor Put(string key, object value) { lock (changes) changes[key] = value; return this; }

            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);
            public ISharedPreferencesEditor PutFloat(string key, float value) => Put(key, value);
            public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);
            public ISharedPreferencesEditor PutLong(string key, long value) => Put(key, value);
            public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);
            public ISharedPreferencesEditor PutStringSet(string key, ICollection<string> values) => Put(key, values == null ? null : new HashSet<string>(values));
            public ISharedPreferencesEditor Remove(string key) => Put(key, null);
            public ISharedPreferencesEditor Clear() { clear = true; return this; }

            public bool Commit()
            {
                Dictionary<string, object> snapshot;
                lock (changes) { snapshot = new Dictionary<string, object>(changes); changes.Clear(); }
                prefs.Apply(clear, snapshot);
                clear = false;
                return true;
            }

            public void Apply() => Commit();
        }
    }

    public class Application : ContextWrapper
    {
        static Application current;
        readonly List<IActivityLifecycleCallbacks> lifecycleCallbacks = new List<IActivityLifecycleCallbacks>();

        public Application() : base(null) { current = this; }
        protected Application(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { current = this; }

        // Xamarin's global application context.
        public static Context Context => (Context)current ?? ContextImpl.Default;
        internal static Application Current => current;

        public virtual void OnCreate() { }
        public virtual void OnTerminate() { }
        public virtual void OnLowMemory() { }
        public virtual void OnTrimMemory(TrimMemory level) { }
        public virtual void OnConfigurationChanged(Configuration newConfig) { }

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) { lock (lifecycleCallbacks) lifecycleCallbacks.Add(callback); }
        public void UnregisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) { lock (lifecycleCallbacks) lifecycleCallbacks.Remove(callback); }

        IActivityLifecycleCallbacks[] Callbacks() { lock (lifecycleCallbacks) return lifecycleCallbacks.ToArray(); }
        internal void DispatchActivityCreated(Activity activity, Bundle savedInstanceState) { foreach (var c in Callbacks()) c.OnActivityCreated(activity, savedInstanceState); }
        internal void DispatchActivityStarted(Activity activity) { foreach (var c in Callbacks()) c.OnActivityStarted(activity); }
        internal void DispatchActivityResumed(Activity activity) { foreach (var c in Callbacks()) c.OnActivityResumed(activity); }
        internal void DispatchActivityPaused(Activity activity) { foreach (var c in Callbacks()) c.OnActivityPaused(activity); }
        internal void DispatchActivityStopped(Activity activity) { foreach (var c in Callbacks()) c.OnActivityStopped(activity); }
        internal void DispatchActivitySaveInstanceState(Activity activity, Bundle outState) { foreach (var c in Callbacks()) c.OnActivitySaveInstanceState(activity, outState); }
        internal void DispatchActivityDestroyed(Activity activity) { foreach (var c in Callbacks()) c.OnActivityDestroyed(activity); }

        public interface IActivityLifecycleCallbacks : IJavaObject, IDisposable
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);
            void OnActivityDestroyed(Activity activity);
            void OnActivityPaused(Activity activity);
            void OnActivityResumed(Activity activity);
            void OnActivitySaveInstanceState(Activity activity, Bundle outState);
            void OnActivityStarted(Activity activity);
            void OnActivityStopped(Activity activity);
        }
    }

    public enum TrimMemory
    {
        Complete = 80, Moderate = 60, Background = 40, UiHidden = 20, RunningCritical = 15, RunningLow = 10, RunningModerate = 5,
    }

    public enum Result
    {
        Canceled = 0,
        FirstUser = 1,
        Ok = -1,
    }

    public class Activity : ContextThemeWrapper
    {
        Window window;
        View contentView;

        public Activity() { }
        protected Activity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public virtual Intent Intent { get; set; }
        public Application Application => Android.App.Application.Context as Application;
        public virtual bool IsFinishing { get; private set; }
        public virtual bool IsDestroyed { get; private set; }
        public virtual bool IsChangingConfigurations => false;
        public virtual ComponentName ComponentName => new ComponentName(this, GetType());
        public virtual ComponentName CallingActivity { get; internal set; }
        public virtual string Title { get; set; }
        public virtual ScreenOrientation RequestedOrientation { get; set; } = ScreenOrientation.Unspecified;
        public virtual View CurrentFocus => null;

        // The result the activity hands back to its caller when it finishes.
        public Result ResultCode { get; private set; } = Result.Canceled;
        public Intent ResultData { get; private set; }

        // The layout id given to SetContentView(int), until the layout is inflated.
        public int ContentLayoutId { get; private set; }
        public View ContentView => contentView;

        public virtual Window Window => window ??= CreateWindow();
        Window CreateWindow() => new Window(this);
        public virtual IWindowManager WindowManager => Window.WindowManager;
        public virtual LayoutInflater LayoutInflater => Window.LayoutInflater;
        public virtual MenuInflater MenuInflater => new MenuInflater(this);

        public override Java.Lang.Object GetSystemService(string name) =>
            name == WindowService ? (Java.Lang.Object)WindowManager : base.GetSystemService(name);

        public void SetTitle(int titleId) => Title = GetString(titleId);
        public void SetTitle(ICharSequence title) => Title = title?.ToString();

        public virtual void SetContentView(int layoutResID)
        {
            ContentLayoutId = layoutResID;
            contentView = null;
            Window.SetContentView(layoutResID);
        }

        public virtual void SetContentView(View view)
        {
            contentView = view;
            Window.SetContentView(view);
        }

        public virtual void SetContentView(View view, ViewGroup.LayoutParams @params)
        {
            contentView = view;
            Window.SetContentView(view, @params);
        }

        public virtual View FindViewById(int id) => Window.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        public bool RequestWindowFeature(WindowFeatures featureId) => Window.RequestFeature(featureId);

        public virtual void Finish() => IsFinishing = true;
        public virtual void FinishAffinity() => Finish();
        public virtual void FinishAndRemoveTask() => Finish();
        public virtual void FinishActivity(int requestCode) { }
        public virtual bool MoveTaskToBack(bool nonRoot) => false;

        public void SetResult(Result resultCode) { ResultCode = resultCode; ResultData = null; }
        public void SetResult(Result resultCode, Intent data) { ResultCode = resultCode; ResultData = data; }

        // Runs now on the UI thread, else posts to it.
        public void RunOnUiThread(Action action)
        {
            if (Looper.MainLooper.IsCurrentThread) action();
            else new Handler(Looper.MainLooper).Post(action);
        }

        public void RunOnUiThread(IRunnable action) => RunOnUiThread(action.Run);

        public override void StartActivity(Intent intent) => StartActivityForResult(intent, -1);
        public override void StartActivity(Intent intent, Bundle options) => StartActivityForResult(intent, -1, options);
        public virtual void StartActivityForResult(Intent intent, int requestCode) => StartActivityForResult(intent, requestCode, null);
        public virtual void StartActivityForResult(Intent intent, int requestCode, Bundle options) => ContextImpl.StartActivity(this, intent, requestCode, options);
        public void StartActivityForResult(Type activityType, int requestCode) => StartActivityForResult(new Intent(this, activityType), requestCode);

        public virtual void OverridePendingTransition(int enterAnim, int exitAnim) { }
        public virtual void InvalidateOptionsMenu() { }
        public ISharedPreferences GetPreferences(FileCreationMode mode) => GetSharedPreferences(GetType().Name, mode);

        // Permissions are granted here; the answer arrives as on Android, through OnRequestPermissionsResult.
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            var results = permissions.Select(p => CheckSelfPermission(p)).ToArray();
            RunOnUiThread(() => OnRequestPermissionsResult(requestCode, permissions, results));
        }

        public virtual bool ShouldShowRequestPermissionRationale(string permission) => false;

        protected virtual void OnCreate(Bundle savedInstanceState) => Application?.DispatchActivityCreated(this, savedInstanceState);
        protected virtual void OnPostCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() => Application?.DispatchActivityStarted(this);
        protected virtual void OnRestart() { }
        protected virtual void OnResume() => Application?.DispatchActivityResumed(this);
        protected virtual void OnPostResume() { }
        protected virtual void OnPause() => Application?.DispatchActivityPaused(this);
        protected virtual void OnStop() => Application?.DispatchActivityStopped(this);
        protected virtual void OnDestroy()
        {
            IsDestroyed = true;
            Application?.DispatchActivityDestroyed(this);
        }
        protected virtual void OnSaveInstanceState(Bundle outState) => Application?.DispatchActivitySaveInstanceState(this, outState);
        protected virtual void OnRestoreInstanceState(Bundle savedInstanceState) { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data) { }
        protected virtual void OnUserLeaveHint() { }

        public virtual void OnBackPressed() => Finish();
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }
        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
        public virtual bool OnPrepareOptionsMenu(IMenu menu) => true;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual void OnConfigurationChanged(Configuration newConfig) { }
        public virtual void OnWindowFocusChanged(bool hasFocus) { }
        public virtual void OnUserInteraction() { }
        public virtual void OnAttachedToWindow() { }
        public virtual void OnDetachedFromWindow() { }
        public virtual void OnLowMemory() { }
        public virtual void OnTrimMemory(TrimMemory level) { }
        public virtual bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e) => false;
        public virtual bool OnKeyUp([GeneratedEnum] Keycode keyCode, KeyEvent e) => false;
        public virtual bool OnTouchEvent(MotionEvent e) => false;

        public virtual bool DispatchTouchEvent(MotionEvent ev)
        {
            OnUserInteraction();
            if (Window.SuperDispatchTouchEvent(ev)) return true;
            return OnTouchEvent(ev);
        }
    }

    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        Window window;
        IDialogInterfaceOnDismissListener dismissListener;
        IDialogInterfaceOnCancelListener cancelListener;
        IDialogInterfaceOnShowListener showListener;
        bool created;

        public Dialog(Context context) : this(context, 0) { }
        public Dialog(Context context, int themeResId) { Context = new ContextThemeWrapper(context, themeResId); }
        protected Dialog(Context context, bool cancelable, EventHandler cancelHandler) : this(context) { Cancelable = cancelable; if (cancelHandler != null) CancelEvent += cancelHandler; }
        protected Dialog(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Context Context { get; }
        public virtual bool IsShowing { get; private set; }
        public bool Cancelable { get; private set; } = true;
        public bool CanceledOnTouchOutside { get; private set; } = true;
        public string Title { get; private set; }
        public Activity OwnerActivity { get; set; }
        public virtual Window Window => window ??= new Window(Context);
        public LayoutInflater LayoutInflater => Window.LayoutInflater;
        public View CurrentFocus => null;

        public event EventHandler DismissEvent;
        public event EventHandler CancelEvent;
        public event EventHandler ShowEvent;

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnStop() { }
        public virtual void OnBackPressed() { if (Cancelable) Cancel(); }
        public virtual bool OnTouchEvent(MotionEvent e) => false;
        public virtual bool DispatchTouchEvent(MotionEvent ev) => Window.SuperDispatchTouchEvent(ev) || OnTouchEvent(ev);
        public virtual void OnAttachedToWindow() { }
        public virtual void OnDetachedFromWindow() { }
        public virtual void OnWindowFocusChanged(bool hasFocus) { }

        public void Create()
        {
            if (created) return;
            created = true;
            OnCreate(null);
        }

        public virtual void Show()
        {
            if (IsShowing) return;
            Create();
            OnStart();
            IsShowing = true;
            showListener?.OnShow(this);
            ShowEvent?.Invoke(this, EventArgs.Empty);
        }

        public virtual void Hide() { }

        public virtual void Dismiss()
        {
            if (!IsShowing) return;
            IsShowing = false;
            OnStop();
            dismissListener?.OnDismiss(this);
            DismissEvent?.Invoke(this, EventArgs.Empty);
        }

        public virtual void Cancel()
        {
            cancelListener?.OnCancel(this);
            CancelEvent?.Invoke(this, EventArgs.Empty);
            Dismiss();
        }

        public virtual void SetCancelable(bool flag) => Cancelable = flag;
        public virtual void SetCanceledOnTouchOutside(bool cancel) { CanceledOnTouchOutside = cancel; if (cancel) Cancelable = true; }
        public virtual void SetTitle(int titleId) => Title = Context.GetString(titleId);
        public virtual void SetTitle(string title) => Title = title;
        public virtual void SetTitle(ICharSequence title) => Title = title?.ToString();
        public void SetOnDismissListener(IDialogInterfaceOnDismissListener listener) => dismissListener = listener;
        public void SetOnCancelListener(IDialogInterfaceOnCancelListener listener) => cancelListener = listener;
        public void SetOnShowListener(IDialogInterfaceOnShowListener listener) => showListener = listener;
        public bool RequestWindowFeature(int featureId) => Window.RequestFeature((WindowFeatures)featureId);
        public bool RequestWindowFeature(WindowFeatures featureId) => Window.RequestFeature(featureId);

        public virtual void SetContentView(int layoutResID) => Window.SetContentView(layoutResID);
        public virtual void SetContentView(View view) => Window.SetContentView(view);
        public virtual void SetContentView(View view, ViewGroup.LayoutParams @params) => Window.SetContentView(view, @params);
        public virtual View FindViewById(int id) => Window.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
    }

    public class AlertDialog : Dialog
    {
        readonly Dictionary<int, Android.Widget.Button> buttons = new Dictionary<int, Android.Widget.Button>();
        readonly Dictionary<int, EventHandler<DialogClickEventArgs>> buttonHandlers = new Dictionary<int, EventHandler<DialogClickEventArgs>>();

        protected AlertDialog(Context context) : base(context) { }
        protected AlertDialog(Context context, int themeResId) : base(context, themeResId) { }
        protected AlertDialog(Context context, bool cancelable, EventHandler cancelHandler) : base(context, cancelable, cancelHandler) { }
        protected AlertDialog(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public string Message { get; private set; }
        public View View { get; private set; }
        public int IconId { get; private set; }
        public IList<string> Items { get; private set; }
        public EventHandler<DialogClickEventArgs> ItemsHandler { get; private set; }

        public void SetMessage(string message) => Message = message;
        public void SetMessage(ICharSequence message) => Message = message?.ToString();
        public void SetView(View view) => View = view;
        public void SetIcon(int resId) => IconId = resId;

        public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler)
        {
            var button = new Android.Widget.Button(Context) { Text = text };
            button.Click += (s, e) =>
            {
                handler?.Invoke(this, new DialogClickEventArgs(whichButton));
                Dismiss();
            };
            buttons[whichButton] = button;
            buttonHandlers[whichButton] = handler;
        }

        public void SetButton(string text, EventHandler<DialogClickEventArgs> handler) => SetButton((int)DialogButtonType.Positive, text, handler);
        public void SetButton2(string text, EventHandler<DialogClickEventArgs> handler) => SetButton((int)DialogButtonType.Negative, text, handler);
        public void SetButton3(string text, EventHandler<DialogClickEventArgs> handler) => SetButton((int)DialogButtonType.Neutral, text, handler);

        // As on Android, the buttons exist once the dialog is created (shown).
        public Android.Widget.Button GetButton(int whichButton) => IsShowing && buttons.TryGetValue(whichButton, out var b) ? b : null;

        internal void SetItems(IList<string> items, EventHandler<DialogClickEventArgs> handler) { Items = items; ItemsHandler = handler; }

        // Selecting list item `which`, as a tap on it would.
        public void SelectItem(int which)
        {
            ItemsHandler?.Invoke(this, new DialogClickEventArgs(which));
            Dismiss();
        }

        public class Builder : Java.Lang.Object
        {
            readonly List<Action<AlertDialog>> steps = new List<Action<AlertDialog>>();
            bool cancelable = true;
            IDialogInterfaceOnDismissListener dismissListener;
            IDialogInterfaceOnCancelListener cancelListener;
            EventHandler dismissHandler;

            public Builder(Context context) : this(context, 0) { }
            public Builder(Context context, int themeResId) { Context = context; ThemeResId = themeResId; }

            public Context Context { get; }
            int ThemeResId { get; }

            Builder Step(Action<AlertDialog> step) { steps.Add(step); return this; }

            public Builder SetTitle(string title) => Step(d => d.SetTitle(title));
            public Builder SetTitle(ICharSequence title) => Step(d => d.SetTitle(title));
            public Builder SetTitle(int titleId) => Step(d => d.SetTitle(titleId));
            public Builder SetMessage(string message) => Step(d => d.SetMessage(message));
            public Builder SetMessage(ICharSequence message) => Step(d => d.SetMessage(message));
            public Builder SetMessage(int messageId) => Step(d => d.SetMessage(Context.GetString(messageId)));
            public Builder SetIcon(int iconId) => Step(d => d.SetIcon(iconId));
            public Builder SetView(View view) => Step(d => d.SetView(view));
            public Builder SetView(int layoutResId) => Step(d => d.SetView(d.LayoutInflater.Inflate(layoutResId, null)));
            public Builder SetCancelable(bool cancelable) { this.cancelable = cancelable; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Step(d => d.SetButton((int)DialogButtonType.Positive, text, handler));
            public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => Step(d => d.SetButton((int)DialogButtonType.Positive, Context.GetString(textId), handler));
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Step(d => d.SetButton((int)DialogButtonType.Negative, text, handler));
            public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => Step(d => d.SetButton((int)DialogButtonType.Negative, Context.GetString(textId), handler));
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => Step(d => d.SetButton((int)DialogButtonType.Neutral, text, handler));
            public Builder SetNeutralButton(int textId, EventHandler<DialogClickEventArgs> handler) => Step(d => d.SetButton((int)DialogButtonType.Neutral, Context.GetString(textId), handler));
            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler) => Step(d => d.SetItems(items, handler));
            public Builder SetItems(ICharSequence[] items, EventHandler<DialogClickEventArgs> handler) => Step(d => d.SetItems(items.Select(i => i?.ToString()).ToArray(), handler));
            public Builder SetOnDismissListener(IDialogInterfaceOnDismissListener listener) { dismissListener = listener; return this; }
            public Builder SetOnDismissListener(EventHandler handler) { dismissHandler = handler; return this; }
            public Builder SetOnCancelListener(IDialogInterfaceOnCancelListener listener) { cancelListener = listener; return this; }

            public virtual AlertDialog Create()
            {
                var dialog = new AlertDialog(Context, ThemeResId);
                foreach (var step in steps) step(dialog);
                dialog.SetCancelable(cancelable);
                if (dismissListener != null) dialog.SetOnDismissListener(dismissListener);
                if (dismissHandler != null) dialog.DismissEvent += dismissHandler;
                if (cancelListener != null) dialog.SetOnCancelListener(cancelListener);
                return dialog;
            }

            public AlertDialog Show()
            {
                var dialog = Create();
                dialog.Show();
                return dialog;
            }
        }
    }

    public class DatePickerDialog : AlertDialog
    {
        readonly IOnDateSetListener listener;
        readonly EventHandler<DateSetEventArgs> handler;

        public DatePickerDialog(Context context, IOnDateSetListener listener, int year, int month, int dayOfMonth) : base(context)
        {
            this.listener = listener;
            DatePicker = new Android.Widget.DatePicker(context);
            DatePicker.UpdateDate(year, month, dayOfMonth);
        }

        public DatePickerDialog(Context context, EventHandler<DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth) : this(context, (IOnDateSetListener)null, year, monthOfYear, dayOfMonth)
        {
            handler = callBack;
        }

        public Android.Widget.DatePicker DatePicker { get; }

        public void UpdateDate(int year, int month, int dayOfMonth) => DatePicker.UpdateDate(year, month, dayOfMonth);

        // The picker's date is confirmed, as the positive button does.
        public void ConfirmDate()
        {
            listener?.OnDateSet(DatePicker, DatePicker.Year, DatePicker.Month, DatePicker.DayOfMonth);
            handler?.Invoke(this, new DateSetEventArgs(DatePicker.Year, DatePicker.Month, DatePicker.DayOfMonth));
            Dismiss();
        }

        public interface IOnDateSetListener : IJavaObject, IDisposable
        {
            void OnDateSet(Android.Widget.DatePicker view, int year, int month, int dayOfMonth);
        }

        public class DateSetEventArgs : EventArgs
        {
            public DateSetEventArgs(int year, int monthOfYear, int dayOfMonth) { Year = year; MonthOfYear = monthOfYear; DayOfMonth = dayOfMonth; }
            public int Year { get; }
            public int MonthOfYear { get; }
            public int DayOfMonth { get; }
            public DateTime Date => new DateTime(Year, MonthOfYear + 1, DayOfMonth);
        }
    }

    public class TimePickerDialog : AlertDialog
    {
        readonly IOnTimeSetListener listener;
        readonly EventHandler<TimeSetEventArgs> handler;

        public TimePickerDialog(Context context, IOnTimeSetListener listener, int hourOfDay, int minute, bool is24HourView) : base(context)
        {
            this.listener = listener;
            HourOfDay = hourOfDay;
            Minute = minute;
            Is24HourView = is24HourView;
        }

        public TimePickerDialog(Context context, EventHandler<TimeSetEventArgs> callBack, int hourOfDay, int minute, bool is24HourView) : this(context, (IOnTimeSetListener)null, hourOfDay, minute, is24HourView)
        {
            handler = callBack;
        }

        public int HourOfDay { get; private set; }
        public int Minute { get; private set; }
        public bool Is24HourView { get; }

        public void UpdateTime(int hourOfDay, int minuteOfHour) { HourOfDay = hourOfDay; Minute = minuteOfHour; }

        // The picker's time is confirmed, as the positive button does.
        public void ConfirmTime()
        {
            listener?.OnTimeSet(null, HourOfDay, Minute);
            handler?.Invoke(this, new TimeSetEventArgs(HourOfDay, Minute));
            Dismiss();
        }

        public interface IOnTimeSetListener : IJavaObject, IDisposable
        {
            void OnTimeSet(Android.Widget.TimePicker view, int hourOfDay, int minute);
        }

        public class TimeSetEventArgs : EventArgs
        {
            public TimeSetEventArgs(int hourOfDay, int minute) { HourOfDay = hourOfDay; Minute = minute; }
            public int HourOfDay { get; }
            public int Minute { get; }
        }
    }

    public enum StartCommandResult
    {
        StickyCompatibility = 0, Sticky = 1, NotSticky = 2, RedeliverIntent = 3,
    }

    [Flags]
    public enum StartCommandFlags
    {
        Redelivery = 1, Retry = 2,
    }

    public abstract class Service : ContextWrapper
    {
        protected Service() : base(null) { }
        protected Service(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Application Application => Android.App.Application.Context as Application;

        public abstract IBinder OnBind(Intent intent);
        public virtual void OnCreate() { }
        public virtual StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
        public virtual void OnDestroy() { }
        public virtual bool OnUnbind(Intent intent) => false;
        public virtual void OnLowMemory() { }
        public virtual void OnTaskRemoved(Intent rootIntent) { }
        public virtual void OnConfigurationChanged(Configuration newConfig) { }

        // Set once the service asked to be stopped; the host ends it.
        public bool StopSelfRequested { get; private set; }
        public void StopSelf() => StopSelfRequested = true;
        public void StopSelf(int startId) => StopSelf();
        public bool StopSelfResult(int startId) { StopSelf(); return true; }
        public void StartForeground(int id, Notification notification) { }
        public void StopForeground(bool removeNotification) { }
    }

    // Handles each start request on one worker thread, in order, as Android's IntentService does.
    public abstract class IntentService : Service
    {
        readonly object sync = new object();
        readonly Queue<KeyValuePair<Intent, int>> pending = new Queue<KeyValuePair<Intent, int>>();
        System.Threading.Thread worker;

        protected IntentService() { }
        protected IntentService(string name) { Name = name; }
        protected IntentService(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public string Name { get; }
        public void SetIntentRedelivery(bool enabled) { }

        protected abstract void OnHandleIntent(Intent intent);

        public override IBinder OnBind(Intent intent) => null;

        public override StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId)
        {
            lock (sync)
            {
                pending.Enqueue(new KeyValuePair<Intent, int>(intent, startId));
                if (worker == null)
                {
                    worker = new System.Threading.Thread(Work) { IsBackground = true, Name = "IntentService[" + (Name ?? GetType().Name) + "]" };
                    worker.Start();
                }
            }
            return StartCommandResult.NotSticky;
        }

        void Work()
        {
            while (true)
            {
                KeyValuePair<Intent, int> next;
                lock (sync)
                {
                    if (pending.Count == 0) { worker = null; break; }
                    next = pending.Dequeue();
                }
                OnHandleIntent(next.Key);
            }
            StopSelf();
            OnDestroy();
        }
    }

    public enum AlarmType
    {
        RtcWakeup = 0,
        Rtc = 1,
        ElapsedRealtimeWakeup = 2,
        ElapsedRealtime = 3,
    }

    // Keeps the set alarms; the host fires the ones that are due.
    public class AlarmManager : Java.Lang.Object
    {
        public const long IntervalFifteenMinutes = 900000L;
        public const long IntervalHalfHour = 1800000L;
        public const long IntervalHour = 3600000L;
        public const long IntervalHalfDay = 43200000L;
        public const long IntervalDay = 86400000L;

        readonly List<Alarm> alarms = new List<Alarm>();

        public IList<Alarm> Alarms { get { lock (alarms) return alarms.ToList(); } }

        void Add(Alarm alarm)
        {
            lock (alarms)
            {
                alarms.RemoveAll(a => a.Operation.Equals(alarm.Operation));
                alarms.Add(alarm);
            }
        }

        public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation) => Add(new Alarm(type, triggerAtMillis, 0, operation));
        public void SetExact(AlarmType type, long triggerAtMillis, PendingIntent operation) => Add(new Alarm(type, triggerAtMillis, 0, operation));
        public void SetExactAndAllowWhileIdle(AlarmType type, long triggerAtMillis, PendingIntent operation) => Add(new Alarm(type, triggerAtMillis, 0, operation));
        public void SetAndAllowWhileIdle(AlarmType type, long triggerAtMillis, PendingIntent operation) => Add(new Alarm(type, triggerAtMillis, 0, operation));
        public void SetRepeating(AlarmType type, long triggerAtMillis, long intervalMillis, PendingIntent operation) => Add(new Alarm(type, triggerAtMillis, intervalMillis, operation));
        public void SetInexactRepeating(AlarmType type, long triggerAtMillis, long intervalMillis, PendingIntent operation) => Add(new Alarm(type, triggerAtMillis, intervalMillis, operation));
        public void Cancel(PendingIntent operation) { lock (alarms) alarms.RemoveAll(a => a.Operation.Equals(operation)); }

        public sealed class Alarm
        {
            internal Alarm(AlarmType type, long triggerAtMillis, long intervalMillis, PendingIntent operation)
            {
                Type = type; TriggerAtMillis = triggerAtMillis; IntervalMillis = intervalMillis; Operation = operation;
            }
            public AlarmType Type { get; }
            public long TriggerAtMillis { get; }
            public long IntervalMillis { get; }
            public PendingIntent Operation { get; }
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 0x40000000,
        NoCreate = 0x20000000,
        CancelCurrent = 0x10000000,
        UpdateCurrent = 0x8000000,
        Immutable = 0x4000000,
    }

    public sealed class PendingIntent : Java.Lang.Object, IParcelable
    {
        public enum Kind { Activity, Broadcast, Service }

        static readonly List<PendingIntent> live = new List<PendingIntent>();

        PendingIntent(Kind kind, Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            TargetKind = kind; Context = context; RequestCode = requestCode; Intent = intent; Flags = flags;
        }

        public Kind TargetKind { get; }
        public Context Context { get; }
        public int RequestCode { get; }
        public Intent Intent { get; private set; }
        public PendingIntentFlags Flags { get; }
        public string CreatorPackage => Context?.PackageName;

        static bool FilterEquals(Intent a, Intent b) =>
            a.Action == b.Action && Equals(a.Data?.ToString(), b.Data?.ToString()) && a.Type == b.Type &&
            Equals(a.Component, b.Component) && a.Package == b.Package &&
            (a.Categories ?? new string[0]).SequenceEqual(b.Categories ?? new string[0]);

        // As on Android, an equal request (kind, request code, intent filter) answers the same PendingIntent.
        static PendingIntent Get(Kind kind, Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            lock (live)
            {
                var existing = live.FirstOrDefault(p => p.TargetKind == kind && p.RequestCode == requestCode && FilterEquals(p.Intent, intent));
                if (existing != null)
                {
                    if ((flags & PendingIntentFlags.CancelCurrent) != 0) { live.Remove(existing); existing = null; }
                    else if ((flags & PendingIntentFlags.UpdateCurrent) != 0) { existing.Intent = new Intent(intent); return existing; }
                    else return existing;
                }
                if ((flags & PendingIntentFlags.NoCreate) != 0) return null;
                var created = new PendingIntent(kind, context, requestCode, new Intent(intent), flags);
                live.Add(created);
                return created;
            }
        }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Get(Kind.Activity, context, requestCode, intent, flags);
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags, Bundle options) => Get(Kind.Activity, context, requestCode, intent, flags);
        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Get(Kind.Broadcast, context, requestCode, intent, flags);
        public static PendingIntent GetService(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Get(Kind.Service, context, requestCode, intent, flags);

        public void Cancel() { lock (live) live.Remove(this); }

        // Performs the operation: starts the activity or service, or sends the broadcast.
        public void Send()
        {
            var intent = new Intent(Intent);
            switch (TargetKind)
            {
                case Kind.Activity: Context.StartActivity(intent); break;
                case Kind.Service: Context.StartService(intent); break;
                case Kind.Broadcast: Context.SendBroadcast(intent); break;
            }
        }

        public override bool Equals(object obj) => ReferenceEquals(this, obj) || (obj is PendingIntent p && p.TargetKind == TargetKind && p.RequestCode == RequestCode && FilterEquals(p.Intent, Intent));
        public override int GetHashCode() => RequestCode ^ (int)TargetKind;

        public class CanceledException : Android.Util.AndroidException
        {
            public CanceledException() { }
            public CanceledException(string message) : base(message) { }
        }
    }

    [Flags]
    public enum NotificationFlags
    {
        ShowLights = 1,
        OngoingEvent = 2,
        Insistent = 4,
        OnlyAlertOnce = 8,
        AutoCancel = 16,
        NoClear = 32,
        ForegroundService = 64,
        HighPriority = 128,
        LocalOnly = 256,
        GroupSummary = 512,
    }

    [Flags]
    public enum NotificationDefaults
    {
        All = -1, Sound = 1, Vibrate = 2, Lights = 4,
    }

    public enum NotificationPriority
    {
        Min = -2, Low = -1, Default = 0, High = 1, Max = 2,
    }

    public enum NotificationImportance
    {
        Unspecified = -1000,
        None = 0,
        Min = 1,
        Low = 2,
        Default = 3,
        High = 4,
        Max = 5,
    }

    public class Notification : Java.Lang.Object, IParcelable
    {
        public const string ExtraTitle = "android.title";
        public const string ExtraText = "android.text";
        public const string ExtraSubText = "android.subText";
        public const string ExtraBigText = "android.bigText";

        public Notification() { When = JavaSystem.CurrentTimeMillis(); }

        public long When { get; set; }
        public int Icon { get; set; }
        public ICharSequence TickerText { get; set; }
        public PendingIntent ContentIntent { get; set; }
        public PendingIntent DeleteIntent { get; set; }
        public NotificationFlags Flags { get; set; }
        public NotificationDefaults Defaults { get; set; }
        public int Priority { get; set; }
        public int Number { get; set; }
        public string Category { get; set; }
        public string ChannelId { get; set; }
        public string Group { get; set; }
        public Android.Graphics.Color Color { get; set; }
        public long[] Vibrate { get; set; }
        public Bundle Extras { get; set; } = new Bundle();

        public override string ToString() => "Notification(channel=" + ChannelId + " title=" + Extras?.GetString(ExtraTitle) + " text=" + Extras?.GetString(ExtraText) + " flags=" + Flags + ")";
    }

    public sealed class NotificationChannel : Java.Lang.Object, IParcelable
    {
        public NotificationChannel(string id, ICharSequence name, NotificationImportance importance) : this(id, name?.ToString(), importance) { }
        public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; Name = name; Importance = importance; }

        public string Id { get; }
        public string Name { get; set; }
        public NotificationImportance Importance { get; set; }
        public string Description { get; set; }
        public string Group { get; set; }
        public bool ShouldVibrate { get; private set; }
        public bool ShouldShowLights { get; private set; }
        public bool CanShowBadge { get; private set; } = true;
        public int LightColor { get; set; }
        public NotificationVisibility LockscreenVisibility { get; set; }

        public void EnableVibration(bool vibration) => ShouldVibrate = vibration;
        public void EnableLights(bool lights) => ShouldShowLights = lights;
        public void SetShowBadge(bool showBadge) => CanShowBadge = showBadge;
        public void SetSound(Android.Net.Uri sound, Java.Lang.Object audioAttributes) { }
    }

    public enum NotificationVisibility
    {
        Secret = -1, Private = 0, Public = 1,
    }

    // Keeps the posted notifications by (tag, id) and the created channels.
    public class NotificationManager : Java.Lang.Object
    {
        readonly Dictionary<string, Notification> active = new Dictionary<string, Notification>();
        readonly Dictionary<string, NotificationChannel> channels = new Dictionary<string, NotificationChannel>();

        static string Key(string tag, int id) => (tag ?? "") + "#" + id;

        public IDictionary<string, Notification> ActiveNotifications { get { lock (active) return new Dictionary<string, Notification>(active); } }
        public IList<NotificationChannel> NotificationChannels { get { lock (channels) return channels.Values.ToList(); } }
        public bool AreNotificationsEnabled() => true;

        public void Notify(int id, Notification notification) => Notify(null, id, notification);
        public void Notify(string tag, int id, Notification notification)
        {
            lock (active) active[Key(tag, id)] = notification;
            Console.WriteLine("Notification " + id + ": " + notification);
        }

        public void Cancel(int id) => Cancel(null, id);
        public void Cancel(string tag, int id) { lock (active) active.Remove(Key(tag, id)); }
        public void CancelAll() { lock (active) active.Clear(); }

        public void CreateNotificationChannel(NotificationChannel channel) { lock (channels) channels[channel.Id] = channel; }
        public void DeleteNotificationChannel(string channelId) { lock (channels) channels.Remove(channelId); }
        public NotificationChannel GetNotificationChannel(string channelId) { lock (channels) return channels.TryGetValue(channelId, out var c) ? c : null; }
    }

    [Flags]
    public enum PopBackStackFlags
    {
        None = 0,
        Inclusive = 1,
    }

    // Xamarin.Android's component attributes (they feed AndroidManifest.xml).
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ActivityAttribute : Attribute
    {
        public bool AllowTaskReparenting { get; set; }
        public bool AlwaysRetainTaskState { get; set; }
        public bool ClearTaskOnLaunch { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public bool Enabled { get; set; }
        public bool ExcludeFromRecents { get; set; }
        public bool Exported { get; set; }
        public bool FinishOnTaskLaunch { get; set; }
        public bool HardwareAccelerated { get; set; }
        public string Icon { get; set; }
        public string Label { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public bool MainLauncher { get; set; }
        public string Name { get; set; }
        public bool NoHistory { get; set; }
        public string ParentActivity { get; set; }
        public string Permission { get; set; }
        public string Process { get; set; }
        public string RoundIcon { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public string TaskAffinity { get; set; }
        public string Theme { get; set; }
        public SoftInput WindowSoftInputMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly, AllowMultiple = false, Inherited = false)]
    public sealed class ApplicationAttribute : Attribute
    {
        public bool AllowBackup { get; set; }
        public Type BackupAgent { get; set; }
        public bool Debuggable { get; set; }
        public bool Enabled { get; set; }
        public bool HardwareAccelerated { get; set; }
        public string Icon { get; set; }
        public string Label { get; set; }
        public bool LargeHeap { get; set; }
        public string Name { get; set; }
        public string NetworkSecurityConfig { get; set; }
        public string Permission { get; set; }
        public string Process { get; set; }
        public string RoundIcon { get; set; }
        public bool SupportsRtl { get; set; }
        public string TaskAffinity { get; set; }
        public string Theme { get; set; }
        public bool UsesCleartextTraffic { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
        public string Icon { get; set; }
        public bool IsolatedProcess { get; set; }
        public string Label { get; set; }
        public string Name { get; set; }
        public string Permission { get; set; }
        public string Process { get; set; }
    }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public sealed class MetaDataAttribute : Attribute
    {
        public MetaDataAttribute(string name) { Name = name; }
        public string Name { get; }
        public string Resource { get; set; }
        public string Value { get; set; }
    }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public sealed class UsesPermissionAttribute : Attribute
    {
        public UsesPermissionAttribute() { }
        public UsesPermissionAttribute(string name) { Name = name; }
        public string Name { get; set; }
        public int MaxSdkVersion { get; set; }
    }
}

namespace Android.App.Backup
{
    // 001 imports this namespace without using a type from it.
    internal static class BackupNamespace { }
}
