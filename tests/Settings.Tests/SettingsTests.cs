/*
 * Drives the app's screens as a user would, through the Phone and Host helpers. The tests share
 * one running app and profile, so each starts from Home or Settings. These bring the app back to
 * the home tab from whatever state the previous test left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Core.Sources;
using Android.Core.Sources.Screens.Registration;
using Android.Views;
using Android.Widget;
using MobileBackend.UserData;
using SolvoVia.UserData;
using Xunit;
using Tab = Android.Core.Sources.Models.Tab;

namespace App.Tests
{
    /// <summary>The statistics and the settings, walked as a user does.</summary>
    public class SettingsTests
    {
        /// <summary>The home tab, from the first run or from wherever the last test left the app.</summary>
        static void Home()
        {
            Phone.Start();
            // Waits until either the main screen or the tutorial is current. On a first run the
            // tutorial is completed by choosing German.
            if (Phone.Until(() => (object)(Host.CurrentActivity as MainActivity) ?? Host.CurrentActivity as Android.Core.Sources.Tutorial.TutorialAct) is Android.Core.Sources.Tutorial.TutorialAct)
            {
                Phone.Tap("tutorial_start_btn");
                Phone.TapItem("lang_list", "German");
                Phone.Tap("button_ok");
            }
            Phone.On<MainActivity>();
            // Presses back while a dialog is open or a fragment sits on the back stack, closing
            // whatever the previous test left open.
            Back(() => Host.Dialogs.Count > 0 || ((Host.CurrentActivity as Android.Support.V4.App.FragmentActivity)?.SupportFragmentManager.BackStackEntryCount ?? 0) > 0);
            Phone.TapTab(Tab.HOME_SCREEN);
            Phone.View("listViewBooks");
        }

        static void Settings()
        {
            Home();
            Phone.TapTab(Tab.SETTINGS);
            Phone.View("settings_container");
        }

        static void Back(Func<bool> still)
        {
            // The condition is read through Host.Run on each round. WaitIdle lets each back press
            // take effect before the next check, so the loop does not press back once too often.
            while (Host.Run(still))
            {
                Host.Back();
                Host.WaitIdle();
            }
        }

        static string Text(string idName) => Get<TextView, string>(idName, t => t.Text);

        static R Get<T, R>(string idName, Func<T, R> read) where T : View
        {
            // The found view is cast to T, so a view of the wrong type fails here. The reader then
            // runs through Host.Run.
            var view = (T)Phone.View(idName);
            return Host.Run(() => read(view));
        }

        /// <summary>
        /// Searches the open dialogs in reverse order, then the current activity's window, for the
        /// first view of type T. Phone.Until repeats the search until one is found.
        /// </summary>
        static T Shown<T>() where T : View => Phone.Until(() => Host.Dialogs.Reverse().Select(d => d.Window.DecorView).Concat(new[] {Host.CurrentActivity.Window.DecorView}).SelectMany(Phone.All).OfType<T>().FirstOrDefault());

        [Fact]
        public void Statistics_ShowTheExperienceChartAndLevel_TheStrategyAndABadgeWithItsInfo()
        {
            Home();
            Phone.TapTab(Tab.STATISTICS);
            // A fresh profile sits between level 1 and level 2 with no chart data.
            Assert.StartsWith("level 1", Text("progress_text_left"));
            Assert.StartsWith("level 2", Text("progress_text_right"));
            Assert.Equal("No progress to show yet", Text("plot_noitems_tv"));

            // Selects the second bottom tab through Get, so the call runs inside Host.Run. The
            // returned true is unused.
            Get<Android.Support.Design.Widget.TabLayout, bool>("bottom_tabs", t => { t.GetTabAt(1).Select(); return true; });
            Assert.StartsWith("Spelling", Text("labelSpelling"));

            Get<Android.Support.Design.Widget.TabLayout, bool>("bottom_tabs", t => { t.GetTabAt(2).Select(); return true; });
            // The badge tile is the label's parent, so tapping it opens the badge popup.
            Phone.Tap((View)Phone.View("labelConcentration").Parent);
            Assert.Equal("Concentration", Text("tvBadgePopupTitle"));
            Assert.Equal("Locked", Text("tvBadgePopupStatus"));
            Phone.Tap("btnBadgeClose");
        }

        [Fact]
        public void Settings_ReminderTime_CardsPerSession_DefaultHint_AndAudioAccentAreKept()
        {
            Settings();
            Phone.Tap("setPracticeReminderLabel");
            Phone.Tap("timeLabel");
            var picker = Shown<TimePicker>();
            // Sets the dialog's picker directly, then Button1 confirms the time.
            Host.Run(() => { picker.Hour = 7; picker.Minute = 30; });
            Phone.Tap("Button1");
            Assert.Equal("07:30", Text("timeLabel"));
            // The stored reminder time, converted to UTC, must have 07:30 as its time of day.
            Assert.Equal(new TimeSpan(7, 30, 0), Host.Run(() => UserProfile.Retrieve().pushNotificationTime.ToUniversalTime().TimeOfDay));
            Host.Back();

            Phone.Tap("panelCardsPerSession");
            Phone.TapPopupItem("15");
            Assert.Equal("15 max words per session", Text("labelMaxCards"));
            Phone.Tap("default_activation_hint_container");
            Phone.TapPopupItem("Definition");
            Assert.Equal("Definition", Text("default_activation_hint_label"));
            Phone.Tap("audio_profile_container");
            Phone.TapPopupItem("American English");
            Assert.Equal("American English", Text("audio_profile_label"));

            // Reopening the settings from home shows the choices were kept.
            Settings();
            Assert.Equal("15 max words per session", Text("labelMaxCards"));
            Assert.Equal("Definition", Text("default_activation_hint_label"));
            Assert.Equal("American English", Text("audio_profile_label"));
            Assert.Equal("Daily at 07:30", Text("dailyAtLabel"));
        }

        /// <summary>A dictionary language is added in the settings (free in the trial), downloaded, and the dictionary finds its words.</summary>
        [Fact]
        public void DictionaryLanguage_AddedInTheSettings_IsDownloadedAndSearched()
        {
            Settings();
            Phone.Tap("labelLanguage");
            Phone.Tap("add_textView");
            Phone.TapItem("list_view", "French");
            Phone.Tap("ok_butt");
            var languages = (TextView)Phone.View("labelCurrentLang");
            // Phone.Until waits for a non-null value. The lambda returns an empty string once
            // French is listed and null before that, so the check repeats while the language
            // downloads.
            Phone.Until(() => languages.Text.Contains("French") ? "" : null);

            Home();
            Phone.Tap("search_view");
            Phone.Type("search_src_text", "pomme");
            // Same waiting pattern: the search result for the typed word must appear.
            Phone.Until(() => Phone.Texts().Contains("pomme noun") ? "" : null);
        }

        /// <summary>
        /// The English dialect is a choice only for brandings with the American dictionary: the sample's has none, so
        /// the settings show the audio accent instead and the dialect stays British whatever is chosen.
        /// </summary>
        [Fact]
        public void EnglishDialect_WithoutTheAmericanDictionary_StaysBritishAndTheSettingsOfferTheAudioAccent()
        {
            Settings();
            Assert.Null(Phone.Shown("panelPreferedEnglish"));
            Assert.NotNull(Phone.Shown("audio_profile_container"));
            // The view model is called directly with index 1, then set back to 0 so later tests
            // start from the first choice.
            Host.Run(() => new Mobile.Intro.PrefferableEnglishViewModel().SelectPrefferableEnglish(1));
            Assert.Equal(SolvoVia.EnglishDialect.British, Host.Run(() => UserProfile.Retrieve().GetEnglishDialect()));
            Host.Run(() => new Mobile.Intro.PrefferableEnglishViewModel().SelectPrefferableEnglish(0));
        }

        [Fact]
        public void Classes_AWrongTokenIsRefused_TheSeededClassIsJoinedByItsTokenAndLeft()
        {
            Settings();
            Phone.Tap("labelSetupClassrooms");
            Phone.Tap("my_classes_join_class_btn");
            // A dialog on the main screen after Join means no account is signed in. The test then
            // registers one, signs in and comes back to the join screen.
            if (Host.Run(() => Host.CurrentActivity is MainActivity && Host.Dialogs.Count > 0))
            {
                Phone.Tap("Button1");
                Phone.On<RegistrationActivity>();
                Phone.Type("signin_email", "classes@example.org");
                Phone.Tap("continue_button");
                Phone.Type("acc_firstname", "Cla");
                Phone.Type("acc_lastname", "Ss");
                Phone.Type("acc_pass", "secret12");
                Phone.Type("acc_pass_confirm", "secret12");
                Phone.Tap("terms_privacy_switcher");
                Phone.Tap("acc_next_step");
                // Button1 confirms the dialog after the account step, and the password is typed
                // again to sign in.
                Phone.Tap("Button1");
                Phone.Type("acc_pass", "secret12");
                Phone.Tap("signin");
                Settings();
                Phone.Tap("labelSetupClassrooms");
                Phone.Tap("my_classes_join_class_btn");
            }
            // No Join button before a class is looked up; an empty code is refused on the field, not with an error dialog.
            Enter("");
            Assert.Null(Phone.Shown("join_class_accept_btn"));
            Assert.Equal("Invitation code is not valid", Get<EditText, string>("join_class_invitation_code", e => e.Error));
            Assert.Empty(Host.Run(() => Host.Dialogs.ToList()));
            // An unknown token gets the same field error as an empty one.
            Enter("WRONG1");
            Assert.Equal("Invitation code is not valid", Get<EditText, string>("join_class_invitation_code", e => e.Error));
            Enter("SAMPLE1");
            Assert.Equal("Everyday English, evening class", Text("class_name"));
            Assert.Equal("Ms Example", Text("teacher_name"));
            Phone.Tap("join_class_accept_btn");
            // Button1 confirms the join. The leave button appearing shows the join took effect.
            Phone.Tap("Button1");
            Phone.View("my_classes_leave_class_btn");
            Assert.Equal("SAMPLE1", Host.Run(() => ((UserProfileData)UserProfile.Retrieve()).classroom.joinToken));

            Phone.Tap("my_classes_leave_class_btn");
            // Button2 in the leave dialog is the one that leaves, as the returning join button and
            // the null classroom show.
            Phone.Tap("Button2");
            Phone.View("my_classes_join_class_btn");
            Assert.Null(Host.Run(() => ((UserProfileData)UserProfile.Retrieve()).classroom));
        }

        static void Enter(string token)
        {
            Phone.Type("join_class_invitation_code", token);
            // The Enter key is sent straight to the field inside Host.Run to submit the code.
            // WaitIdle lets the app handle it before the caller asserts.
            Get<View, bool>("join_class_invitation_code", v => v.OnKeyDown(Keycode.Enter, new KeyEvent(KeyEventActions.Down, Keycode.Enter)));
            Host.WaitIdle();
        }

        [Fact]
        public void Pages_SupportSurveyAboutAndImprint_AndTheTechnicalInfoAfterFiveTouches()
        {
            Settings();
            Phone.Tap("labelContactUs");
            // The support and survey pages open in a web view whose address carries the user id as
            // a query parameter.
            Assert.StartsWith("https://www.example.org/support?userid=", Get<Android.Webkit.WebView, string>("survey_webview", w => w.Url));
            Host.Back();
            Phone.Tap("labelTakeSurvay");
            Assert.StartsWith("https://www.example.org/survey?userid=", Get<Android.Webkit.WebView, string>("survey_webview", w => w.Url));
            Host.Back();
            Phone.Tap("labelWhatsNew");
            Assert.Equal("file:///android_asset/About/about_new.html", Get<Android.Webkit.WebView, string>("webView", w => w.Url));
            Host.Back();
            Phone.Tap("labelCopyright");
            Assert.Contains("Imprint", Get<Android.Webkit.WebView, string>("webView", w => w.LoadedData));
            Host.Back();

            var version = Phone.View("labelVersion");
            Assert.Null(Phone.Shown("cheat_build_info"));
            // Five touches are dispatched straight to the version label, each a down and an up
            // event at the same uptime and at coordinates 0,0. After them, the build info starts
            // with the user id.
            for (int i = 0; i < 5; i++)
                Host.Run(() =>
                {
                    var now = Android.OS.SystemClock.UptimeMillis();
                    version.DispatchTouchEvent(MotionEvent.Obtain(now, now, MotionEventActions.Down, 0, 0, 0));
                    version.DispatchTouchEvent(MotionEvent.Obtain(now, now, MotionEventActions.Up, 0, 0, 0));
                });
            Assert.StartsWith(Host.Run(() => UserProfile.Retrieve().registrationData.userId.ToString()), Text("cheat_build_info"));
        }
    }
}
