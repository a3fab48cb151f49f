using System;
using System.Linq;
using System.Text.RegularExpressions;
using Android.App;
using Android.Content;
using Android.Core.Sources;
using Android.Core.Sources.Screens.Registration;
using Android.Core.Sources.Screens.Splash;
using Android.Core.Sources.Tutorial;
using MobileBackend.UserData;
using SolvoVia.Synchronization;
using SolvoVia.UserData;
using Xunit;
using Tab = Android.Core.Sources.Models.Tab;

namespace App.Tests
{
    /// <summary>
    /// The app's jobs, each done through its screens as a user does them, against the replacement
    /// server. One app runs for all of them: each test first brings it to the state it starts from.
    /// </summary>
    public class JobTests
    {
        const string EMAIL = "learner@example.org", PASSWORD = "secret12";

        /// <summary>The first run, once: the tutorial, German as the language, the download, the home screen.</summary>
        static readonly Lazy<(string[] screens, string home)> firstRun = new Lazy<(string[], string)>(() =>
        {
            Phone.On<TutorialAct>();
            Phone.Tap("tutorial_start_btn");
            Phone.TapItem("lang_list", "German");
            Phone.Tap("button_ok");
            Phone.Onward();
            lock (Phone.shown)
                return (Phone.shown.ToArray(), Phone.Texts());
        });

        /// <summary>
        /// The account, once: signed up from the settings with an e-mail and a password; the app
        /// asks to confirm it from the mail and goes on to the sign-in.
        /// </summary>
        static readonly Lazy<(string email, UserId user)> account = new Lazy<(string, UserId)>(() =>
        {
            Registration();
            Phone.Type("signin_email", EMAIL);
            Phone.Tap("continue_button");
            Phone.Type("acc_firstname", "Lea");
            Phone.Type("acc_lastname", "Learner");
            Phone.Type("acc_pass", PASSWORD);
            Phone.Type("acc_pass_confirm", PASSWORD);
            Phone.Tap("terms_privacy_switcher");
            Phone.Tap("acc_next_step");
            Phone.Tap("Button1");
            Phone.View("signin");
            return (EMAIL, AppUser);
        });

        /// <summary>
        /// On the home screen with the coursebooks: onward from where the app is, past the chat's
        /// welcome screens, the registration (skipped, or closed when opened from the settings) and
        /// the language choice (German).
        /// </summary>
        static void Home()
        {
            _ = firstRun.Value;
            Phone.Onward();
        }

        /// <summary>Opens the settings; the row under the user's data signs in, or out when signed in.</summary>
        static void Settings()
        {
            Home();
            Phone.TapTab(Tab.SETTINGS);
        }

        /// <summary>The registration screen, from the settings, after logging out when signed in.</summary>
        static void Registration()
        {
            if (Host.CurrentActivity is RegistrationActivity registration && !SignedIn)
            {
                while (Host.Run(() => registration.SupportFragmentManager.BackStackEntryCount) > 0)
                {
                    Host.Back();
                    Host.WaitIdle();
                }
                return;
            }
            Settings();
            Phone.Tap("labelRegistrationOrLogout");
            if (SignedIn)
                Phone.Tap("dialog_negative_button");
            Phone.On<RegistrationActivity>();
        }

        /// <summary>Signs in from the registration screen, and waits until the app leaves it.</summary>
        static void SignIn(string email, string password)
        {
            Registration();
            Phone.Type("signin_email", email);
            Phone.Tap("continue_button");
            Phone.Type("acc_pass", password);
            Phone.Tap("signin");
            Left<RegistrationActivity>();
        }

        /// <summary>Waits while the server answers, until the app has left that screen.</summary>
        static void Left<T>() where T : Activity => Phone.Until(() => Host.CurrentActivity is T ? null : Host.CurrentActivity);

        static bool SignedIn => Host.Run(() => !UserProfile.Retrieve().registrationData.isAnonymous);

        /// <summary>The user the app is signed in as, as the settings show it.</summary>
        static string SettingsUser()
        {
            Settings();
            var label = (Android.Widget.TextView)Phone.View("labelCurrentEmail");
            return Host.Run(() => label.Text);
        }

        static UserId AppUser => Host.Run(() => UserProfile.Retrieve().registrationData.userId);

        static UserId ServerUser(string email) => Phone.ServerUsers().Single(u => u.email == email).userId;

        [Fact]
        public void FirstRun_GoesFromTheTutorialAndLanguageChoiceThroughTheDownloadToTheCoursebooks()
        {
            var (screens, home) = firstRun.Value;

            Assert.Equal(new[] {"TutorialAct", "IntroActivity", "ExpansionDeliveryActivity", "AppMainActivity"}, screens.Take(4));
            Assert.Contains("Everyday English Book 1", home);
            Assert.Contains("Everyday English Book 2", home);
            Assert.Contains(Phone.ServerUsers(), u => u.userId == AppUser);
        }

