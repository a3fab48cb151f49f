/*
 * Exposes the settings screen's values, most read from the stored UserProfile on each access. The
 * boolean toggles store inverted "disable" flags and persist the profile with Store. Derived text
 * covers languages, English dialect, session size, reminder time and subscription status, the last
 * built from trial days, expiration and elapsed time. The nested AboutTableItem type supplies rows
 * for the about table, with image paths under FolderPath.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolvoVia.Common;
using SolvoVia.UserData;
using MobileBackend.UserData;
using MobileBackend.ExerciseContent;
using System.Globalization;
using System.Threading.Tasks;
using Mobile.ViewModel;
using MobileBackend.Common;
using System.IO;
using Mobile.Settings;
using Mobile.Tools;
using Mobile.Core.Model;

namespace Mobile.Core.ViewModel.Settings
{
    public class SettingsViewModel
    {
        /// <summary>
        /// The profile keeps the negated value. Setting this to true stores
        /// disableCollectGoogleAnalitics as false and then persists it.
        /// </summary>
        public bool AllowCollectStatistics
        {
            get { return !UserProfile.Retrieve().disableCollectGoogleAnalitics; }
            set
            {
                UserProfile.Retrieve().disableCollectGoogleAnalitics = !value;
                UserProfile.Retrieve().Store();
            }
        }

        /// <summary>
        /// The vibration and automatic audio toggles are static but follow the same inverted,
        /// store-on-set pattern.
        /// </summary>
        public static bool AllowVibration
        {
            get { return !UserProfile.Retrieve().disableVibration; }
            set
            {
                UserProfile.Retrieve().disableVibration = !value;
                UserProfile.Retrieve().Store();
            }
        }
        public static bool AllowAutomaticAudio
        {
            get{ return !UserProfile.Retrieve().disableAutomaticAudio;}
             set
            {
                UserProfile.Retrieve().disableAutomaticAudio = !value;
                UserProfile.Retrieve().Store();
            }
        }
        /// <summary>
        ///  Allow show subscription status
        /// </summary>
        public static bool ShowSubscriptionStatus => UserProfile.hasPrimarySubscription;


        public string LogoutSubtitle
        {
            get
            {
                // Shows the registered email when it is non-empty. Otherwise it shows the
                // translated "Facebook" label.
                return !string.IsNullOrEmpty(UserProfile.Retrieve().registrationData.email)
                       ? UserProfile.Retrieve().registrationData.email
                       : Localization.Translate("Facebook");
            }
        }

        public string UserLanguage
        {
            get
            {
                // Each name is followed by ", ", except the last entry in the list, which gets a
                // single space. For example, German and French give "German, French ". English is
                // skipped when ShowPrefferableEnglish is on.
                List<Language> userLanguages = UserProfile.GetUserLanguages().Select(Language.Create).ToList();

                string text = string.Empty;
                for (int i = 0; i < userLanguages.Count; i++)
                {
                    if (ShowPrefferableEnglish && userLanguages[i].Type == SolvoVia.Dictionaries.Language.ENGLISH)
                    {
                        continue;
                    }

                    text += userLanguages[i].Name + (i == userLanguages.Count - 1 ? " " : ", ");
                }


                return text;
            }
        }

        public string PrefferedEnglish
        {
            get
            {
                // Any dialect other than American is shown with the British label.
                return UserProfile.Retrieve().GetEnglishDialect() != SolvoVia.EnglishDialect.American
                           ? Localized.Settings.BritishLanguage
                           : Localized.Settings.AmericanLanguage;
            }
        }

        /// <summary>
        /// Returns an empty string when the profile has no classroom or no class name.
        /// </summary>
        public string UserClassName => UserProfile.Retrieve().classroom?.classroomName ?? string.Empty;

        public bool CanJoinClass => Preferences.IsJoinClassEnabled();

        /// <summary>
        /// With a dynamic session size this shows the localized dynamic label in place of the
        /// stored maximum number.
        /// </summary>
        public string CardsInSession => UserProfile.Retrieve().isDynamicPracticeSessionSize
                                            ? Localized.Settings.DynamicSessionLength
                                            : UserProfile.Retrieve().maxExercisesInPracticeSession.ToString();

        /// <summary>
        /// For a fixed limit of 20, this gives "20" followed by the translated "max words per
        /// session" text.
        /// </summary>
        public string CardInSessionMessage
            =>
                UserProfile.Retrieve().isDynamicPracticeSessionSize
                    ? Localized.Settings.DynamicSessionLength
                    : $"{CardsInSession} {Localization.Translate("max words per session")}";

        public string DefaultHintImagePath
        {
            get
            {
                // The hint setting item is built from the profile's default hint, and only its
                // image path is used.
                HintSettingItem hsItem = HintSettingItem.Factory(UserProfile.Retrieve().defaultHint);
                return hsItem.ImagePath;
            }
        }

        public string AudioProfileLanguage => UserProfile.Retrieve().audioProfileLanguage.Name();

        public bool RegistrationNeeded => UserProfile.Retrieve().registrationData.isAnonymous;

        public bool ShowPrefferableEnglish => Application.mobileConfig.enableAmericanDictionary;

        public bool AllowLogout => !UserProfile.Retrieve().registrationData.isAnonymous;

        public bool AllowRestorePurchase => !UserProfile.Retrieve().registrationData.isAnonymous;

        public string SubscriptionStatus
        {
            get
            {
                // Remaining trial days take priority. Any positive count shows the trial message,
                // whatever the expiration is.
                int daysLeftOfTrailDays = UserProfile.Retrieve().GetPrimarySubscriptionTrialDaysLeft();

                if (daysLeftOfTrailDays > 0)
                {
                    return Localized.Settings.TrialDaysLeft(daysLeftOfTrailDays);
                }

                DateTime? expiration = UserProfile.Retrieve().GetPrimarySubscriptionExpiration();

                // With no expiration, the text depends on whether the primary subscription ever
                // had trial days: "Trial expired" if so, "Not subscribed" if not.
                if (null == expiration)
                {
                    return UserProfile.Retrieve().hasPrimarySubscriptionTrialDays
                               ? Localization.Translate("Trial expired")
                               : Localization.Translate("Not subscribed");
                }

                return SubscriptionStatusString(expiration.Value);
            }
        }

        public bool ShowSendUsageStatistics => false;

        /// <summary>
        /// Uses the largest whole unit left. For example, 2 days 5 hours gives "2 days left
        /// (Subscribed)", and 1 day 3 hours takes the "1 day left" branch. Once the expiration has
        /// passed, all parts are zero or negative, so the result is "Subscription expired".
        /// </summary>
        public static string SubscriptionStatusString(DateTime utcExpirationTime)
        {
            var days = (utcExpirationTime - DateTime.UtcNow).Days;
            var hours = (utcExpirationTime - DateTime.UtcNow).Hours;
            var minutes = (utcExpirationTime - DateTime.UtcNow).Minutes;
            var seconds = (utcExpirationTime - DateTime.UtcNow).Seconds;

            // Rounds a remainder of under a minute up to one minute. For example, 30 seconds left
            // shows "1 minute left" instead of falling through to expired.
            if (minutes < 1 && seconds > 0)
            {
                minutes = 1;
            }

            string subscribeText = Localization.Translate("Subscribed");

            if (days > 1)
            {
                return Localization.Translate("{0} days left ({1})", days, subscribeText);
            }

            if (days == 1)
            {
                return Localization.Translate("1 day left({0})", subscribeText);
            }

            // Days are already zero or negative here, so only the hours part is left to compare.
            if (hours > 1)
            {
                return Localization.Translate("{0} hours left ({1})", hours, subscribeText);
            }

            if (hours == 1)
            {
                return Localization.Translate("{0} hour left ({1})", hours, subscribeText);
            }

            if (minutes > 1)
            {
                return Localization.Translate("{0} minutes left ({1})", minutes, subscribeText);
            }

            if (minutes == 1)
            {
                return Localization.Translate("{0} minute left ({1})", minutes, subscribeText);
            }

            return Localization.Translate("Subscription expired");
        }

        public string ReminderTime
        {
            get
            {
                // The time is formatted as 24-hour HH:mm with the invariant culture, from the
                // profile's notification time converted to UTC. When notifications are disabled,
                // the translated "Disabled" is shown.
                return IsNotificationActive
                           ? NotificationTime.ToString("HH:mm", CultureInfo.InvariantCulture)
                           : Localization.Translate("Disabled");
            }
        }

        public bool IsSignedIn => UserProfile.Retrieve().isLoggedIn;

        public bool IsOnboardingEnabled => Preferences.IsOptimizedOnboardingEnabled();

        public void ResetTutorial()
        {
            Mobile.Onboarding.OnboardingManager.ResetTutorial();
        }

        public async Task Logout()
        {
            // The onboarding manager is told about the logout first, while the profile is still
            // logged in, and only then is UserProfile.Logout awaited.
            Mobile.Onboarding.OnboardingManager.OnLogout();
            await UserProfile.Logout();
        }

        public bool ShareEnabled => Application.config.mobile.showShareFeatureButton;
        public bool SupportEnabled => Application.config.mobile.showSupportUrlButton;
        public bool OnBoardingEnabled => Preferences.IsOldOnboardingEnabled();

        /// <summary>
        /// Static and settable. Every AboutTableItem factory reads it when called, so changing it
        /// affects all items built afterwards.
        /// </summary>
        public static string FolderPath { get; set; } = "Images/Controller/About/";

        #region Nested classes

        public enum AboutTableType
        {
            Undefined,
            WhatsNewItem,
            ImpressumItem,
            Support,
            Tell_A_Friend
        }

        /// <summary>
        /// Describes one row of the about table. The title, image path, HTML name and type are
        /// fixed at construction, and an optional action runs when the cell is selected.
        /// </summary>
        public class AboutTableItem
        {
            public readonly string Title;
            public readonly string ImagePath;
            public readonly string HtmlName;
            public readonly AboutTableType Type;
            /// <summary>
            /// The setter is internal, so outside this assembly the action can only be supplied
            /// through the factory methods' object initializers.
            /// </summary>
            public Action<AboutTableItem> OnCellCustomAction { get; internal set; }

            public AboutTableItem(
                string title,
                string imagePath,
                string htmlString,
                AboutTableType type = AboutTableType.Undefined,
                bool isBundle = true)
            {
                Title = title;
                ImagePath = imagePath;
                HtmlName = htmlString;
                Type = type;
            }

            /// <summary>
            /// The tutorial and survey rows keep the Undefined type and have no HTML name. The
            /// caller's action decides what selecting them does.
            /// </summary>
            public static AboutTableItem TutorialItem(Action<AboutTableItem> customAction = null) =>

                new AboutTableItem(
                    Localized.Settings.ShowTutorialAgain,
                    FolderPath + "tutorial",
                    "")
                {
                    OnCellCustomAction = customAction
                };

            public static AboutTableItem SurveyItem(Action<AboutTableItem> customAction = null) =>
                new AboutTableItem(
                    Localized.Settings.TakeOurSurvey,
                    FolderPath + "survey",
                    "")
                {
                    OnCellCustomAction = customAction
                };

            public static AboutTableItem SupportItem(Action<AboutTableItem> customAction = null) =>
                new AboutTableItem(
                    Localized.Settings.Support,
                    FolderPath + "support",
                    "",
                    type: AboutTableType.Support)
                {
                    OnCellCustomAction = customAction
                };

            public static AboutTableItem TellFriendItem(Action<AboutTableItem> customAction = null) => 
                new AboutTableItem(
                    Localized.Settings.TellAFriend, 
                    FolderPath + "share",
                    "",
                    type: AboutTableType.Tell_A_Friend)
                {
                    OnCellCustomAction = customAction
                };

            /// <summary>
            /// This is the only factory that names an HTML resource and takes no custom action.
            /// </summary>
            public static AboutTableItem WhatsNewItem() =>
                new AboutTableItem(
                    Localized.Settings.WhatsNew,
                    FolderPath + "whats_new",
                    "about_new.html",
                    AboutTableType.WhatsNewItem);

            public static AboutTableItem ImpressumItem(Action<AboutTableItem> customAction = null) =>
                new AboutTableItem(
                    Localized.Settings.Copyright,
                    FolderPath + "impressum",
                    "", 
                    AboutTableType.ImpressumItem)
                {
                    OnCellCustomAction = customAction
                };
        }

        #endregion

        /// <summary>
        /// Gets the copyright.
        /// </summary>
        /// <returns>The copyright.</returns>
        public Stream GetCopyright()
        {
            return MobileResourceDownload.GetCopyrightStream(Application.Current.GetTarget);
        }

        #region Properties private

        /// <summary>
        /// Determines whether this instance is notification active.
        /// </summary>
        /// <value><c>true</c> if this instance is notification active; otherwise, <c>false</c>.</value>
        bool IsNotificationActive => !UserProfile.Retrieve().isUserNotificationDisabled;
        /// <summary>
        /// Gets the notification time.
        /// </summary>
        /// <value>The notification time.</value>
        DateTime NotificationTime => UserProfile.Retrieve().pushNotificationTime.ToUniversalTime();
        #endregion

    }
}
