/*
 * Holds application-wide setup for an Android app in a lazily created singleton. SetUp runs first:
 * it stores the license key, crash-reporting app id and context, registers
 * ActivityLifecycleCallbacks when the context is the Application, and starts AppCenter and
 * Firebase Analytics. It also sets the branding target that Initialize later reads through
 * Application.Current.GetTarget. Initialize runs the platform initialization, picks the tab set
 * and applies any pending discount mode or voucher code. Failures are kept in
 * InitializationException rather than thrown, and activities call
 * CheckAndHandleInitializationExceptionIfExist to report them and close. AppVersionController
 * reads Main.Instance.Context when its static fields are built, so it needs SetUp to have run.
 */
using Android.App;
using Android.Content;
using Android.Widget;
using Firebase.Analytics;
using Android.Core.Sources.Tutorial;
using Android.Core.Sources.Utils;
using Android.Core.Sources.Models;
using Android.Core.Sources.Widgets;
using Mobile.Core.ViewModel.Home;
using Bolts;
using JallatiaPlatform.Common;
using MobileBackend.UserData;
using Plugin.InAppBilling;
using Android.Support.V4.App;
using static Mobile.Tools.Localized;
using Mobile.Tools;
using Mobile.Intro;
using System;
using System.Threading.Tasks;
using System.Timers;
using SolvoVia.Configuration;
using System.Collections.Generic;
using MobileBackend.Common;
using Android.Views;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Distribute;

namespace Android.Core.Sources
{
    public sealed class Main
    {
        /// <summary>
        /// Activity type to launch as the main screen. The setter accepts only strict subclasses of
        /// MainActivity, so assigning typeof(MainActivity) itself throws ArgumentException even
        /// though that type is the default value.
        /// </summary>
        public System.Type MainActivityType
        {
            get
            {
                return mMainActivityType;
            }
            set
            {
                if (value.IsSubclassOf(typeof(MainActivity)))
                    mMainActivityType = value;
                else throw new ArgumentException("Type must be derived from MainActivity class");
            }
        }
        private System.Type mMainActivityType = typeof(MainActivity);
        /// <summary>
        /// Unlike MainActivityType, this setter accepts TutorialAct itself as well as its
        /// subclasses; any other type throws ArgumentException.
        /// </summary>
        public System.Type TutorialActivityType
        {
            get
            {
                return mTutorialActivityType;
            }
            set
            {
                if (value.IsSubclassOf(typeof(TutorialAct)) || value == typeof(TutorialAct))
                {
                    mTutorialActivityType = value;
                }
                else throw new ArgumentException("Type must be derived from TutorialAct class");
            }
        }

        private System.Type mTutorialActivityType = typeof(TutorialAct);
        private Main()
        {
        }

        /// <summary>
        /// Lazy&lt;T&gt; in its default mode builds the single instance thread-safely on the first
        /// read of Instance, and the private constructor keeps other code from creating more.
        /// </summary>
        private static readonly Lazy<Main> lazy = new Lazy<Main>(() => new Main());

        public bool ShowWelcomeScreen;
        public static Main Instance { get { return lazy.Value; } }

        public const string DISCOUNT_MODE_KEY = "mode";
        public const string VOUCHER_CODE_KEY = "code";
        public const string USER_CODE_KEY = "user";
        public static bool ResourceAreBeingDownloaded = false;

        public static string TwoLetterIsoRegionName = "";
        public string VoucherCode;
        public string DiscountMode;

        public MobileBackend.UserData.Unit PendingUnit { get; set; }
        public BookViewModel PendingPracticeBook { get; set; }
        public bool NavigateHome { get; set; }
        public static bool ShouldReloginLater;
        public static string HOCKEYAPP_APPID { get; private set; }
        public static string GOOGLE_LICENSE_KEY { get; private set; }
        /// <summary>
        /// Nothing is cached here: each read asks PlatformImplementation, so the value reflects the
        /// platform state at that moment.
        /// </summary>
        public bool IsInitialized
        {
            get
            {
                return PlatformImplementation.IsInitialized();
            }
        }

