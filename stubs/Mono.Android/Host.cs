// Stand-in for the Android system's side of a running app (what the OS does for Xamarin.Android): one UI thread with
// the main Looper and a SynchronizationContext on it; the Application made from its [Application] class; activities
// started, stacked and driven through their lifecycle (launch modes, intent flags, results); services, broadcasts to
// receiver classes, alarms; intents for other apps written as a line. Plain: no process, no tasks but the one stack.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.App
{
    /// <summary>
    /// Runs a Xamarin.Android app inside one process, with a background thread named main standing
    /// in for Android's UI thread. Other code queues activity and service starts in ContextImpl,
    /// and RequestPump posts Pump to the main Looper at most once until it runs. Pump hands each
    /// activity start to Apply, which edits the record stack, and then to Settle, which runs the
    /// lifecycle callbacks the new stack calls for, before it runs the queued services. Loop is the
    /// only reader of the main queue, and each pass also lays out windows and sends due alarms.
    /// </summary>
    public static class Host
    {
        enum State { New, Created, Started, Resumed, Paused, Stopped, Destroyed }

        sealed class Record
        {
            public Type Type;
            public Intent Intent;
            public Activity Activity, Caller;
            public int RequestCode = -1;
            public State State;
            public bool ResultSent;
            public readonly List<Intent> NewIntents = new List<Intent>();
            public readonly List<Action> Results = new List<Action>();
            public bool Finishing => Activity?.IsFinishing ?? FinishingNew;
            public bool FinishingNew;
        }

        static readonly object sync = new object();
        static readonly List<Record> stack = new List<Record>();
        static readonly List<Intent> external = new List<Intent>();
        static (Activity Caller, int RequestCode)? waiting;
        static readonly Dictionary<Type, Service> services = new Dictionary<Type, Service>();
        static List<Type> appTypes = new List<Type>();
        static Thread uiThread;
        static Handler main;
        static volatile bool dispatching;
        static long lastBusy;
        static int pumpPosted, startIds;
        static string dataFolder;

        public static string DataFolder
        {
            get => dataFolder ??= System.Environment.GetEnvironmentVariable("ANDROID_HOST_DATA") is string d && d.Length > 0 ? d
                : System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), ".solvovia", "android");
            set => dataFolder = value;
        }

        public static Activity CurrentActivity { get { lock (sync) return stack.LastOrDefault(r => r.State == State.Resumed)?.Activity; } }
        public static IReadOnlyList<Activity> Activities { get { lock (sync) return stack.Where(r => r.Activity != null).Select(r => r.Activity).ToList(); } }
        public static IReadOnlyList<Intent> ExternalIntents { get { lock (external) return external.ToList(); } }

        // The dialogs shown now, oldest first (Dialog's shown list); as on Android, those of a stopped activity are hidden with it.
        public static IReadOnlyList<Dialog> Dialogs
        {
            get
            {
                List<Dialog> shown;
                lock (Dialog.Shown) shown = Dialog.Shown.ToList();
                lock (sync) return shown.Where(d => !(OwnerOf(d.Context) is Activity a) || stack.Any(r => r.Activity == a && r.State != State.Stopped && r.State != State.Destroyed)).ToList();
            }
        }

        // ---- the UI thread ----

        static void EnsureLoop()
        {
            lock (sync)
            {
                if (uiThread != null) return;
                var ready = new ManualResetEventSlim();
                uiThread = new Thread(() =>
                {
                    Looper.PrepareMainLooper();
                    main = new Handler(Looper.MainLooper);
                    ready.Set();
                    Loop();
                }) { IsBackground = true, Name = "main" };
                uiThread.Start();
                ready.Wait();
            }
        }

        static void Loop()
        {
            var context = new UiSynchronizationContext();
            var queue = Looper.MainLooper.Queue;
            long nextAlarmCheck = 0;
            while (true)
            {
                SynchronizationContext.SetSynchronizationContext(context);
                var msg = queue.Poll(250);
                if (msg != null)
                {
                    dispatching = true;
                    // An exception thrown while handling a message is logged, and the loop goes on
                    // to the next message; on Android, an uncaught exception on the main thread
                    // ends the app's process.
                    try { msg.Target?.DispatchMessage(msg); }
                    catch (Exception e) { Log.Error("Host", "Uncaught exception on the UI thread: " + e); }
                    finally { dispatching = false; Interlocked.Exchange(ref lastBusy, SystemClock.UptimeMillis()); }
                }
                // Layout runs after each message and after each idle poll of up to 250 ms, not on
                // display frames as Android's Choreographer schedules it. Windows are only
                // measured and laid out here, and no draw pass follows.
                Traverse();
                long now = SystemClock.UptimeMillis();
                // Due alarms are looked for about once a second from this loop, so one can be sent
                // up to a second after its trigger time, unlike an exact alarm on Android.
                if (now >= nextAlarmCheck) { nextAlarmCheck = now + 1000; DeliverAlarms(false); }
            }
        }

        // As the view root's traversal: the windows whose views asked for a layout are measured and laid out at the display's
        // size; a popup's window at its content's size, within the display's.
        static void Traverse()
        {
            var activity = CurrentActivity;
            if (activity == null)
                return;
            var metrics = activity.Resources.DisplayMetrics;
            var windows = Dialogs.Select(d => d.Window?.DecorView).Prepend(activity.Window?.DecorView).Select(d => (decor: d, mode: MeasureSpecMode.Exactly))
                .Concat(Android.Widget.PopupWindow.Showing.ToList().Select(p => (decor: p.DecorView, mode: MeasureSpecMode.AtMost)));
            foreach (var (decor, mode) in windows)
            {
                if (decor == null || !decor.IsLayoutRequested)
                    continue;
                try
                {
                    decor.Measure(View.MeasureSpec.MakeMeasureSpec(metrics.WidthPixels, mode), View.MeasureSpec.MakeMeasureSpec(metrics.HeightPixels, mode));
                    decor.Layout(0, 0, decor.MeasuredWidth, decor.MeasuredHeight);
                }
                catch (Exception e) { Log.Error("Host", "Uncaught exception laying out the window: " + e); }
            }
        }

        sealed class UiSynchronizationContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => main.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => Run(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
        }

        static bool OnUiThread => Thread.CurrentThread == uiThread;

        public static void Run(Action action) => Run<object>(() => { action(); return null; });

        public static T Run<T>(Func<T> func)
        {
            EnsureLoop();
            if (OnUiThread) return func();
            T result = default;
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                main.Post(() =>
                {
                    try { result = func(); }
                    catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            error?.Throw();
            return result;
        }

        public static bool WaitIdle(int quietMs = 300, int timeoutMs = 20000)
        {
            EnsureLoop();
            if (OnUiThread) throw new InvalidOperationException("WaitIdle on the UI thread");
            long start = SystemClock.UptimeMillis();
            while (true)
            {
                long now = SystemClock.UptimeMillis();
                if (dispatching || !Looper.MainLooper.Queue.IsIdle) Interlocked.Exchange(ref lastBusy, now);
                else if (now - Interlocked.Read(ref lastBusy) >= quietMs) return true;
                if (now - start >= timeoutMs) return false;
                Thread.Sleep(10);
            }
        }

        // Runs an app callback; an exception is written as the host's log line and the host goes on.
        internal static void Guard(string what, Action action)
        {
            try { action(); }
            catch (Exception e) { Log.Error("Host", what + " threw " + e); }
        }

        // ---- start ----

        public static void Start(Assembly app, string launchData = null)
        {
            var assemblies = AppAssemblies(app);
            appTypes = assemblies.SelectMany(Types).Where(t => t.IsClass && !t.IsAbstract).ToList();
            var launcher = appTypes.FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                ?? throw new InvalidOperationException("No [Activity(MainLauncher = true)] in " + app.GetName().Name + " or its references");
            var applicationType = appTypes.FirstOrDefault(t => typeof(Application).IsAssignableFrom(t) && t.GetCustomAttribute<ApplicationAttribute>() != null);
            EnsureLoop();
            var context = ContextImpl.Default;
            context.ApplicationInfo.DataDir = DataFolder;
            main.Post(() =>
            {
                var resourceClass = launcher.Assembly.GetTypes().FirstOrDefault(t => t.Name == "Resource" && t.GetNestedType("Layout") != null);
                Guard("Resources.LoadPackage", () => Android.Content.Res.Resources.LoadPackage(resourceClass,
                    System.IO.Path.Combine(AppContext.BaseDirectory, "Resources"), System.IO.Path.Combine(AppContext.BaseDirectory, "Assets")));
                Guard("AndroidManifest.xml", () => ReadManifest(launcher.Assembly, applicationType, context));
                var application = applicationType == null ? new Application() : (Application)Instantiate(applicationType);
                application.Attach(context);
                context.Application = application;
                Guard(application.GetType().Name + ".OnCreate", application.OnCreate);
            });
            var intent = new Intent(Intent.ActionMain).AddCategory(Intent.CategoryLauncher).SetComponent(new ComponentName(context, launcher));
            if (launchData != null) intent.SetData(Android.Net.Uri.Parse(launchData));
            context.StartActivity(intent);
        }

        // The package's manifest, which the assembly with the resources carries: the version name it gives, and the
        // application's label (the launcher and notifications show it), unless its [Application] gives one.
        static void ReadManifest(Assembly resources, Type applicationType, ContextImpl context)
        {
            System.Xml.Linq.XNamespace android = "http://schemas.android.com/apk/res/android";
            System.Xml.Linq.XElement root;
            using (var manifest = resources.GetManifestResourceStream("AndroidManifest.xml"))
                root = manifest == null ? null : System.Xml.Linq.XDocument.Load(manifest).Root;
            context.PackageInfo.VersionName = (string)root?.Attribute(android + "versionName") ?? context.PackageInfo.VersionName;
            var label = applicationType?.GetCustomAttribute<ApplicationAttribute>()?.Label ?? (string)root?.Element("application")?.Attribute(android + "label");
            context.ApplicationInfo.NonLocalizedLabel = label != null && label.StartsWith("@") ? context.GetString(Reference(context, label) ?? 0) : label;
        }

        // The app's assemblies: the given one and those it references (transitively) that build on Mono.Android.
        static List<Assembly> AppAssemblies(Assembly app)
        {
            var found = new List<Assembly> { app };
            for (int i = 0; i < found.Count; i++)
                foreach (var name in found[i].GetReferencedAssemblies())
                {
                    if (found.Any(a => a.GetName().Name == name.Name)) continue;
                    Assembly a;
                    try { a = Assembly.Load(name); } catch { continue; }
                    if (a.GetReferencedAssemblies().Any(r => r.Name == "Mono.Android")) found.Add(a);
                }
            return found;
        }

        static IEnumerable<Type> Types(Assembly a)
        {
            try { return a.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }

        // Creates a component as Xamarin does: the parameterless constructor, else (IntPtr, JniHandleOwnership).
        internal static object Instantiate(Type type)
        {
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            var ctor = type.GetConstructor(all, null, Type.EmptyTypes, null);
            try
            {
                if (ctor != null) return ctor.Invoke(null);
                ctor = type.GetConstructor(all, null, new[] { typeof(IntPtr), typeof(JniHandleOwnership) }, null)
                    ?? throw new MissingMethodException(type.FullName + " has no constructor Android can call");
                return ctor.Invoke(new object[] { IntPtr.Zero, JniHandleOwnership.DoNotTransfer });
            }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
        }

        // ---- intent resolution ----

        internal static Type ResolveComponent(Intent intent, Type kind)
        {
            var component = intent?.Component;
            if (component == null) return null;
            if (component.Type != null) return kind.IsAssignableFrom(component.Type) && !component.Type.IsAbstract ? component.Type : null;
            string cls = component.ClassName ?? "";
            if (cls.StartsWith(".")) cls = component.PackageName + cls;
            // Android compares class names exactly and within the named package. Here the class is
            // matched ignoring case, and the package is used only to expand a leading dot.
            return appTypes.FirstOrDefault(t => kind.IsAssignableFrom(t) && (string.Equals(t.FullName, cls, StringComparison.OrdinalIgnoreCase) || ComponentNameOf(t) == cls));
        }

        static string ComponentNameOf(Type t) =>
            t.GetCustomAttribute<ActivityAttribute>()?.Name ?? t.GetCustomAttribute<ServiceAttribute>()?.Name ?? t.GetCustomAttribute<BroadcastReceiverAttribute>()?.Name;

        // The app's activity an intent starts: the one it names, or one whose [IntentFilter] takes it; null when
        // it is for another app.
        internal static Type ResolveActivity(Intent intent)
        {
            if (intent.Component != null) return ResolveComponent(intent, typeof(Activity));
            if (intent.Package != null && intent.Package != ContextImpl.Default.PackageName) return null;
            return appTypes.FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => Matches(f, intent)));
        }

        static string[] Values(string one, string[] many) => (many ?? new string[0]).Concat(one == null ? new string[0] : new[] { one }).ToArray();

        static bool Matches(IntentFilterAttribute f, Intent i)
        {
            var categories = f.Categories ?? new string[0];
            if (i.Action == null || !f.Actions.Contains(i.Action) || !categories.Contains(Intent.CategoryDefault)) return false;
            if (i.Categories != null && i.Categories.Any(c => !categories.Contains(c))) return false;
            var schemes = Values(f.DataScheme, f.DataSchemes);
            var hosts = Values(f.DataHost, f.DataHosts);
            var types = Values(f.DataMimeType, f.DataMimeTypes);
            if (i.Data != null ? !schemes.Contains(i.Data.Scheme) || hosts.Length > 0 && !hosts.Contains(i.Data.Host) : schemes.Length > 0) return false;
            return i.Type != null ? types.Any(t => t == "*/*" || t == i.Type || t.EndsWith("/*") && i.Type.StartsWith(t.Substring(0, t.Length - 1))) : types.Length == 0;
        }

        // An intent for another app: one line, and kept; one started for a result waits for that app's answer.
        internal static void External(Intent intent, Activity caller = null, int requestCode = -1)
        {
            lock (external) { external.Add(new Intent(intent)); if (caller != null) waiting = (caller, requestCode); }
            Console.WriteLine("Intent: " + Describe(intent));
        }

        // The other app (e.g. the gallery) answers the intent last started for a result: the caller gets
        // OnActivityResult, as when that app finishes. False when no intent waits.
        public static bool Answer(Result resultCode, Intent data) => Run(() =>
        {
            (Activity Caller, int RequestCode)? answered;
            lock (external) { answered = waiting; waiting = null; }
            var record = answered == null ? null : Live().FirstOrDefault(r => r.Activity == answered.Value.Caller);
            if (record == null) return false;
            record.Results.Add(() => record.Activity.PerformActivityResult(answered.Value.RequestCode, resultCode, data));
            RequestPump();
            return true;
        });

        static string Describe(Intent i)
        {
            var parts = new List<string> { i.Action ?? "(no action)" };
            if (i.Data != null) parts.Add(i.Data.ToString());
            if (i.Type != null) parts.Add("type=" + i.Type);
            if (i.Component != null) parts.Add("component=" + i.Component.FlattenToString());
            var extras = i.Extras;
            if (extras != null)
                foreach (var key in extras.KeySet())
                {
                    var v = extras.GetRaw(key);
                    parts.Add(key + "=" + (v is Intent inner ? "{" + Describe(inner) + "}" : v is System.Collections.IEnumerable e && !(v is string) ? "[" + string.Join(", ", e.Cast<object>()) + "]" : v?.ToString()));
                }
            return string.Join(" ", parts);
        }

        // ---- activities ----

        // Has the queued starts, finishes and service starts carried out on the UI thread, after the current message.
        internal static void RequestPump()
        {
            if (Interlocked.Exchange(ref pumpPosted, 1) == 0)
                new Handler(Looper.MainLooper).Post(Pump);
        }

        static void Pump()
        {
            Interlocked.Exchange(ref pumpPosted, 0);
            while (true)
            {
                ActivityStart start;
                lock (ContextImpl.ActivityStarts)
                {
                    if (ContextImpl.ActivityStarts.Count == 0) break;
                    start = ContextImpl.ActivityStarts[0];
                    ContextImpl.ActivityStarts.RemoveAt(0);
                }
                Guard("Starting " + start.Intent, () => Apply(start));
                Settle();
            }
            Settle();
            while (true)
            {
                Intent service;
                lock (ContextImpl.ServiceStarts)
                {
                    if (ContextImpl.ServiceStarts.Count == 0) break;
                    service = ContextImpl.ServiceStarts[0];
                    ContextImpl.ServiceStarts.RemoveAt(0);
                }
                RunService(service);
            }
        }

        static List<Record> Live() { lock (sync) return stack.Where(r => !r.Finishing && r.State != State.Destroyed).ToList(); }

        static void MarkFinishing(Record r)
        {
            if (r.Activity != null) r.Activity.IsFinishing = true; else r.FinishingNew = true;
        }

        // Places one start on the stack: a new record, or an existing one brought forward (launch mode, flags).
        static void Apply(ActivityStart start)
        {
            var intent = start.Intent;
            var type = intent.Component.Type ?? ResolveActivity(intent);
            var flags = intent.Flags;
            var mode = type.GetCustomAttribute<ActivityAttribute>()?.LaunchMode ?? LaunchMode.Multiple;
            var live = Live();
            if ((flags & ActivityFlags.NewTask) != 0 && (flags & ActivityFlags.ClearTask) != 0)
                live.ForEach(MarkFinishing);
            else
            {
                Record existing = null;
                if (mode == LaunchMode.SingleTask || mode == LaunchMode.SingleInstance || (flags & ActivityFlags.ClearTop) != 0)
                    existing = live.LastOrDefault(r => r.Type == type);
                else if (((flags & ActivityFlags.SingleTop) != 0 || mode == LaunchMode.SingleTop) && live.LastOrDefault()?.Type == type)
                    existing = live.Last();
                if (existing != null)
                {
                    // With only one stack, a singleInstance activity, which Android keeps alone in
                    // its own task, is here just moved to the top above the others.
                    if (mode == LaunchMode.SingleInstance && (flags & ActivityFlags.ClearTop) == 0)
                        lock (sync) { stack.Remove(existing); stack.Add(existing); }
                    else
                        live.Skip(live.IndexOf(existing) + 1).ToList().ForEach(MarkFinishing);
                    if (mode != LaunchMode.Multiple || (flags & ActivityFlags.SingleTop) != 0 || (flags & ActivityFlags.ClearTop) == 0)
                    {
                        existing.NewIntents.Add(intent);
                        return;
                    }
                    MarkFinishing(existing);
                }
            }
            var caller = start.RequestCode >= 0 ? start.Source as Activity : null;
            lock (sync) stack.Add(new Record { Type = type, Intent = intent, Caller = caller, RequestCode = caller == null ? -1 : start.RequestCode });
        }

        // Brings every activity to the state the stack asks for: the top one resumed, the others paused and
        // stopped, the finishing ones destroyed and removed — in Android's order.
        static void Settle()
        {
            for (int round = 0; round < 100; round++)
            {
                List<Record> all;
                lock (sync) all = stack.ToList();
                foreach (var r in all.Where(r => r.Finishing && !r.ResultSent))
                {
                    r.ResultSent = true;
                    var caller = r.Caller == null ? null : all.FirstOrDefault(c => c.Activity == r.Caller && !c.Finishing);
                    if (caller != null && r.Activity != null)
                    {
                        var (code, result, data) = (r.RequestCode, r.Activity.ResultCode, r.Activity.ResultData);
                        caller.Results.Add(() => caller.Activity.PerformActivityResult(code, result, data));
                    }
                }
                var top = all.LastOrDefault(r => !r.Finishing);
                foreach (var r in all.Where(r => r != top && r.State == State.Resumed)) Pause(r);
                if (top != null)
                {
                    if (top.State == State.Resumed && (top.NewIntents.Count > 0 || top.Results.Count > 0)) Pause(top);
                    if (top.State == State.New && !Create(top)) continue;
                    foreach (var i in Drain(top.NewIntents)) Call(top, "OnNewIntent", () => top.Activity.PerformNewIntent(i));
                    if (top.State == State.Stopped) { Call(top, "OnRestart", top.Activity.PerformRestart); top.State = State.Created; }
                    // After OnRestart, this also calls OnPostCreate, which Android calls only
                    // after OnCreate.
                    if (top.State == State.Created) { Call(top, "OnStart", top.Activity.PerformStart); Call(top, "OnPostCreate", top.Activity.PerformPostCreate); top.State = State.Started; }
                    foreach (var result in Drain(top.Results)) Call(top, "OnActivityResult", result);
                    if (top.State == State.Started || top.State == State.Paused) { Call(top, "OnResume", top.Activity.PerformResume); top.State = State.Resumed; }
                }
                foreach (var r in all.Where(r => r != top).Reverse())
                {
                    if (r.State == State.Started || r.State == State.Paused) { Call(r, "OnStop", r.Activity.PerformStop); r.State = State.Stopped; }
                    if (r.Finishing) Destroy(r);
                }
                return;
            }
        }

        static List<T> Drain<T>(List<T> list) { var items = list.ToList(); list.Clear(); return items; }

        static void Pause(Record r) { Call(r, "OnPause", r.Activity.PerformPause); r.State = State.Paused; }

        static void Destroy(Record r)
        {
            if (r.Activity != null && r.State != State.Destroyed && r.State != State.New)
            {
                Call(r, "OnDestroy", r.Activity.PerformDestroy);
                r.Activity.IsDestroyed = true;
                // As on Android, the windows of dialogs still shown over a destroyed activity are taken away (leaked).
                lock (Dialog.Shown)
                    foreach (var d in Dialog.Shown.Where(d => OwnerOf(d.Context) == r.Activity).ToList())
                    {
                        Log.Error("Host", r.Type.Name + " has leaked window of " + d.GetType().Name);
                        Dialog.Shown.Remove(d);
                    }
            }
            r.State = State.Destroyed;
            lock (sync) stack.Remove(r);
        }

        static Activity OwnerOf(Context c)
        {
            for (; c is ContextWrapper w; c = w.BaseContext)
                if (c is Activity a) return a;
            return null;
        }

        static void Call(Record r, string step, Action action) => Guard(r.Type.Name + "." + step, action);

        // Creates the activity and runs OnCreate; false when it finished (or failed) there and was removed.
        static bool Create(Record r)
        {
            Activity a;
            // An activity that cannot be constructed is logged and removed from the stack, where
            // on Android the app's process would crash.
            try { a = (Activity)Instantiate(r.Type); }
            catch (Exception e) { Log.Error("Host", "Unable to instantiate activity " + r.Type.FullName + ": " + e); Destroy(r); return false; }
            a.Attach(ContextImpl.Default);
            a.Intent = r.Intent;
            if (r.Caller != null) a.CallingActivity = r.Caller.ComponentName;
            var attr = r.Type.GetCustomAttribute<ActivityAttribute>();
            int theme = Reference(a, attr?.Theme) ?? Reference(a, ContextImpl.Default.Application?.GetType().GetCustomAttribute<ApplicationAttribute>()?.Theme) ?? 0;
            if (theme != 0) a.SetTheme(theme);
            if (attr?.Label != null) Guard("Label", () => a.Title = attr.Label.StartsWith("@") ? a.GetString(Reference(a, attr.Label) ?? 0) : attr.Label);
            r.Activity = a;
            r.State = State.Created;
            Call(r, "OnCreate", a.PerformCreate);
            if (!a.IsFinishing) return true;
            Destroy(r);
            return false;
        }

        static int? Reference(Context c, string name)
        {
            if (name == null || !name.StartsWith("@")) return null;
            int id = 0;
            Guard("Resource " + name, () => id = c.Resources.GetIdentifier(name, null, null));
            return id == 0 ? (int?)null : id;
        }

        internal static void FinishActivity(Activity caller, int requestCode)
        {
            lock (sync) foreach (var r in stack.Where(r => r.Caller == caller && r.RequestCode == requestCode).ToList()) MarkFinishing(r);
            RequestPump();
        }

        // The device's back key: the top dialog shown gets it, else the current activity.
        public static void Back() => Run(() =>
        {
            var dialog = Dialogs.LastOrDefault();
            if (dialog != null) Guard(dialog.GetType().Name + ".OnBackPressed", dialog.OnBackPressed);
            else if (CurrentActivity is Activity a) Guard(a.GetType().Name + ".OnBackPressed", a.OnBackPressed);
        });

        // ---- services ----

        static void RunService(Intent intent)
        {
            var type = intent.Component.Type ?? ResolveComponent(intent, typeof(Service));
            Service service;
            lock (services) services.TryGetValue(type, out service);
            if (service == null)
            {
                try { service = (Service)Instantiate(type); }
                catch (Exception e) { Log.Error("Host", "Unable to create service " + type.FullName + ": " + e); return; }
                service.Attach(ContextImpl.Default);
                lock (services) services[type] = service;
                Guard(type.Name + ".OnCreate", service.OnCreate);
            }
            // Start ids come from one counter shared by all services, while Android numbers the
            // starts of each service separately. StopSelf still compares only against this
            // service's last id.
            int id = service.LastStartId = Interlocked.Increment(ref startIds);
            // Flags are always 0, and the value OnStartCommand returns is ignored, so its sticky
            // and redelivery modes have no effect here.
            Guard(type.Name + ".OnStartCommand", () => service.OnStartCommand(intent, 0, id));
        }

        internal static void StopSelf(Service service, int startId) => new Handler(Looper.MainLooper).Post(() =>
        {
            lock (services)
            {
                if (!services.TryGetValue(service.GetType(), out var s) || s != service || startId >= 0 && startId != s.LastStartId) return;
                services.Remove(service.GetType());
            }
            Guard(service.GetType().Name + ".OnDestroy", service.OnDestroy);
        });

        internal static bool StopService(Type type)
        {
            Service s;
            lock (services) if (type == null || !services.TryGetValue(type, out s)) return false;
            StopSelf(s, -1);
            return true;
        }

        // ---- alarms ----

        // Sends the PendingIntent of each due alarm (every alarm when all): a broadcast reaches its receiver class,
        // an activity or service is started. Repeating alarms are set again.
        public static int DeliverAlarms(bool all)
        {
            var due = AlarmManager.Instance.TakeDue(all);
            foreach (var alarm in due) Guard("Alarm " + alarm.Operation.Intent, alarm.Operation.Send);
            return due.Count;
        }
    }
}
