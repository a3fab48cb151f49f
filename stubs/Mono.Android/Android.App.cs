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

        static string externalStorageRoot;
        public static string DataRoot { get; set; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "android-standin", "data");
        // The shared storage (sdcard): Host.DataFolder/sdcard unless set.
        public static string ExternalStorageRoot { get => externalStorageRoot ?? System.IO.Path.Combine(Host.DataFolder, "sdcard"); set => externalStorageRoot = value; }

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
            // VersionName "1.0", VersionCode 1 and an empty signature list are fixed in this stub,
            // whereas Android's PackageInfo carries the values from the installed package's
            // manifest and its signing certificates.
            PackageInfo = new PackageInfo { PackageName = packageName, VersionName = "1.0", VersionCode = 1, ApplicationInfo = ApplicationInfo, Signatures = new List<Signature>() };
            packageManager = new LocalPackageManager(() => PackageInfo);
            ContentResolver = new ContentResolver(this);
        }

        public PackageInfo PackageInfo { get; }
        // The app's own data folder (files, shared_prefs, databases): Host.DataFolder.
        public string DataDir => Host.DataFolder;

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
                case AlarmService: return AlarmManager.Instance;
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
                    preferences[name ?? "null"] = p = new SharedPreferencesImpl(name, System.IO.Path.Combine(DataDir, "shared_prefs", (name ?? "null") + ".prefs"));
                return p;
            }
        }

        public override void StartActivity(Intent intent) => StartActivity(intent, null);
        public override void StartActivity(Intent intent, Bundle options) => StartActivity(this, intent, -1, options);

        // An intent for one of the app's activities is queued for the host's UI thread; one for another app is
        // written as a line and kept in Host.ExternalIntents (one for a result waits for Host.Answer).
        internal static void StartActivity(Context source, Intent intent, int requestCode, Bundle options)
        {
            if (intent == null) throw new NullPointerException();
            var type = Host.ResolveActivity(intent);
            if (type == null) { Host.External(intent, requestCode >= 0 ? source as Activity : null, requestCode); return; }
            var copy = new Intent(intent);
            if (copy.Component?.Type != type) copy.SetComponent(new ComponentName(source, type));
            lock (ActivityStarts) ActivityStarts.Add(new ActivityStart(source, copy, requestCode, options));
            Host.RequestPump();
        }

        public override ComponentName StartService(Intent service)
        {
            var type = Host.ResolveComponent(service, typeof(Service));
            if (type == null) { Log.Warn("Host", "Unable to start service " + service + ": not found"); return null; }
            var copy = new Intent(service);
            if (copy.Component?.Type != type) copy.SetComponent(new ComponentName(this, type));
            lock (ServiceStarts) ServiceStarts.Add(copy);
            Host.RequestPump();
            return copy.Component;
        }

        public override bool StopService(Intent service) => Host.StopService(Host.ResolveComponent(service, typeof(Service)));

        // Delivered on the main looper: to the receiver class the intent names (a new instance, as for a manifest
        // receiver), else to every registered receiver whose filter has the intent's action.
        public override void SendBroadcast(Intent intent)
        {
            if (intent.Component != null)
            {
                var type = Host.ResolveComponent(intent, typeof(BroadcastReceiver));
                var explicitIntent = new Intent(intent);
                if (type != null)
                    new Handler(Looper.MainLooper).Post(() => Host.Guard(type.Name + ".OnReceive", () => ((BroadcastReceiver)Host.Instantiate(type)).OnReceive(ApplicationContext, explicitIntent)));
                return;
            }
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
            // This stub always answers null and ignores a null receiver, whereas Android's
            // RegisterReceiver returns the current sticky broadcast that matches the filter, if
            // there is one.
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

        /// <summary>
        /// This stub reports every permission as granted from both checks, whereas Android answers
        /// Denied for a runtime permission the user has not granted.
        /// </summary>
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

    // Shared preferences (android.app.SharedPreferencesImpl) kept in a file: loaded on first use, written on
    // Commit/Apply, one `type key value` line per entry (key and values URI-escaped; a set's values comma-separated).
    internal sealed class SharedPreferencesImpl : Java.Lang.Object, ISharedPreferences
    {
        readonly object sync = new object();
        readonly Dictionary<string, object> map = new Dictionary<string, object>();
        readonly List<ISharedPreferencesOnSharedPreferenceChangeListener> listeners = new List<ISharedPreferencesOnSharedPreferenceChangeListener>();

        public SharedPreferencesImpl(string name, string path = null)
        {
            Name = name;
            Path = path;
            if (path != null && System.IO.File.Exists(path))
                foreach (var line in System.IO.File.ReadAllLines(path))
                {
                    var f = line.Split(' ');
                    if (f.Length == 3) map[System.Uri.UnescapeDataString(f[1])] = Parse(f[0], f[2]);
                }
        }

        public string Name { get; }
        public string Path { get; }

        static readonly System.Globalization.CultureInfo Inv = System.Globalization.CultureInfo.InvariantCulture;
        static string Esc(string s) => System.Uri.EscapeDataString(s);

        static object Parse(string type, string v)
        {
            switch (type)
            {
                case "boolean": return bool.Parse(v);
                case "int": return int.Parse(v, Inv);
                case "long": return long.Parse(v, Inv);
                case "float": return float.Parse(v, Inv);
                case "set": return new HashSet<string>(v.Length == 0 ? new string[0] : v.Split(',').Select(System.Uri.UnescapeDataString));
                default: return System.Uri.UnescapeDataString(v);
            }
        }

        static string Line(KeyValuePair<string, object> kv)
        {
            switch (kv.Value)
            {
                case bool b: return "boolean " + Esc(kv.Key) + " " + (b ? "true" : "false");
                case int i: return "int " + Esc(kv.Key) + " " + i.ToString(Inv);
                case long l: return "long " + Esc(kv.Key) + " " + l.ToString(Inv);
                case float f: return "float " + Esc(kv.Key) + " " + f.ToString("R", Inv);
                case HashSet<string> set: return "set " + Esc(kv.Key) + " " + string.Join(",", set.Select(Esc));
                default: return "string " + Esc(kv.Key) + " " + Esc(kv.Value.ToString());
            }
        }

        // Called under the lock: writes the whole file (through a temporary file, as Android does).
        void Save()
        {
            if (Path == null) return;
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Path));
            System.IO.File.WriteAllLines(Path + ".tmp", map.Select(Line));
            if (System.IO.File.Exists(Path)) System.IO.File.Delete(Path);
            System.IO.File.Move(Path + ".tmp", Path);
        }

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
                Save();
                toNotify = listeners.ToList();
            }
            // Listeners run on the thread that committed, after the lock is released, whereas
            // Android calls them on the main thread.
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
                // This stub always answers true, and a failed write is thrown from Save instead,
                // whereas Android's Commit returns false when writing to storage fails.
                return true;
            }

            /// <summary>
            /// In this stub Apply has written the file before it returns, whereas Android's Apply
            /// changes the in-memory values at once and writes to disk in the background.
            /// </summary>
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
        public virtual bool IsFinishing { get; internal set; }
        public virtual bool IsDestroyed { get; internal set; }
        /// <summary>
        /// This stub fixes the answer at false, whereas Android answers true while the activity is
        /// being destroyed to be recreated for a configuration change.
        /// </summary>
        public virtual bool IsChangingConfigurations => false;
        public virtual ComponentName ComponentName => new ComponentName(this, GetType());
        public virtual ComponentName CallingActivity { get; internal set; }
        public virtual string Title { get; set; }
        public virtual ScreenOrientation RequestedOrientation { get; set; } = ScreenOrientation.Unspecified;
        /// <summary>
        /// This stub always answers null, whereas Android answers the view in the activity's window
        /// that currently has focus.
        /// </summary>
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

        // As on Android, finishing is carried out by the host after the current message (Host: lifecycle, result).
        public virtual void Finish() { IsFinishing = true; Host.RequestPump(); }
        /// <summary>
        /// FinishAffinity and FinishAndRemoveTask only finish this activity here. On Android,
        /// FinishAffinity also finishes the activities below it in the task that share its
        /// affinity, and FinishAndRemoveTask also removes the task.
        /// </summary>
        public virtual void FinishAffinity() => Finish();
        public virtual void FinishAndRemoveTask() => Finish();
        public virtual void FinishActivity(int requestCode) => Host.FinishActivity(this, requestCode);
        /// <summary>
        /// This stub does nothing and answers false, whereas Android moves the activity's task to
        /// the back and answers whether it did so.
        /// </summary>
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

        /// <summary>
        /// OverridePendingTransition and InvalidateOptionsMenu are empty in this stub. On Android
        /// the first sets the animations of the next transition and the second has the options menu
        /// recreated.
        /// </summary>
        public virtual void OverridePendingTransition(int enterAnim, int exitAnim) { }
        public virtual void InvalidateOptionsMenu() { }
        public ISharedPreferences GetPreferences(FileCreationMode mode) => GetSharedPreferences(GetType().Name, mode);

        // Permissions are granted here; the answer arrives as on Android, through OnRequestPermissionsResult.
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            var results = permissions.Select(p => CheckSelfPermission(p)).ToArray();
            // When called on the UI thread, OnRequestPermissionsResult runs before
            // RequestPermissions returns. Android shows the permission request first and delivers
            // the result later.
            RunOnUiThread(() => OnRequestPermissionsResult(requestCode, permissions, results));
        }

        /// <summary>
        /// This stub fixes the answer at false, whereas Android answers true when the user has
        /// denied the permission before without asking not to be asked again.
        /// </summary>
        public virtual bool ShouldShowRequestPermissionRationale(string permission) => false;

        // The host drives the lifecycle through these.
        internal void PerformCreate() => OnCreate(null);
        internal void PerformPostCreate() => OnPostCreate(null);
        internal void PerformStart() => OnStart();
        internal void PerformRestart() => OnRestart();
        internal void PerformResume() { OnResume(); OnPostResume(); MakeVisible(); }
        internal void PerformPause() => OnPause();
        internal void PerformStop() { OnStop(); if (window?.PeekDecorView() is View decor) decor.Visibility = ViewStates.Invisible; }
        internal void PerformDestroy()
        {
            OnDestroy();
            if (!windowAdded) return;
            windowAdded = false;
            WindowManager.RemoveViewImmediate(window.DecorView);
            OnDetachedFromWindow();
        }

        // As ActivityThread does after a resume: the first time, the decor is added to the window manager (the views
        // are attached to the window, then the activity hears OnAttachedToWindow); a stopped activity's decor is
        // invisible until it shows again.
        bool windowAdded;
        void MakeVisible()
        {
            if (IsFinishing) return;
            var decor = Window.DecorView;
            decor.Visibility = ViewStates.Visible;
            if (windowAdded) return;
            windowAdded = true;
            WindowManager.AddView(decor, null);
            OnAttachedToWindow();
        }
        internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);
        internal void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);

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

    // Dialog: Show creates it (OnCreate once), starts it and puts its window on the screen, i.e. in Shown, the list the
    // host reads as the open dialogs; Hide takes the window off the screen while the dialog stays showing. Dismiss and
    // Cancel take it away; as on Android, the show, cancel and dismiss listeners hear of it in a message on the UI thread.
    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        // The dialogs on the screen now, oldest first (Host.Dialogs).
        internal static readonly List<Dialog> Shown = new List<Dialog>();

        Window window;
        IDialogInterfaceOnDismissListener dismissListener;
        IDialogInterfaceOnCancelListener cancelListener;
        IDialogInterfaceOnShowListener showListener;
        bool created, canceled;

        public Dialog(Context context) : this(context, 0) { }
        public Dialog(Context context, int themeResId)
        {
            Context = new ContextThemeWrapper(context, themeResId);
            var c = context;
            while (c is ContextWrapper w && !(c is Activity)) c = w.BaseContext;
            OwnerActivity = c as Activity;
        }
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
        public View CurrentFocus => window?.CurrentFocus;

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
            OnCreate(null);
            created = true;
        }

        static void Post(Action action) => new Handler(Looper.MainLooper).Post(action);

        static void SetOnScreen(Dialog dialog, bool on)
        {
            lock (Shown)
            {
                Shown.Remove(dialog);
                if (on) Shown.Add(dialog);
            }
        }

        public virtual void Show()
        {
            var decor = Window.DecorView;
            if (IsShowing)
            {
                decor.Visibility = ViewStates.Visible;
                SetOnScreen(this, true);
                return;
            }
            canceled = false;
            Create();
            OnStart();
            decor.Visibility = ViewStates.Visible;
            decor.DispatchAttachedToWindow();
            IsShowing = true;
            SetOnScreen(this, true);
            OnAttachedToWindow();
            var listener = showListener;
            Post(() => { listener?.OnShow(this); ShowEvent?.Invoke(this, EventArgs.Empty); });
        }

        public virtual void Hide()
        {
            if (window?.PeekDecorView() is View decor) decor.Visibility = ViewStates.Gone;
            SetOnScreen(this, false);
        }

        public virtual void Dismiss()
        {
            if (Looper.MainLooper.IsCurrentThread) DismissDialog();
            else Post(DismissDialog);
        }

        void DismissDialog()
        {
            if (!IsShowing) return;
            window?.PeekDecorView()?.DispatchDetachedFromWindow();
            SetOnScreen(this, false);
            OnDetachedFromWindow();
            OnStop();
            IsShowing = false;
            var listener = dismissListener;
            Post(() => { listener?.OnDismiss(this); DismissEvent?.Invoke(this, EventArgs.Empty); });
        }

        public virtual void Cancel()
        {
            if (!canceled)
            {
                canceled = true;
                var listener = cancelListener;
                Post(() => { listener?.OnCancel(this); CancelEvent?.Invoke(this, EventArgs.Empty); });
            }
            Dismiss();
        }

        public virtual void SetCancelable(bool flag) => Cancelable = flag;
        public virtual void SetCanceledOnTouchOutside(bool cancel) { CanceledOnTouchOutside = cancel; if (cancel) Cancelable = true; }
        public virtual void SetTitle(int titleId) => SetTitle(Context.GetString(titleId));
        public virtual void SetTitle(string title) { Title = title; OnTitleChanged(title); }
        public virtual void SetTitle(ICharSequence title) => SetTitle(title?.ToString());
        internal virtual void OnTitleChanged(string title) => Window.SetTitle(title);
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

    // android.app.AlertController, plain: what the builder set, and the content OnCreate builds from it into the
    // dialog's window: the title (android:id/title), the message (android:id/message), the item list, the custom view and
    // the buttons android:id/button3, button2, button1 (neutral, negative, positive; Gone while without text). A button's
    // click runs its handler, then dismisses the dialog; a plain item's click runs the items handler and dismisses.
    internal sealed class AlertController
    {
        readonly Dictionary<int, KeyValuePair<string, EventHandler<DialogClickEventArgs>>> buttonDefs = new Dictionary<int, KeyValuePair<string, EventHandler<DialogClickEventArgs>>>();
        readonly Dictionary<int, Android.Widget.Button> buttons = new Dictionary<int, Android.Widget.Button>();
        Android.Widget.TextView titleView, messageView;
        Android.Widget.FrameLayout customPanel;

        public AlertController(Dialog dialog) { Dialog = dialog; }

        public Dialog Dialog { get; }
        public string Message { get; private set; }
        public View View { get; private set; }
        public int ViewLayoutResId { get; private set; }
        /// <summary>
        /// IconId and Icon are only stored, because InstallContent builds no icon view. An icon set
        /// through the builder or the dialog is therefore not shown, whereas Android's
        /// AlertController shows it beside the title.
        /// </summary>
        public int IconId { get; set; }
        public Android.Graphics.Drawables.Drawable Icon { get; set; }
        public IList<string> Items { get; set; }
        public Android.Widget.IListAdapter Adapter { get; set; }
        public EventHandler<DialogClickEventArgs> ItemsHandler { get; set; }
        public EventHandler<DialogMultiChoiceClickEventArgs> MultiChoiceHandler { get; set; }
        public Android.Widget.ChoiceMode ChoiceMode { get; set; }
        public int CheckedItem { get; set; } = -1;
        public bool[] CheckedItems { get; set; }
        public Android.Widget.ListView ListView { get; private set; }

        public void SetTitle(string title)
        {
            if (titleView == null) return;
            titleView.Text = title;
            titleView.Visibility = string.IsNullOrEmpty(title) ? ViewStates.Gone : ViewStates.Visible;
        }

        public void SetMessage(string message)
        {
            Message = message;
            if (messageView == null) return;
            messageView.Text = message;
            // As AlertController.setupContent: only a dialog without a message (null) hides the message view.
            messageView.Visibility = message == null ? ViewStates.Gone : ViewStates.Visible;
        }

        public void SetView(View view) { View = view; ViewLayoutResId = 0; PlaceView(); }
        public void SetView(int layoutResId) { View = null; ViewLayoutResId = layoutResId; PlaceView(); }

        void PlaceView()
        {
            if (customPanel == null) return;
            customPanel.RemoveAllViews();
            var view = View ?? (ViewLayoutResId != 0 ? LayoutInflater.From(Dialog.Context).Inflate(ViewLayoutResId, customPanel, false) : null);
            if (view != null)
            {
                if (view.Parent is ViewGroup parent) parent.RemoveView(view);
                customPanel.AddView(view);
            }
            customPanel.Visibility = view == null ? ViewStates.Gone : ViewStates.Visible;
        }

        public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler)
        {
            buttonDefs[whichButton] = new KeyValuePair<string, EventHandler<DialogClickEventArgs>>(text, handler);
            UpdateButton(whichButton);
        }

        void UpdateButton(int which)
        {
            if (!buttons.TryGetValue(which, out var button)) return;
            buttonDefs.TryGetValue(which, out var def);
            button.Text = def.Key;
            button.Visibility = string.IsNullOrEmpty(def.Key) ? ViewStates.Gone : ViewStates.Visible;
        }

        public Android.Widget.Button GetButton(int whichButton) => buttons.TryGetValue(whichButton, out var b) ? b : null;

        sealed class ClickListener : Java.Lang.Object, View.IOnClickListener
        {
            readonly Action<View> action;
            public ClickListener(Action<View> action) { this.action = action; }
            public void OnClick(View v) => action(v);
        }

        // AlertController.installContent: the dialog's content view, built once (from Dialog.OnCreate).
        public void InstallContent()
        {
            var context = Dialog.Context;
            var root = new Android.Widget.LinearLayout(context) { Orientation = Android.Widget.Orientation.Vertical };
            titleView = new Android.Widget.TextView(context) { Id = Android.Resource.Id.Title };
            root.AddView(titleView);
            SetTitle(Dialog.Title);
            messageView = new Android.Widget.TextView(context) { Id = Android.Resource.Id.Message };
            root.AddView(messageView);
            SetMessage(Message);
            if (Items != null || Adapter != null)
            {
                ListView = new Android.Widget.ListView(context) { ChoiceMode = ChoiceMode };
                ListView.Adapter = Adapter ?? new ItemsAdapter(this);
                if (ChoiceMode == Android.Widget.ChoiceMode.Single && CheckedItem >= 0) ListView.SetItemChecked(CheckedItem, true);
                if (ChoiceMode == Android.Widget.ChoiceMode.Multiple && CheckedItems != null)
                    for (int i = 0; i < CheckedItems.Length; i++) if (CheckedItems[i]) ListView.SetItemChecked(i, true);
                ListView.ItemClick += OnItemClick;
                root.AddView(ListView);
            }
            customPanel = new Android.Widget.FrameLayout(context);
            root.AddView(customPanel);
            PlaceView();
            var buttonPanel = new Android.Widget.LinearLayout(context) { Orientation = Android.Widget.Orientation.Horizontal };
            foreach (var (which, id) in new[] { ((int)DialogButtonType.Neutral, Android.Resource.Id.Button3), ((int)DialogButtonType.Negative, Android.Resource.Id.Button2), ((int)DialogButtonType.Positive, Android.Resource.Id.Button1) })
            {
                var button = new Android.Widget.Button(context) { Id = id };
                button.SetOnClickListener(new ClickListener(v =>
                {
                    if (buttonDefs.TryGetValue(which, out var def)) def.Value?.Invoke(Dialog, new DialogClickEventArgs(which));
                    Dialog.Dismiss();
                }));
                buttons[which] = button;
                buttonPanel.AddView(button);
                UpdateButton(which);
            }
            root.AddView(buttonPanel);
            Dialog.Window.SetContentView(root);
        }

        void OnItemClick(object sender, Android.Widget.AdapterView.ItemClickEventArgs e)
        {
            if (ChoiceMode == Android.Widget.ChoiceMode.Multiple)
            {
                bool isChecked = ListView.IsItemChecked(e.Position);
                if (CheckedItems != null && e.Position < CheckedItems.Length) CheckedItems[e.Position] = isChecked;
                MultiChoiceHandler?.Invoke(Dialog, new DialogMultiChoiceClickEventArgs(e.Position, isChecked));
                return;
            }
            ItemsHandler?.Invoke(Dialog, new DialogClickEventArgs(e.Position));
            if (ChoiceMode != Android.Widget.ChoiceMode.Single) Dialog.Dismiss();
        }

        // The rows of SetItems / SetSingleChoiceItems / SetMultiChoiceItems: one text per item, checkable in a choice list.
        sealed class ItemsAdapter : Android.Widget.BaseAdapter
        {
            readonly AlertController alert;
            public ItemsAdapter(AlertController alert) { this.alert = alert; }
            public override int Count => alert.Items.Count;
            public override Java.Lang.Object GetItem(int position) => new Java.Lang.String(alert.Items[position]);
            public override long GetItemId(int position) => position;
            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                var text = convertView as Android.Widget.TextView ?? (alert.ChoiceMode == Android.Widget.ChoiceMode.None
                    ? new Android.Widget.TextView(parent.Context) : new Android.Widget.CheckedTextView(parent.Context));
                text.Text = alert.Items[position];
                if (text is Android.Widget.CheckedTextView check) check.Checked = alert.ListView?.IsItemChecked(position) ?? false;
                return text;
            }
        }
    }

    // What AlertDialog.Builder (framework and support) collects, applied to the dialog on Create as Android's
    // AlertController.AlertParams does.
    internal sealed class AlertParams
    {
        readonly List<Action<AlertController>> steps = new List<Action<AlertController>>();

        public AlertParams(Context context) { Context = context; }

        public Context Context { get; }
        public bool Cancelable { get; set; } = true;
        public IDialogInterfaceOnDismissListener DismissListener { get; set; }
        public IDialogInterfaceOnCancelListener CancelListener { get; set; }
        public EventHandler DismissHandler { get; set; }
        public EventHandler CancelHandler { get; set; }

        public void Add(Action<AlertController> step) => steps.Add(step);
        public string Text(int resId) => Context.GetString(resId);

        public void SetItems(IList<string> items, EventHandler<DialogClickEventArgs> handler) => Add(a => { a.Items = items; a.ItemsHandler = handler; a.ChoiceMode = Android.Widget.ChoiceMode.None; });
        public void SetSingleChoiceItems(IList<string> items, int checkedItem, EventHandler<DialogClickEventArgs> handler)
            => Add(a => { a.Items = items; a.ItemsHandler = handler; a.CheckedItem = checkedItem; a.ChoiceMode = Android.Widget.ChoiceMode.Single; });
        public void SetMultiChoiceItems(IList<string> items, bool[] checkedItems, EventHandler<DialogMultiChoiceClickEventArgs> handler)
            => Add(a => { a.Items = items; a.MultiChoiceHandler = handler; a.CheckedItems = checkedItems; a.ChoiceMode = Android.Widget.ChoiceMode.Multiple; });
        public void SetAdapter(Android.Widget.IListAdapter adapter, EventHandler<DialogClickEventArgs> handler) => Add(a => { a.Adapter = adapter; a.ItemsHandler = handler; });

        public static EventHandler<DialogClickEventArgs> Handler(IDialogInterfaceOnClickListener listener)
            => listener == null ? null : (EventHandler<DialogClickEventArgs>)((sender, e) => listener.OnClick((IDialogInterface)sender, e.Which));

        public void Apply(AlertController alert)
        {
            foreach (var step in steps) step(alert);
            var dialog = alert.Dialog;
            dialog.SetCancelable(Cancelable);
            if (Cancelable) dialog.SetCanceledOnTouchOutside(true);
            dialog.SetOnCancelListener(CancelListener);
            dialog.SetOnDismissListener(DismissListener);
            if (CancelHandler != null) dialog.CancelEvent += CancelHandler;
            if (DismissHandler != null) dialog.DismissEvent += DismissHandler;
        }
    }

    public class AlertDialog : Dialog
    {
        internal readonly AlertController Alert;

        protected AlertDialog(Context context) : this(context, 0) { }
        protected AlertDialog(Context context, int themeResId) : base(context, themeResId) { Alert = new AlertController(this); }
        protected AlertDialog(Context context, bool cancelable, EventHandler cancelHandler) : base(context, cancelable, cancelHandler) { Alert = new AlertController(this); }
        protected AlertDialog(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { Alert = new AlertController(this); }

        public Android.Widget.ListView ListView => Alert.ListView;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Alert.InstallContent();
        }

        internal override void OnTitleChanged(string title) => Alert.SetTitle(title);

        public void SetMessage(string message) => Alert.SetMessage(message);
        public void SetMessage(ICharSequence message) => Alert.SetMessage(message?.ToString());
        public void SetView(View view) => Alert.SetView(view);
        public void SetIcon(int resId) => Alert.IconId = resId;
        public void SetIcon(Android.Graphics.Drawables.Drawable icon) => Alert.Icon = icon;

        public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler) => Alert.SetButton(whichButton, text, handler);
        public void SetButton(int whichButton, string text, IDialogInterfaceOnClickListener listener) => Alert.SetButton(whichButton, text, AlertParams.Handler(listener));
        public void SetButton(string text, EventHandler<DialogClickEventArgs> handler) => SetButton((int)DialogButtonType.Positive, text, handler);
        public void SetButton2(string text, EventHandler<DialogClickEventArgs> handler) => SetButton((int)DialogButtonType.Negative, text, handler);
        public void SetButton3(string text, EventHandler<DialogClickEventArgs> handler) => SetButton((int)DialogButtonType.Neutral, text, handler);

        // As on Android, the buttons exist once the dialog is created (by Create or Show); unset ones are Gone.
        public Android.Widget.Button GetButton(int whichButton) => Alert.GetButton(whichButton);

        public class Builder : Java.Lang.Object
        {
            readonly AlertParams p;

            public Builder(Context context) : this(context, 0) { }
            public Builder(Context context, int themeResId) { p = new AlertParams(context); ThemeResId = themeResId; }

            public Context Context => p.Context;
            int ThemeResId { get; }

            Builder Step(Action<AlertController> step) { p.Add(step); return this; }

            public Builder SetTitle(string title) => Step(a => a.Dialog.SetTitle(title));
            public Builder SetTitle(ICharSequence title) => SetTitle(title?.ToString());
            public Builder SetTitle(int titleId) => SetTitle(p.Text(titleId));
            public Builder SetMessage(string message) => Step(a => a.SetMessage(message));
            public Builder SetMessage(ICharSequence message) => SetMessage(message?.ToString());
            public Builder SetMessage(int messageId) => SetMessage(p.Text(messageId));
            public Builder SetIcon(int iconId) => Step(a => a.IconId = iconId);
            public Builder SetIcon(Android.Graphics.Drawables.Drawable icon) => Step(a => a.Icon = icon);
            public Builder SetView(View view) => Step(a => a.SetView(view));
            public Builder SetView(int layoutResId) => Step(a => a.SetView(layoutResId));
            public Builder SetCancelable(bool cancelable) { p.Cancelable = cancelable; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Step(a => a.SetButton((int)DialogButtonType.Positive, text, handler));
            public Builder SetPositiveButton(ICharSequence text, EventHandler<DialogClickEventArgs> handler) => SetPositiveButton(text?.ToString(), handler);
            public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetPositiveButton(p.Text(textId), handler);
            public Builder SetPositiveButton(string text, IDialogInterfaceOnClickListener listener) => SetPositiveButton(text, AlertParams.Handler(listener));
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Step(a => a.SetButton((int)DialogButtonType.Negative, text, handler));
            public Builder SetNegativeButton(ICharSequence text, EventHandler<DialogClickEventArgs> handler) => SetNegativeButton(text?.ToString(), handler);
            public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetNegativeButton(p.Text(textId), handler);
            public Builder SetNegativeButton(string text, IDialogInterfaceOnClickListener listener) => SetNegativeButton(text, AlertParams.Handler(listener));
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => Step(a => a.SetButton((int)DialogButtonType.Neutral, text, handler));
            public Builder SetNeutralButton(ICharSequence text, EventHandler<DialogClickEventArgs> handler) => SetNeutralButton(text?.ToString(), handler);
            public Builder SetNeutralButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetNeutralButton(p.Text(textId), handler);
            public Builder SetNeutralButton(string text, IDialogInterfaceOnClickListener listener) => SetNeutralButton(text, AlertParams.Handler(listener));
            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler) { p.SetItems(items, handler); return this; }
            public Builder SetItems(ICharSequence[] items, EventHandler<DialogClickEventArgs> handler) => SetItems(items?.Select(i => i?.ToString()).ToArray(), handler);
            public Builder SetItems(int itemsId, EventHandler<DialogClickEventArgs> handler) => SetItems(Context.Resources.GetStringArray(itemsId), handler);
            public Builder SetSingleChoiceItems(string[] items, int checkedItem, EventHandler<DialogClickEventArgs> handler) { p.SetSingleChoiceItems(items, checkedItem, handler); return this; }
            public Builder SetMultiChoiceItems(string[] items, bool[] checkedItems, EventHandler<DialogMultiChoiceClickEventArgs> handler) { p.SetMultiChoiceItems(items, checkedItems, handler); return this; }
            public Builder SetAdapter(Android.Widget.IListAdapter adapter, EventHandler<DialogClickEventArgs> handler) { p.SetAdapter(adapter, handler); return this; }
            public Builder SetOnDismissListener(IDialogInterfaceOnDismissListener listener) { p.DismissListener = listener; return this; }
            public Builder SetOnDismissListener(EventHandler handler) { p.DismissHandler = handler; return this; }
            public Builder SetOnCancelListener(IDialogInterfaceOnCancelListener listener) { p.CancelListener = listener; return this; }
            public Builder SetOnCancelListener(EventHandler handler) { p.CancelHandler = handler; return this; }

            public virtual AlertDialog Create()
            {
                var dialog = new AlertDialog(Context, ThemeResId);
                p.Apply(dialog.Alert);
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

    // DatePickerDialog: its content is a DatePicker with the given date; OK (positive) gives the picker's date to the
    // listener, Cancel (negative) cancels.
    public class DatePickerDialog : AlertDialog
    {
        readonly IOnDateSetListener listener;
        readonly EventHandler<DateSetEventArgs> handler;

        public DatePickerDialog(Context context, IOnDateSetListener listener, int year, int month, int dayOfMonth) : base(context)
        {
            this.listener = listener;
            DatePicker = new Android.Widget.DatePicker(Context);
            DatePicker.UpdateDate(year, month, dayOfMonth);
            SetView(DatePicker);
            // The button texts are fixed English strings in this stub, whereas Android's
            // DatePickerDialog takes them from its localized resources.
            SetButton((int)DialogButtonType.Positive, "OK", OnClick);
            SetButton((int)DialogButtonType.Negative, "Cancel", OnClick);
        }

        public DatePickerDialog(Context context, EventHandler<DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth) : this(context, (IOnDateSetListener)null, year, monthOfYear, dayOfMonth)
        {
            handler = callBack;
        }

        public Android.Widget.DatePicker DatePicker { get; }

        public void UpdateDate(int year, int month, int dayOfMonth) => DatePicker.UpdateDate(year, month, dayOfMonth);

        void OnClick(object sender, DialogClickEventArgs e)
        {
            if (e.Which == (int)DialogButtonType.Positive)
            {
                listener?.OnDateSet(DatePicker, DatePicker.Year, DatePicker.Month, DatePicker.DayOfMonth);
                handler?.Invoke(this, new DateSetEventArgs(DatePicker.Year, DatePicker.Month, DatePicker.DayOfMonth));
            }
            else Cancel();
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

    // TimePickerDialog: its content is a TimePicker with the given time; OK (positive) gives the picker's time to the
    // listener, Cancel (negative) cancels.
    public class TimePickerDialog : AlertDialog
    {
        readonly IOnTimeSetListener listener;
        readonly EventHandler<TimeSetEventArgs> handler;

        public TimePickerDialog(Context context, IOnTimeSetListener listener, int hourOfDay, int minute, bool is24HourView) : base(context)
        {
            this.listener = listener;
            TimePicker = new Android.Widget.TimePicker(Context) { Hour = hourOfDay, Minute = minute };
            TimePicker.SetIs24HourView(new Java.Lang.Boolean(is24HourView));
            SetView(TimePicker);
            // As in DatePickerDialog, "OK" and "Cancel" are fixed strings here rather than
            // Android's localized resource texts.
            SetButton((int)DialogButtonType.Positive, "OK", OnClick);
            SetButton((int)DialogButtonType.Negative, "Cancel", OnClick);
        }

        public TimePickerDialog(Context context, EventHandler<TimeSetEventArgs> callBack, int hourOfDay, int minute, bool is24HourView) : this(context, (IOnTimeSetListener)null, hourOfDay, minute, is24HourView)
        {
            handler = callBack;
        }

        internal Android.Widget.TimePicker TimePicker { get; }

        public void UpdateTime(int hourOfDay, int minuteOfHour) { TimePicker.Hour = hourOfDay; TimePicker.Minute = minuteOfHour; }

        void OnClick(object sender, DialogClickEventArgs e)
        {
            if (e.Which == (int)DialogButtonType.Positive)
            {
                listener?.OnTimeSet(TimePicker, TimePicker.Hour, TimePicker.Minute);
                handler?.Invoke(this, new TimeSetEventArgs(TimePicker.Hour, TimePicker.Minute));
            }
            else Cancel();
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

        // Set once the service asked to be stopped; the host ends it (OnDestroy on the UI thread), unless it was
        // started again after startId.
        public bool StopSelfRequested { get; private set; }
        internal int LastStartId { get; set; }
        public void StopSelf() => StopSelf(-1);
        public void StopSelf(int startId) { StopSelfRequested = true; Host.StopSelf(this, startId); }
        public bool StopSelfResult(int startId) { StopSelf(startId); return startId < 0 || startId == LastStartId; }
        /// <summary>
        /// StartForeground and StopForeground are empty in this stub. On Android they move the
        /// service into and out of the foreground state, showing the notification while it runs
        /// and, with removeNotification true, removing it.
        /// </summary>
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
        /// <summary>
        /// This stub ignores the call, so OnStartCommand still answers NotSticky. On Android,
        /// enabling redelivery makes it answer RedeliverIntent.
        /// </summary>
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
            int last = -1;
            while (true)
            {
                KeyValuePair<Intent, int> next;
                lock (sync)
                {
                    if (pending.Count == 0) { worker = null; break; }
                    next = pending.Dequeue();
                }
                last = next.Value;
                Host.Guard(GetType().Name + ".OnHandleIntent", () => OnHandleIntent(next.Key));
            }
            StopSelf(last);
        }
    }

    public enum AlarmType
    {
        RtcWakeup = 0,
        Rtc = 1,
        ElapsedRealtimeWakeup = 2,
        ElapsedRealtime = 3,
    }

    // Keeps the set alarms (one system service); the host fires the ones that are due (Host.DeliverAlarms).
    public class AlarmManager : Java.Lang.Object
    {
        internal static readonly AlarmManager Instance = new AlarmManager();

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

        // Takes the alarms due now (all when `all`), rescheduling the repeating ones after now.
        internal List<Alarm> TakeDue(bool all)
        {
            lock (alarms)
            {
                var due = alarms.Where(a => all || a.TriggerAtMillis <= a.Now()).ToList();
                foreach (var a in due)
                {
                    alarms.Remove(a);
                    if (a.IntervalMillis > 0)
                    {
                        long next = a.TriggerAtMillis, now = a.Now();
                        do next += a.IntervalMillis; while (next <= now);
                        alarms.Add(new Alarm(a.Type, next, a.IntervalMillis, a.Operation));
                    }
                }
                return due;
            }
        }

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
            internal long Now() => Type == AlarmType.RtcWakeup || Type == AlarmType.Rtc ? JavaSystem.CurrentTimeMillis() : SystemClock.ElapsedRealtime();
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
        /// <summary>
        /// This stub ignores the options bundle, whereas Android applies it when the pending
        /// activity start is sent.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags, Bundle options) => Get(Kind.Activity, context, requestCode, intent, flags);
        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Get(Kind.Broadcast, context, requestCode, intent, flags);
        public static PendingIntent GetService(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Get(Kind.Service, context, requestCode, intent, flags);

        public void Cancel() { lock (live) live.Remove(this); }

        // Performs the operation: starts the activity or service, or sends the broadcast.
        public void Send()
        {
            // In this stub Send still works after Cancel, and OneShot is never applied. Android
            // throws PendingIntent.CanceledException for a canceled intent and cancels a OneShot
            // intent after its first send.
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
        /// <summary>
        /// This stub ignores the sound and its audio attributes, whereas Android stores them on the
        /// channel.
        /// </summary>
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
        /// <summary>
        /// This stub fixes the answer at true, whereas Android answers false when the user has
        /// blocked the app's notifications.
        /// </summary>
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
