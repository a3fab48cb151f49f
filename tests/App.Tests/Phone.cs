using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using Android.App;
using Android.Views;
using Android.Widget;
using JallatiaPlatform.Common;
using Server;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace App.Tests
{
    /// <summary>
    /// The replacement server on a free loopback port with a fresh data folder and the repository's
    /// content (or SOLVOVIA_CONTENT_DIR's), and the app started once per test run beside it as the device starts it, pointed
    /// at it through the settings it reads. The helpers do what a user does: tap a view named by
    /// its id, type into a field, wait for a screen.
    /// </summary>
    static class Phone
    {
        public const string FACEBOOK_ACCOUNT = "facebook-app-tests";
        static readonly string folder = Path.Combine(Path.GetTempPath(), "App.Tests-" + Guid.NewGuid().ToString("N"));
        public static readonly ServerSettings server = new ServerSettings(Loopback("http", "/"), Path.Combine(folder, "server"), Environment.GetEnvironmentVariable("SOLVOVIA_CONTENT_DIR") ?? Path.Combine(RepositoryRoot(), "content"), FACEBOOK_ACCOUNT);
        public static SampleServer sampleServer;
        public static MessagingService messaging;

        static readonly Lazy<bool> started = new Lazy<bool>(() =>
        {
            AppDomain.CurrentDomain.ProcessExit += (sender, args) => Directory.Delete(folder, true);
            PlatformImplementation.InitializeServer(server.dataFolder, Path.Combine(server.dataFolder, "platform.log"));
            sampleServer = SampleServer.Start(server);
            var chatUrl = Loopback("tcp", "");
            messaging = MessagingService.Start(chatUrl, Path.Combine(server.dataFolder, "messaging"), server.contentFolder);
            Environment.SetEnvironmentVariable("SOLVOVIA_SERVER_URL", server.serverUrl);
            Environment.SetEnvironmentVariable("SOLVOVIA_CHAT_URL", chatUrl);
            Environment.SetEnvironmentVariable("SOLVOVIA_DATA_DIR", Path.Combine(folder, "app"));
            Environment.SetEnvironmentVariable("ANDROID_HOST_DATA", Path.Combine(folder, "device"));
            Environment.SetEnvironmentVariable("SOLVOVIA_BRANDING", "Sample");
            Environment.SetEnvironmentVariable("SOLVOVIA_FACEBOOK_TEST_ACCOUNT", FACEBOOK_ACCOUNT);
            Host.Start(typeof(App.SolvoViaApplication).Assembly);
            Host.Run(() => ((Application)Application.Context).RegisterActivityLifecycleCallbacks(new Screens()));
            return true;
        });

        /// <summary>The screens (activities) shown since the start, in order.</summary>
        public static readonly List<string> shown = new List<string>();

        class Screens : Java.Lang.Object, Application.IActivityLifecycleCallbacks
        {
            public void OnActivityResumed(Activity activity) { lock (shown) shown.Add(activity.GetType().Name); }
            public void OnActivityCreated(Activity activity, Android.OS.Bundle savedInstanceState) { }
            public void OnActivityDestroyed(Activity activity) { }
            public void OnActivityPaused(Activity activity) { }
            public void OnActivitySaveInstanceState(Activity activity, Android.OS.Bundle outState) { }
            public void OnActivityStarted(Activity activity) { }
            public void OnActivityStopped(Activity activity) { }
        }

        static string Loopback(string scheme, string path)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return $"{scheme}://127.0.0.1:{port}{path}";
        }

        static string RepositoryRoot([CallerFilePath] string thisFile = "") => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(thisFile), "..", ".."));

        public static void Start() => _ = started.Value;

        /// <summary>Waits, on the UI thread's idle moments, until probe answers something.</summary>
        public static T Until<T>(Func<T> probe, int timeoutMs = 30000) where T : class
        {
            Start();
            var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (true)
            {
                Host.WaitIdle();
                var result = Host.Run(probe);
                if (result != null)
                    return result;
                if (DateTime.UtcNow > deadline)
                    throw new TimeoutException($"Not there within {timeoutMs} ms; the screen: {Host.CurrentActivity?.GetType().Name}\n{Texts()}");
                Thread.Sleep(100);
            }
        }

        public static T On<T>() where T : Activity => Until(() => Host.CurrentActivity as T);

        /// <summary>The visible view with this id name (the app's or the framework's), the top window first.</summary>
        public static View View(string idName) => Until(() => Find(Id(idName)));

        /// <summary>The visible view with this id name now, or null.</summary>
        public static View Shown(string idName) => Host.Run(() => Find(Id(idName)));

        public static void Tap(string idName) => Tap(View(idName));

        /// <summary>A tap goes to the view or its nearest ancestor that takes clicks, once that is enabled.</summary>
        public static void Tap(View view)
        {
            var target = Host.Run(() =>
            {
                var v = view;
                while (!v.Clickable && v.Parent is View parent)
                    v = parent;
                return v.Clickable ? v : view;
            });
            Until(() => target.Enabled ? target : null);
            Host.Run(() => target.PerformClick());
        }

        /// <summary>Taps the main screen's tab (the tab layout's strip holds one view per tab).</summary>
        public static void TapTab(Android.Core.Sources.Models.Tab tab) => Tap(Until(() => TabView(tab)));

        /// <summary>The main screen's tab now, or null (on the UI thread).</summary>
        public static View TabView(Android.Core.Sources.Models.Tab tab) => (Find(Id("tabs")) as ViewGroup)?.GetChildAt(0) is ViewGroup strip ? strip.GetChildAt(tab.Position) : null;

        /// <summary>Taps the item of the list that shows this text.</summary>
        public static void TapItem(string listIdName, string text)
        {
            var list = (AdapterView)View(listIdName);
            var item = Until(() => Visible(list).Skip(1).FirstOrDefault(v => v.Parent == list && Visible(v).OfType<TextView>().Any(t => t.Text == text)));
            Host.Run(() => list.PerformItemClick(item, list.FirstVisiblePosition + list.IndexOfChild(item), 0));
        }

        /// <summary>
        /// Onward to the home screen with the coursebooks from where the app is: past the welcome
        /// screens, the registration (skipped, or closed when opened from the settings), the language
        /// choice (German) and the buttons named in alsoTap.
        /// </summary>
        public static void Onward(params string[] alsoTap)
        {
            while (Until(() => Shown("listViewBooks") ?? Shown("btn_go_home") ?? Shown("tutorial_start_btn")
                               ?? Shown("skip_registration_button") ?? Shown("lang_list") ?? alsoTap.Select(Shown).FirstOrDefault(v => v != null)
                               ?? (Host.CurrentActivity is Android.Core.Sources.Screens.Registration.RegistrationActivity ? Shown("close_button") : null)
                               ?? (Host.CurrentActivity is Android.Core.Sources.MainActivity ? TabView(Android.Core.Sources.Models.Tab.HOME_SCREEN) : null)) is var next
                   && next.Id != Id("listViewBooks"))
            {
                if (next.Id == Id("lang_list"))
                {
                    TapItem("lang_list", "German");
                    next = View("button_ok");
                }
                Tap(next);
            }
        }

        public static void Type(string idName, string text)
        {
            var field = (EditText)View(idName);
            Host.Run(() =>
            {
                field.RequestFocus();
                field.Text = text;
            });
        }

        /// <summary>The view and all its descendants, shown or not.</summary>
        public static IEnumerable<View> All(View view) => new[] {view}.Concat(view is ViewGroup g ? Enumerable.Range(0, g.ChildCount).SelectMany(i => All(g.GetChildAt(i))) : new View[0]);

        /// <summary>The popup windows shown now (tooltips, popup lists).</summary>
        public static List<PopupWindow> Popups() => Host.Run(() => ((List<PopupWindow>)typeof(PopupWindow).GetField("Showing", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).ToList());

        /// <summary>Taps the row of the shown popup list that reads text (the row itself when it takes clicks, else as the list's item).</summary>
        public static void TapPopupItem(string text)
        {
            var row = Until(() => Popups().SelectMany(p => All(p.ContentView)).OfType<TextView>().FirstOrDefault(t => t.Text == text));
            Host.Run(() =>
            {
                View item = row;
                while (!item.Clickable && !(item.Parent is AdapterView))
                    item = (View)item.Parent;
                if (item.Clickable)
                    item.PerformClick();
                else
                    ((AdapterView)item.Parent).PerformItemClick(item, ((AdapterView)item.Parent).GetPositionForView(item), 0);
            });
        }

        /// <summary>The texts on screen, top window first.</summary>
        public static string Texts() => Host.Run(() => string.Join("\n", Windows().SelectMany(Visible).OfType<TextView>().Select(t => t.Text).Where(t => !string.IsNullOrEmpty(t))));

        public static string ServerLog() => File.ReadAllText(Path.Combine(server.dataFolder, "server.log"));

        /// <summary>The server's accounts, as it keeps them.</summary>
        public static List<ServerUser> ServerUsers() => SolvoVia.Common.Json.Deserialize<List<ServerUser>>(File.ReadAllText(Path.Combine(server.dataFolder, "users.json")));

        static int Id(string name) => (int)(typeof(Android.Core.Resource.Id).GetField(name) ?? typeof(Android.Resource.Id).GetField(name)).GetValue(null);

        static View Find(int id) => Windows().Select(w => Visible(w).FirstOrDefault(v => v.Id == id)).FirstOrDefault(v => v != null);

        static IEnumerable<View> Windows() => Host.Dialogs.Reverse().Select(d => d.Window.DecorView)
            .Concat(new[] {Host.CurrentActivity?.Window.DecorView}.Where(v => v != null));

        static IEnumerable<View> Visible(View view)
        {
            if (view.Visibility != ViewStates.Visible)
                yield break;
            yield return view;
            if (view is ViewGroup group)
                for (int i = 0; i < group.ChildCount; i++)
                    foreach (var child in Visible(group.GetChildAt(i)))
                        yield return child;
        }
    }
}
