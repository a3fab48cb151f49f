/*
 * Walks purchases, vouchers, the reminder alarm and the home messages through the UI.
 * PurchaseTests.Home is the shared reset that every UI test calls first. Home starts the app and
 * waits out the splash screen. It then backs out of whatever is open, finishes the tutorial on a
 * first run by choosing German, and clears dialogs and fragment back stack entries before
 * selecting the home tab. Tests that shift the app's clock with SystemDate reset it in a finally
 * block so later tests see the real date. Others compare what the app shows with files in the
 * server's data and content folders.
 */
using System;
using System.Linq;
using Android.App;
using Android.Core.Sources;
using SolvoVia.Common;
using Xunit;
using Xunit.Abstractions;

namespace App.Tests
{
    /// <summary>Purchases, vouchers and reminders, walked as a user does.</summary>
    public class PurchaseTests
    {
        readonly ITestOutputHelper output;
        public PurchaseTests(ITestOutputHelper output) { this.output = output; }

        /// <summary>
        /// Logs the current activity and the visible texts under a step name, so a run can be
        /// followed in the test output.
        /// </summary>
        void Show(string step) => output.WriteLine($"== {step}: {Host.CurrentActivity?.GetType().Name}\n{Phone.Texts()}");

        /// <summary>Brings the app to the home tab from the first run or from wherever the last test left it.</summary>
        internal static void Home()
        {
            Phone.Start();
            // Waits until some activity other than the splash screen is in front; a null activity
            // also keeps the wait going.
            Phone.Until(() => Host.CurrentActivity is Android.Core.Sources.Screens.Splash.SplashScreenActivity ? null : Host.CurrentActivity);
            // Presses back at most ten times. The loop stops earlier at the main or tutorial
            // activity, or when WaitIdle returns false.
            for (int i = 0; i < 10 && Host.WaitIdle() && !(Host.CurrentActivity is MainActivity || Host.CurrentActivity is Android.Core.Sources.Tutorial.TutorialAct); i++)
                Host.Back();
            // The cast to object lets the two activity types share one null-coalescing expression;
            // only the tutorial activity takes the first-run path.
            if (Phone.Until(() => (object)(Host.CurrentActivity as MainActivity) ?? Host.CurrentActivity as Android.Core.Sources.Tutorial.TutorialAct) is Android.Core.Sources.Tutorial.TutorialAct)
            {
                Phone.Tap("tutorial_start_btn");
                Phone.TapItem("lang_list", "German");
                Phone.Tap("button_ok");
            }
            Phone.On<MainActivity>();
            // Each back press is followed by WaitIdle, so the dialog count and then the back stack
            // are read after the screen has settled.
            while (Host.Dialogs.Count > 0) { Host.Back(); Host.WaitIdle(); }
            // The extension gives 0 for activities that are not support fragment activities, which
            // ends this loop.
            while (Host.Run(() => Host.CurrentActivity.SupportFragmentManagerBackStack()) > 0) { Host.Back(); Host.WaitIdle(); }
            Phone.TapTab(Android.Core.Sources.Models.Tab.HOME_SCREEN);
            Phone.View("listViewBooks");
        }

        [Fact]
        public void TrialOverLocksTheCoursebookAndAPurchaseEndsUnpaid()
        {
            Home();
            // Waits until the book list has at least two rows, then taps the second one.
            Phone.Tap(Phone.Until(() => Host.CurrentActivity.FindViewById(Android.Core.Resource.Id.listViewBooks) is Android.Support.V7.Widget.RecyclerView list && list.ChildCount > 1 ? list.GetChildAt(1) : null));
            Phone.View("units_list");
            Show("book 2 in the trial");
            Assert.DoesNotContain("Coursebook locked", Phone.Texts());
            Host.Back();
            // Eight days ahead, book 2 is expected to be locked. The finally block restores the
            // real date even if an assertion fails.
            SystemDate.SetCurrentDate(DateTime.Now.AddDays(8));
            try
            {
                Phone.Tap(Phone.Until(() => Host.CurrentActivity.FindViewById(Android.Core.Resource.Id.listViewBooks) is Android.Support.V7.Widget.RecyclerView list && list.ChildCount > 1 ? list.GetChildAt(1) : null));
                Phone.View("units_list");
                Show("book 2 after the trial");
                Assert.Contains("Coursebook locked", Phone.Texts());
                Phone.Tap("banner_button");
                var plans = (Android.Views.ViewGroup)Phone.View("old_trial_subscriptions_container");
                // Waits for more than one plan to be listed before tapping the first.
                Phone.Until(() => plans.ChildCount > 1 ? plans : null);
                Show("purchase screen");
                Phone.Tap(Host.Run(() => plans.GetChildAt(0)));
                Host.WaitIdle();
                Show("after buying");
                // The purchase is never completed, so the profile still has no active in-app
                // purchase and the coursebook stays locked.
                Assert.Empty(((SolvoVia.UserData.UserProfileData)MobileBackend.UserData.UserProfile.Retrieve()).GetActiveInAppPurchases());
                Host.Back();
                Assert.Contains("Coursebook locked", Phone.Texts());
            }
            finally
            {
                SystemDate.ResetCurrentDate();
            }
        }
    }

