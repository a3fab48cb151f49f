/*
 * A module initializer runs once when the test assembly loads. It copies the repository's content
 * folder to a fresh temporary folder and edits the sample branding's JSON there to turn the jobs
 * on. It then points SOLVOVIA_CONTENT_DIR at that copy and deletes the copy when the process
 * exits. The tests drive the app through Phone and Host. Home brings the app to the home tab from
 * whatever state an earlier test left it in; Relaunch starts it again at the splash screen. The
 * voucher and trial tests move the system date eight days ahead and always reset it in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Android.App;
using Android.Content;
using Android.Core.Sources;
using Android.Core.Sources.Screens.Splash;
using Android.Views;
using Android.Widget;
using MobileBackend.UserData;
using Newtonsoft.Json.Linq;
using SolvoVia.Common;
using Xunit;
using Tab = Android.Core.Sources.Models.Tab;

namespace App.Tests
{
    /// <summary>
    /// The jobs a branding's configuration turns on, which the sample branding leaves off: the notice
    /// that the users move to another app, the card list's views with its sort dialog, a trial of
    /// the whole app, the personal dictionary on the home and voucher mode (an access code unlocks the
    /// app). The server serves a copy of the content whose configuration turns them on.
    /// </summary>
    public class BrandingTests
    {
        /// <summary>
        /// The {userId} placeholder goes into the configuration's migration URL as written; the
        /// migration test swaps in the profile's user id to predict the URL the app sends out.
        /// </summary>
        const string MIGRATION_URL = "https://new-app.example/move?user={userId}";

        /// <summary>
        /// ModuleInitializer makes this run before any test in the assembly, so every test in the
        /// process sees the edited copy.
        /// </summary>
        [ModuleInitializer]
        internal static void TurnTheJobsOn()
        {
            // A GUID-named folder gives each run an empty target, which matters because File.Copy
            // throws when the destination file already exists.
            var content = Path.Combine(Path.GetTempPath(), "Branding.Tests-" + Guid.NewGuid().ToString("N"));
            // ThisFile returns this source file's compile-time path. Two levels above its folder
            // is the repository root, so this only works where the sources sit at the path they
            // were compiled from.
            var source = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(ThisFile()), "..", "..", "content"));
            foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                // GetRelativePath keeps the folder layout:
                // source/Resources/BrandingConfigurations/Sample.json is copied to
                // content/Resources/BrandingConfigurations/Sample.json.
                var copy = Path.Combine(content, Path.GetRelativePath(source, file));
                // File.Copy does not create missing folders, so each file's parent folder is
                // created first; this does nothing if the folder already exists.
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            // Only the copy is edited. The sample configuration must already hold branding.mobile,
            // branding.registration and branding.freemium objects, or an indexer returns null and
            // the next assignment throws.
            var path = Path.Combine(content, "Resources", "BrandingConfigurations", "Sample.json");
            var config = JObject.Parse(File.ReadAllText(path));
            var branding = config["branding"];
            branding["mobile"]["learningItemsTestViewsEnabled"] = true;
            branding["mobile"]["showPersonalDictionaryOnTheFirstPage"] = true;
            // Voucher registration is what makes the locked coursebook in the voucher test ask for
            // an access code.
            branding["registration"]["registrationType"] = "VOUCHER_MODE";
            // The one English localized entry supplies the notice text the migration test looks
            // for. showCancelButton provides the cancel_migration_button that Home, the migration
            // test and the trial test tap.
            branding["mobile"]["userMigration"] = JObject.FromObject(new
            {
                enableMigrationScreen = true, showCancelButton = true, migrationButtonUrl = MIGRATION_URL, disablePractice = false, hideCoursebookPurchaseButton = false,
                localizedStrings = new[] {new {language = "ENGLISH", title = "We are moving", description = "Take your words to the new app.", cancelButtonText = "Later", migrationButtonText = "Move now"}}
            });
            // With freeTrialDays at 7, the tests that move the date 8 days ahead land one day
            // after the trial ends.
            branding["freemium"]["wholeApplication"] = JObject.FromObject(new {sku = "sample_full", freeTrialDays = 7, title = "Full version"});
            // ToString writes the whole object back, indented, over the copied file.
            File.WriteAllText(path, config.ToString());
            // The variable is process-wide, so it applies to all tests in this process.
            Environment.SetEnvironmentVariable("SOLVOVIA_CONTENT_DIR", content);
            // The copy is deleted recursively on a normal exit; a killed process leaves the folder
            // in the temp path.
            AppDomain.CurrentDomain.ProcessExit += (sender, args) => Directory.Delete(content, true);
        }

        /// <summary>
        /// CallerFilePath makes the compiler pass this file's full path as the default argument;
        /// callers pass nothing.
        /// </summary>
        static string ThisFile([CallerFilePath] string path = "") => path;

        /// <summary>The user opens the app again: the launcher starts the splash screen.</summary>
        static void Relaunch()
        {
            // An explicit intent from the current activity restarts the app at the splash screen,
            // as a launcher would.
            Host.Run(() => Host.CurrentActivity.StartActivity(new Intent(Host.CurrentActivity, typeof(SplashScreenActivity))));
            // As with every Phone.Until here, the lambda yields null while the wanted state is not
            // reached yet.
            Phone.Until(() => Host.CurrentActivity as SplashScreenActivity);
        }

        /// <summary>The home tab, past the notice, from the first run or from wherever the last test left the app.</summary>
        static void Home()
        {
            Phone.Start();
            // While the splash screen is current, the lambda yields the cancel button once it is
            // shown; after that it yields whichever activity is current. Only a Button result,
            // meaning the notice is up, gets tapped, so a later start that has already passed the
            // notice goes straight on.
            if (Phone.Until<object>(() => Host.CurrentActivity is SplashScreenActivity ? Phone.Shown("cancel_migration_button") : Host.CurrentActivity) is Button later)
                Phone.Tap(later);
            // After the notice, the app reaches either the main screen or the tutorial. A first
            // run gets the tutorial, which is walked through with German chosen.
            if (Phone.Until(() => (object)(Host.CurrentActivity as MainActivity) ?? Host.CurrentActivity as Android.Core.Sources.Tutorial.TutorialAct) is Android.Core.Sources.Tutorial.TutorialAct)
            {
                Phone.Tap("tutorial_start_btn");
                Phone.TapItem("lang_list", "German");
                Phone.Tap("button_ok");
            }
            Phone.On<MainActivity>();
            // Backs out of every open dialog and every fragment back-stack entry, one at a time
            // and waiting for idle after each, so a test that ended deep in a screen still reaches
            // a clean home.
            while (Host.Run(() => Host.Dialogs.Count > 0 || ((MainActivity)Host.CurrentActivity).SupportFragmentManager.BackStackEntryCount > 0))
            {
                Host.Back();
                Host.WaitIdle();
            }
            Phone.TapTab(Tab.HOME_SCREEN);
            Phone.View("listViewBooks");
        }

        [Fact]
        public void Migration_TheNoticeOpensTheNewAppForThisUser_AndLaterGoesOn()
        {
            // Home is not used here, because it would dismiss the notice this test checks.
            Phone.Start();
            // A Button result means the notice is already showing. An Activity result means the
            // splash screen has moved on, for instance because an earlier test dismissed the
            // notice, so the app is relaunched to show the notice again.
            if (Phone.Until<object>(() => Host.CurrentActivity is SplashScreenActivity ? Phone.Shown("migrate_button") : Host.CurrentActivity) is Activity)
                Relaunch();
            Phone.View("migrate_button");
            Assert.Contains("Take your words to the new app.", Phone.Texts());

            Phone.Tap("migrate_button");

            var userId = UserProfile.Retrieve().registrationData.userId.value;
            // The expected URL is built from this id, so an empty id must fail here rather than
            // produce a wrong expectation.
            Assert.NotEmpty(userId);
            Assert.Equal(MIGRATION_URL.Replace("{userId}", userId), Phone.Until(() => Host.ExternalIntents.LastOrDefault()?.Data?.ToString()));
            Phone.Tap("cancel_migration_button");
            // The wait passes only after the app has left the splash screen, which shows that
            // "Later" lets the app go on.
            Phone.Until(() => Host.CurrentActivity is SplashScreenActivity ? null : Host.CurrentActivity);
        }

        [Fact]
        public void CardList_TheSortDialogPutsTheUnitsWordsInTheChosenOrder()
        {
            Home();
            // Child 0 of the books list is the first coursebook row; the cast yields null until
            // the list is shown, so the wait keeps polling.
            Phone.Tap(Phone.Until(() => ((ViewGroup)Phone.Shown("listViewBooks"))?.GetChildAt(0)));
            Phone.View("units_list");
            Phone.Tap("unitTitle");
            // Waits until six word rows are shown, so the order is not checked on a half-filled
            // list.
            var words = Phone.Until(() => Host.Run(Words) is var shown && shown.Count == 6 ? shown : null);
            // The unsorted order must already equal its own ordinal ascending sort.
            Assert.Equal(words.OrderBy(w => w, StringComparer.Ordinal), words);

            Phone.Tap("sort_button");
            // The ascending row is tapped, then the test waits for the descending label before
            // Button1, the dialog's positive button, confirms.
            Phone.Tap(DialogRow("Alphabetically \u2191"));
            DialogRow("Alphabetically \u2193");
            Phone.Tap("Button1");

            // Waits until the first word shown is the old last word, then expects the whole list
            // reversed; a through f becomes f through a.
            Assert.Equal(words.AsEnumerable().Reverse(), Phone.Until(() => Host.Run(Words) is var shown && shown.First() == words.Last() ? shown : null));
        }

        [Fact]
        public void PersonalDictionary_TheTileOpensItsCardListAndItsPractice()
        {
            Home();
            Phone.Tap("search_view");
            Phone.Type("search_src_text", "apple");
            // Waits for the search result reading "apple noun" and taps the first TextView with
            // that exact text.
            Phone.Tap(Phone.Until(() => Phone.All(Phone.Shown("recycler_view")).OfType<TextView>().FirstOrDefault(t => t.Text == "apple noun")));
            Phone.Tap("sense_container");
            Phone.Tap("add_to_practice");
            // The label switching to "Remove from practice" shows the word was added.
            Phone.Until(() => Phone.Texts().Contains("Remove from practice") ? "" : null);

            // Home backs out of the dictionary screens before the tile is looked for.
            Home();
            Phone.Tap(Phone.Until(() => Phone.All(Phone.Shown("listViewBooks")).OfType<TextView>().FirstOrDefault(t => t.Text == "Personal Dictionary")));
            Phone.Until(() => Host.Run(Words).Contains("apple noun") ? "" : null);
            Phone.Tap("practice_button");
            Phone.On<Android.Core.Sources.Practice.PracticeActivity>();
            // The practice must show both the word and its German translation.
            Phone.Until(() => Phone.Texts().Contains("apple") && Phone.Texts().Contains("Apfel") ? "" : null);

            Phone.Tap("close_practice");
            // Closing the practice opens a dialog; its negative button is tapped before practice
            // is started again from the list.
            Phone.Tap("dialog_negative_button");
            Phone.Tap("start_practice_button");
            Phone.On<MainActivity>();
        }

        [Fact]
        public void VoucherMode_ALockedCoursebookAsksForAnAccessCode_WhichTheServerRefuses()
        {
            Home();
            // Eight days ahead is past the seven-day trial, so the second coursebook shows as
            // locked.
            SystemDate.SetCurrentDate(DateTime.Now.AddDays(8));
            try
            {
                // Child 1 of the books list is the second coursebook row.
                Phone.Tap(Phone.Until(() => ((ViewGroup)Phone.Shown("listViewBooks"))?.GetChildAt(1)));
                Phone.Until(() => Phone.Texts().Contains("Coursebook locked") ? "" : null);
                Phone.Tap("banner_button");
                Phone.Type("promo_code_edittext", "SPRING-2026");
                Phone.Tap("get_started_button");

                Assert.Contains("This server cannot verify vouchers.", Phone.Until(() => Host.Dialogs.Count > 0 ? Phone.Texts() : null));
                Phone.Tap("Button1");
                // The cast to UserProfileData reaches GetActiveInAppPurchases; a refused code must
                // leave no active purchase.
                Assert.Empty(((SolvoVia.UserData.UserProfileData)UserProfile.Retrieve()).GetActiveInAppPurchases());
                // The code field is still shown after the refusal.
                Assert.NotNull(Phone.Shown("promo_code_edittext"));
            }
            finally
            {
                // Runs even when an assertion fails, so later tests in the process do not run
                // eight days ahead.
                SystemDate.ResetCurrentDate();
            }
        }

        /// <summary>
        /// Collects the trimmed text of every TextView with the word id under the recycler view;
        /// the tests call it through Host.Run.
        /// </summary>
        static List<string> Words() => Phone.All(Phone.Shown("recycler_view")).OfType<TextView>().Where(t => t.Id == Android.Core.Resource.Id.word).Select(t => t.Text.Trim()).ToList();

        /// <summary>
        /// Searches the decor views of all open dialogs for a TextView with exactly this text,
        /// polling until one appears.
        /// </summary>
        static TextView DialogRow(string text) => Phone.Until(() => Host.Run(() => Host.Dialogs.SelectMany(d => Phone.All(d.Window.DecorView)).OfType<TextView>().FirstOrDefault(t => t.Text == text)));

        [Fact]
        public void TrialOver_TheWholeAppStaysBehindThePurchaseScreen()
        {
            Home();
            // Before the date moves, the trial is running and no plan list is shown.
            Assert.Null(Phone.Shown("old_trial_subscriptions_container"));
            SystemDate.SetCurrentDate(DateTime.Now.AddDays(8));
            try
            {
                Relaunch();
                // Every relaunch shows the migration notice again, so it is dismissed before the
                // purchase screen is checked.
                Phone.Tap("cancel_migration_button");
                var plans = (ViewGroup)Phone.View("old_trial_subscriptions_container");
                // Waits until the plan list holds more than one child before its texts are read.
                Phone.Until(() => Host.Run(() => plans.ChildCount) > 1 ? plans : null);
                Assert.Contains("TRIAL EXPIRED", Phone.Texts());

                // Back must not leave the screen: the plan list is looked up again right after.
                Host.Back();
                Host.WaitIdle();
                plans = (ViewGroup)Phone.View("old_trial_subscriptions_container");
                // Tapping the first plan buys nothing. The profile still has no active purchase,
                // and the screen still shows its two plans.
                Phone.Tap(Host.Run(() => plans.GetChildAt(0)));
                Host.WaitIdle();

                Assert.Empty(((SolvoVia.UserData.UserProfileData)UserProfile.Retrieve()).GetActiveInAppPurchases());
                plans = (ViewGroup)Phone.View("old_trial_subscriptions_container");
                Assert.Equal(2, Host.Run(() => plans.ChildCount));
            }
            finally
            {
                SystemDate.ResetCurrentDate();
            }
        }
    }
}