        /// <summary>
        /// Set by Initialize from the platform error callback or from its catch block, and read by
        /// CheckAndHandleInitializationExceptionIfExist; null means no failure is pending.
        /// </summary>
        public Exception InitializationException { get; set; }
        public Context Context { get; private set; }

        public FirebaseAnalytics FirebaseAnalytics { get; private set; }

        static Bolts.AppLinks appLinks;

        /// <summary>
        /// Stores the last seen app version and server version as strings in private shared
        /// preferences named after the package. Both getters return an empty string until a value
        /// has been saved.
        /// </summary>
        public class AppVersionController
        {
            /// <summary>
            /// These static initializers read Main.Instance.Context, so this class must not be used
            /// before SetUp has assigned the context; a null Context makes the type initializer
            /// throw.
            /// </summary>
            private static readonly String Domain = Main.Instance.Context.PackageName;
            /// <summary>
            /// Keys are prefixed with the package name; a package a.b gives the keys
            /// a.b.version_resource_code and a.b.server_version.
            /// </summary>
            private static readonly string VersCode = Domain + ".version_resource_code";
            private static readonly string ServerVersCode = Domain + ".server_version";

            private ISharedPreferences SharedPrefs
            {
                get
                {
                    return Main.Instance.Context.GetSharedPreferences(Domain, Android.Content.FileCreationMode.Private);
                }
            }

            public void SaveCurrentVersion(string version)
            {
                // Commit writes synchronously before returning, so a read of SavedAppVersion right
                // afterwards sees the new value.
                SharedPrefs.Edit().PutString(VersCode, version).Commit();
            }

            public string SavedAppVersion
            {
                get { return SharedPrefs.GetString(VersCode, ""); }
            }

            public string SavedServerVersion
            {
                get { return SharedPrefs.GetString(ServerVersCode, ""); }
            }

            public void SaveCurrentServerVersion(string version)
            {
                SharedPrefs.Edit().PutString(ServerVersCode, version).Commit();
            }
        }

        /// <summary>
        /// Must run before Initialize and before anything reads Context. It assigns the static keys
        /// and the context that later code depends on.
        /// </summary>
        public void SetUp(string googleLicenseKey, string hockeyAppID, string branding, Context context)
        {
            GOOGLE_LICENSE_KEY = googleLicenseKey;
            HOCKEYAPP_APPID = hockeyAppID;
            Context = context;

            // Lifecycle callbacks can only be registered on the Application object. With any other
            // context no callbacks are registered, so IsVisible stays false and IsAppVisible does
            // not complete.
            if (Context is Android.App.Application a)
            {
                a.RegisterActivityLifecycleCallbacks(new ActivityLifecycleCallbacks());
            }

            BreadcrumbsCollector.InitInstance(20);
            BreadcrumbsCollector.GetInstance().LeaveBreadcrumb(BreadcrumbsCollector.BreadcrumbAction.Event,
                                                                        "Application creating ....");

            FontsUtil.initializeTypefaces(Context.ApplicationContext);
            InitHockeyCrashManager();
            // Sets the branding target that the Initialize callback returns through
            // Application.Current.GetTarget, so this call has to happen before Initialize.
            Mobile.Tools.Application.Current.InitTarget(PublisherBranding.Get(branding));

            BreadcrumbsCollector.GetInstance().LeaveBreadcrumb(BreadcrumbsCollector.BreadcrumbAction.Event,
                                                                       "Application created!");
            FirebaseAnalytics = FirebaseAnalytics.GetInstance(context);

            appLinks = new AppLinks();
        }

        void InitHockeyCrashManager()
        {
            AppCenter.Start(HOCKEYAPP_APPID, typeof(Analytics), typeof(Crashes), typeof(Distribute));
        }