    public class VoucherAndReminderTests
    {
        readonly ITestOutputHelper output;
        public VoucherAndReminderTests(ITestOutputHelper output) { this.output = output; }

        /// <summary>A voucher link opens the app, which redeems the code on the user's account; the server refuses it and nothing is unlocked.</summary>
        [Fact]
        public void AVoucherLinkRedeemsItsCodeOnTheServer()
        {
            PurchaseTests.Home();
            // Sends a voucher link to the splash activity, the way a tapped link would start the
            // app.
            Host.Run(() => Host.CurrentActivity.StartActivity(new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse("https://deeplinks-a.example/?code=SUMMER-2026"),
                Host.CurrentActivity, typeof(Android.Core.Sources.Screens.Splash.SplashScreenActivity))));
            Phone.On<MainActivity>();

            var user = MobileBackend.UserData.UserProfile.Retrieve();
            // The refusal is read from the server's log, matched on the code and the user's id.
            Phone.Until(() => Phone.ServerLog().Contains($"Voucher SUMMER-2026 of {user.registrationData.userId} refused") ? "" : null);
            Assert.Empty(((SolvoVia.UserData.UserProfileData)user).GetActiveInAppPurchases());
        }

        [Fact]
        public void TheDailyAlarmPostsTheServersReminder()
        {
            PurchaseTests.Home();
            // DeliverAlarms must deliver at least one alarm before a reminder can be posted.
            Assert.True(Host.DeliverAlarms(true) > 0);
            var manager = (NotificationManager)Application.Context.GetSystemService(Android.Content.Context.NotificationService);
            // Waits for the text of the first active notification.
            var posted = Phone.Until(() => manager.ActiveNotifications.Values.Select(n => n.Extras.GetString(Notification.ExtraText)).FirstOrDefault());
            output.WriteLine(posted);
            // Each non-blank line is a JSON object. Its template is escaped, each escaped
            // placeholder such as {$first_name} becomes .*, and the result is anchored at both
            // ends. So "Hello {$first_name}" matches any posted text that starts with "Hello ".
            var templates = System.IO.File.ReadAllLines(System.IO.Path.Combine(Phone.server.contentFolder, "Notifications.data")).Where(l => l.Trim() != "")
                .Select(l => "^" + System.Text.RegularExpressions.Regex.Replace(System.Text.RegularExpressions.Regex.Escape((string)Newtonsoft.Json.Linq.JObject.Parse(l)["template"]), @"\\\{\\\$[a-z_]+}", ".*") + "$");
            Assert.Contains(templates, t => System.Text.RegularExpressions.Regex.IsMatch(posted, t));
        }
    }

    public class MessageTests
    {
        readonly ITestOutputHelper output;
        public MessageTests(ITestOutputHelper output) { this.output = output; }

        /// <summary>The home counts the server's messages for the user; a tap opens them, and one dismissed is counted no more, after the next synchronisation too.</summary>
        [Fact]
        public void TheHomeCountsTheServersMessagesAndOpensThem()
        {
            PurchaseTests.Home();
            // The expected count is the number of entries in the server's notifications file.
            var messages = Newtonsoft.Json.Linq.JArray.Parse(System.IO.File.ReadAllText(System.IO.Path.Combine(Phone.server.dataFolder, "notifications.json"))).Count;
            var count = (Android.Widget.TextView)Phone.View("home_notifications_count");
            Phone.Until(() => count.Text == messages.ToString() ? "" : null);
            Phone.Tap(count);
            Phone.On<Android.Core.Sources.Screens.Home.HomeNotificationActivity>();
            var texts = Phone.Until(() => Phone.Texts().Contains("Welcome to Everyday English") ? Phone.Texts() : null);
            output.WriteLine(texts);
            Assert.Contains("Start with the unit At home, then look up any word in the dictionary.", texts);
            Phone.Tap("ok_button");
            // Waits for the welcome text to disappear, the reverse of the usual wait.
            Phone.Until(() => Phone.Texts().Contains("Welcome to Everyday English") ? null : "");
            Phone.Tap("close_button");
            Phone.On<MainActivity>();
            // The dismissed message lowers the home count by exactly one.
            Phone.Until(() => count.Text == (messages - 1).ToString() ? "" : null);
            // The synchronisation of the next start does not bring the dismissed message back.
            MobileBackend.UserData.UserNotification.DownloadAndSynchronize().Wait();
            Assert.Equal(messages - 1, MobileBackend.UserData.UserNotification.GetAllActive().Result.Count);
        }
    }

    static class BackStackExtension
    {
        /// <summary>
        /// Gives 0 when the activity is not a support fragment activity, so callers can loop on it
        /// for any activity.
        /// </summary>
        public static int SupportFragmentManagerBackStack(this Activity activity) => (activity as Android.Support.V4.App.FragmentActivity)?.SupportFragmentManager.BackStackEntryCount ?? 0;
    }
}