        [Fact]
        public void SignUp_FromTheSettings_CreatesTheAccountOnTheServer()
        {
            var (email, user) = account.Value;

            Assert.Equal(ServerUser(email), user);
        }

        [Fact]
        public void SignIn_WithEmailAndPassword_ReachesTheHomeScreenAsThatUser()
        {
            var email = account.Value.email;

            SignIn(email, PASSWORD);
            Home();

            Assert.Contains(email, SettingsUser());
            Assert.Equal(ServerUser(email), AppUser);
        }

        [Fact]
        public void ForgotPassword_SaysTheMailIsSent_AndTheServerWritesIt()
        {
            var email = account.Value.email;
            Registration();

            Phone.Type("signin_email", email);
            Phone.Tap("continue_button");
            Phone.Tap("forgot");
            Phone.Tap("send_pass");
            Phone.View("Button1");

            Assert.Contains(Mobile.Tools.Localized.Autorization.ForgotPassword.CheckEmail, Phone.Texts());
            Phone.Tap("Button1");

            Assert.Contains($"Mail to {email}: to choose a new password", Phone.ServerLog());
        }

        [Fact]
        public void TokenLogin_FromALinkWithTheUsersToken_SignsThatUserIn()
        {
            var email = account.Value.email;
            // The server writes each account's token to its log when it creates the account (here the
            // anonymous one the first run made, which the sign-up then registered).
            var token = Regex.Match(Phone.ServerLog(), $"New user {ServerUser(email)} .*: sign-in token (\\w+)").Groups[1].Value;
            Assert.NotEmpty(token);
            Registration();

            Host.Run(() => Host.CurrentActivity.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse("https://deeplinks-a.example/?user=" + token), Host.CurrentActivity, typeof(SplashScreenActivity))));
            Home();

            Assert.Contains(email, SettingsUser());
            Assert.Equal(ServerUser(email), AppUser);
        }

        /// <summary>A link with a token the server doesn't know fails to sign in, and keeps the user signed in.</summary>
        [Fact]
        public void TokenLogin_WithAnUnknownToken_KeepsTheSignedInUser()
        {
            if (!SignedIn)
                SignIn(account.Value.email, PASSWORD);
            var user = AppUser;

            Host.Run(() => Host.CurrentActivity.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse("https://deeplinks-a.example/?user=unknown"), Host.CurrentActivity, typeof(SplashScreenActivity))));
            // Continue to the login, then OK to its error.
            Phone.Tap("dialog_negative_button");
            Phone.Until(() => Phone.Texts().Contains(Mobile.Tools.Localized.Common.Alert.Error) ? "" : null);
            Phone.Tap("dialog_negative_button");
            Home();

            Assert.True(SignedIn);
            Assert.Equal(user, AppUser);
        }

        [Fact]
        public void FacebookSignIn_SignsInTheTestAccount()
        {
            Registration();

            Phone.Tap("frame_facebook_login");
            Phone.Tap("Button1");
            Left<RegistrationActivity>();
            Home();

            Assert.True(SignedIn);
            Assert.Equal(Phone.ServerUsers().Single(u => u.registrationData.facebookId == Phone.FACEBOOK_ACCOUNT).userId, AppUser);
        }

        [Fact]
        public void LogOut_FromTheSettings_LeavesTheAccountForTheRegistrationScreen()
        {
            var email = account.Value.email;
            if (!SignedIn)
                SignIn(email, PASSWORD);
            Settings();

            Phone.Tap("labelRegistrationOrLogout");
            Phone.Tap("dialog_negative_button");
            Phone.On<RegistrationActivity>();

            Assert.False(SignedIn);
            Assert.NotNull(Phone.View("signin_email"));
        }

        /// <summary>
        /// A setting changed on this device reaches the server through the app's synchronisation, which
        /// hands it to another device of the user: one that has seen nothing yet asks from the first revision.
        /// </summary>
        [Fact]
        public void Sync_ASettingChangedOnThisDevice_ReachesAnotherDeviceOfTheUser()
        {
            if (!SignedIn)
                SignIn(account.Value.email, PASSWORD);
            Settings();
            Phone.Tap("panelCardsPerSession");
            Phone.TapPopupItem("15");
            // The app synchronises while the home screen is shown.
            Phone.TapTab(Tab.HOME_SCREEN);

            UserProfileData profile = null;
            for (var deadline = DateTime.UtcNow.AddSeconds(30); profile == null && DateTime.UtcNow < deadline; System.Threading.Thread.Sleep(200))
                profile = ISynchronizationService.instance.Synchronize(new ObjectRevision(), new System.Collections.Generic.List<BaseDatabaseObject>()).Result
                    .updates.OfType<UserProfileData>().SingleOrDefault(p => p.maxExercisesInPracticeSession == 15);

            Assert.NotNull(profile);
            Assert.Equal(AppUser, profile.registrationData.userId);
        }
    }
}