        /// <summary>
        /// When an initialization failure is stored, this shows a short error toast, sends the
        /// exception to AppCenter Crashes, logs the collected breadcrumbs, finishes the given
        /// activity and returns true. With no stored failure it does nothing and returns false. The
        /// exception is not cleared here, so each activity that checks it is closed until a later
        /// Initialize clears it.
        /// </summary>
        public bool CheckAndHandleInitializationExceptionIfExist(Activity a)
        {
            if (InitializationException != null)
            {
                Toast.MakeText(a, Mobile.Tools.Localized.Common.Error.SomethingWrong, ToastLength.Short).Show();

                var dict = new Dictionary<string, string>();
                // One property is sent with the error. Its key joins the exception type name and
                // message; its value joins the stack trace with the inner exception text, and the
                // null-conditional leaves that part empty when there is no inner exception.
                dict.Add((InitializationException.GetType())?.ToString() + " : " + @InitializationException.Message,
                                           InitializationException.StackTrace + (InitializationException.InnerException)?.ToString());

                Crashes.TrackError(InitializationException, dict);

                var log = Android.Util.Log.Debug("HandleRaisedException",BreadcrumbsCollector.GetInstance().GetBreadcrumbs());
                a.Finish();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs Initialize only when the platform is not initialized yet. No error callback is
        /// passed, so any failure ends up only in InitializationException.
        /// </summary>
        public static async Task InitializeIfNeeded()
        {
            var main = Instance;
            if (!main.IsInitialized)
            {
                await main.Initialize(null).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Does not throw. Errors reported through the platform callback and exceptions caught
        /// below are both stored in InitializationException and logged. onError is called only for
        /// errors reported through the platform callback, not for exceptions in the catch block.
        /// </summary>
        public async Task Initialize(Action<Exception> onError)
        {
            try
            {
                Android.Util.Log.Debug("MainApp", "## PlatformImplementation.Initialize....");

                BreadcrumbsCollector.GetInstance()
                        .LeaveBreadcrumb(BreadcrumbsCollector.BreadcrumbAction.Event, "PlatformImplementation.Initialize ....");
                // The first delegate supplies the branding target set in SetUp. The second one
                // stores each reported error, logs it and forwards it to onError; the handler
                // itself does not throw.
                await PlatformImplementation.Initialize(() =>
                {
                    return Mobile.Tools.Application.Current.GetTarget;
                }, (exception) =>
                {
                    InitializationException = exception;
                    Console.WriteLine(exception.Message + " : " + exception.StackTrace);
                    Android.Util.Log.Error("Initializer ", exception.ToString());
                    if (onError != null)
                    {
                        onError(exception);
                    }
                    return;
                }).ConfigureAwait(false);
                BreadcrumbsCollector.GetInstance()
                                    .LeaveBreadcrumb(BreadcrumbsCollector.BreadcrumbAction.Event, "PlatformImplementation.Initialized!");
                // The chat tab is included only when chat is enabled in preferences. Otherwise the
                // other five tabs are set up in the same order without it.
                if (Mobile.Tools.Preferences.IsChatEnabled())
                {
                    Tab.SetupTabs(Tab.HOME_SCREEN, Tab.DICTIONARY, Tab.STATISTICS, Tab.CHAT, Tab.SETTINGS, Tab.CONTENT);
                }
                else
                {
                    Tab.SetupTabs(Tab.HOME_SCREEN, Tab.DICTIONARY, Tab.STATISTICS, Tab.SETTINGS, Tab.CONTENT);
                }
                Android.Util.Log.Debug("MainApp", "## PlatformImplementation.Initialized!");
                await SetDiscountIfNeeded().ConfigureAwait(false);
                // Cleared only after a full run that left the platform initialised: an error the
                // handler set for a download that was retried goes, a failure stays.
                if (IsInitialized)
                {
                    InitializationException = null;
                }
            }
            catch (Exception ex)
            {
                // Any exception from initialization, tab setup or discount application lands here
                // and overwrites whatever the platform callback stored.
                InitializationException = ex;
                Console.WriteLine(ex.Message + " : " + ex.StackTrace);
                Android.Util.Log.Error("Initializer", ex.ToString());
            }
        }

        /// <summary>
        /// Each step runs only when its field is non-null. The discount mode is applied first and
        /// the voucher code second, each awaited in turn.
        /// </summary>
        public async Task SetDiscountIfNeeded()
        {
            if (DiscountMode != null)
            {
                await ApplicationSharedData.SetDiscountMode(DiscountMode);
            }
            if (VoucherCode != null)
            {
                await UserProfile.ApplyFirebaseVoucherCode(VoucherCode);
            }
        }

        /// <summary>
        /// Returns null without logging in unless token login is needed and a relogin was flagged.
        /// The flag is cleared before the login call, so one flag gives at most one retry.
        /// </summary>
        public async Task<Error> RetryLoginViaToken()
        {
            if (!FirebaseLoginManager.TokenLoginNeeded || !Main.ShouldReloginLater)
                return null;
            Main.ShouldReloginLater = false;
            return await LoginViaToken();
        }

        public async Task<Error> LoginViaToken()
        {
            var result = await FirebaseLoginManager.LoginViaToken();
            // ShowHome is set once the login call finishes, whether it returned an error or not.
            MainActivity.ShowHome = true;
            return result;
        }

        /// <summary>
        /// The returned task completes only from the OK button handler. The dialog cannot be
        /// cancelled with back or by touching outside it, so pressing OK is the only way it closes.
        /// </summary>
        public Task ShowErrorDialog(Activity activity, Error error)
        {
            var tcs = new TaskCompletionSource<bool>();

            var alert = new CustomFontDialog(activity);
            alert.SetDialogTitle(Mobile.Tools.Localized.Common.Alert.Error);
            alert.SetDialogMessage(error.Message);
            alert.SetNegativeButton(Mobile.Tools.Localized.Common.Button.Ok, (a, b) =>
            {
                tcs.SetResult(true);
            });
            alert.SetCancelable(false);
            alert.SetCanceledOnTouchOutside(false);

            // Android does not allow showing a dialog on a finishing or destroyed activity, so the
            // show step is skipped in that case.
            if (!activity.IsFinishing && !activity.IsDestroyed)
            {
                alert.Show();
            }

            return tcs.Task;
        }

        public void SetupApplicationColors(AbstractCustomColors colors)
        {
            Mobile.Tools.Application.Current.InitColors(colors);
        }
    }

    /// <summary>
    /// Counts started activities minus stopped ones to tell whether any activity of the app is on
    /// screen, and mirrors the result into a waitable flag. For example, A started gives 1, B
    /// started gives 2 and A stopped gives 1, so the app is still visible; B stopped gives 0 and
    /// the app is marked hidden. The count is static, so the one registration made in SetUp serves
    /// every caller.
    /// </summary>
    public class ActivityLifecycleCallbacks : Java.Lang.Object, Android.App.Application.IActivityLifecycleCallbacks
    {
        private static readonly SolvoVia.Common.WaitableValue<bool> AppIsVisible = new SolvoVia.Common.WaitableValue<bool>(false);

        static int visibleActivityCount = 0;

        /// <summary>
        /// Awaits AppIsVisible.Condition with a predicate that holds when the flag is true, so
        /// callers can wait until an activity of the app has started.
        /// </summary>
        public static async Task IsAppVisible()
        {
            await AppIsVisible.Condition(x => x.Equals(true));
        }

        #region IActivityLifecycleCallbacks Members

        public static bool IsVisible()
        {
            return visibleActivityCount > 0;
        }

        public void OnActivityCreated(Activity activity, Android.OS.Bundle savedInstanceState)
        {
        }

        public virtual void OnActivityDestroyed(Activity activity)
        {
        }

        public virtual void OnActivityPaused(Activity activity)
        {
        }

        public virtual void OnActivityResumed(Activity activity)
        {
        }

        public virtual void OnActivitySaveInstanceState(Activity activity,
            Android.OS.Bundle outState)
        {
        }

        /// <summary>
        /// The flag is set to true only when the count is above zero after the increment;
        /// OnActivityStopped sets it back to false once the count drops to zero or below.
        /// </summary>
        public virtual void OnActivityStarted(Activity activity)
        {
            ++visibleActivityCount;
            if (IsVisible())
            {
                AppIsVisible.Update(x => true);
            }
        }

        public virtual void OnActivityStopped(Activity activity)
        {
            --visibleActivityCount;
            if (!IsVisible())
            {
                AppIsVisible.Update(x => false);
            }
        }

        #endregion

    }
}
