using System;
using System.Collections.Generic;
using SolvoVia.Common;
using System.Linq;

namespace Mobile.Tools
{
    /// <summary>
    /// Every member of this class and its nested classes calls Localization.Translate on each
    /// access and caches nothing, so a value read after the language changes reflects the new
    /// language. The literal passed in is exactly what the translation service receives. Changing
    /// its wording, case, spacing or punctuation therefore sends a different text, even when only a
    /// space changes.
    /// </summary>
    public static class Localized
    {
        /// <summary>
        /// Localized staement for Statistics section
        /// </summary>
        public static class Statistics
        {
            /// <summary>
            /// Title for the Statistics screen
            /// </summary>
            /// <value>The screen title.</value>
            public static string ScreenTitle
            {
                get{ return Localization.Translate("Statistics"); }
            }
            /// <summary>
            /// The knowledge label.
            /// </summary>
            public static string KnowledgeLabel
            {
                get { return Localization.Translate("KNOWLEDGE"); }
            }
            /// <summary>
            /// The experience label.
            /// </summary>
            public static string ExperienceLabel
            {
                get{ return Localization.Translate("EXPERIENCE"); }
            }
            /// <summary>
            /// The valmetra label.
            /// </summary>
            public static string ValmetraLabel
            {
                get{ return Localization.Translate("VALMETRA"); }
            }
            /// <summary>
            /// The badges label.
            /// </summary>
            public static string BadgesLabel
            {
                get{ return Localization.Translate("BADGES"); }
            }
            /// <summary>
            /// The experience points description.
            /// </summary>
            public static string ExperiencePointsDescription
            {
                get{ return Localization.Translate("Experience Points (XP) reward every attempt and show how well you use feedback and hints. The more intelligently you use feedback and hints, the more XP you earn! You can also increase your XP level by practising more. A summary of the number of XP you have earned is shown after each practice session and in Statistics."); }
            }
            /// <summary>
            /// The no progress to show.
            /// </summary>
            public static string NoProgressToShow
            {
                get
                {
                    return Localization.Translate("No progress to show yet");
                }
            }
            /// <summary>
            /// The experience points title.
            /// </summary>
            public static string ExperiencePointsTitle
            {
                get
                {
                    return Localization.Translate("Experience Points");
                }
            }
            /// <summary>
            /// The level.
            /// </summary>
            public static string Level
            {
                get{ return Localization.Translate("level"); }
            }
            /// <summary>
            /// The my personal feebback batterfly.
            /// </summary>
            public static string MyPersonalFeebbackBatterfly
            {
                get
                {
                    return Localization.Translate("My personal Feedback Butterfly");
                }
            }
            /// <summary>
            /// The knowledge points description.
            /// </summary>
            public static string KnowledgePointsDescription
            {
                get{ return Localization.Translate("Knowledge Points (KPs) indicate how well you know the words in your practice queue and how this has changed over time. The more gap-fill exercises you answer correctly, the more KPs you earn. A summary of the number of KPs you have earned is shown after each practice session and in Statistics."); }
            }
            /// <summary>
            /// The knowledge points.
            /// </summary>
            public static string KnowledgePoints
            {
                get
                {
                    return Localization.Translate("Knowledge Points");
                }
            }
            /// <summary>
            /// The experience point.
            /// </summary>
            public static string ExperiencePoint
            {
                get
                {
                    return Localization.Translate("Experience Point");
                }
            }
            /// <summary>
            /// The experience points.
            /// </summary>
            public static string ExperiencePoints
            {
                get{ return Localization.Translate("Experience Points"); }
            }
            /// <summary>
            /// The earned during practice.
            /// </summary>
            public static string EarnedDuringPractice
            {
                get
                {
                    return Localization.Translate("Earned last practice");
                }
            }
            /// <summary>
            /// Localized for the Personal feedback feature names/titles
            /// </summary>
            public static class Valmetra
            {
                /// <summary>
                /// The spelling.
                /// </summary>
                public static string Spelling
                {
                    get
                    {
                        return Localization.Translate("Spelling");
                    }
                }
                /// <summary>
                /// The grammar.
                /// </summary>
                public static string Grammar
                {
                    get
                    {
                        return Localization.Translate("Grammar");
                    }
                }
                /// <summary>
                /// The meaning.
                /// </summary>
                public static string Meaning
                {
                    get
                    {
                        return Localization.Translate("Meaning");
                    }
                }
                /// <summary>
                /// The word choice.
                /// </summary>
                public static string WordChoice
                {
                    get
                    {
                        return Localization.Translate("Word choice");
                    }
                }
                /// <summary>
                /// Spelling + percent value
                /// </summary>
                public static string SpellingWithPercent
                {
                    get
                    {
                        // This is a format string returned unformatted, so the caller must pass it
                        // to String.Format. The "D" specifier only accepts integral types:
                        // formatting it with a double or decimal throws FormatException. For
                        // example, String.Format(text, 42) gives "Spelling\n42 %", with a line
                        // break before the number.
                        return Localization.Translate("Spelling\n{0:D} %");
                    }
                }
                /// <summary>
                /// Grammar + percent value
                /// </summary>
                public static string GrammarWithPercent
                {
                    get
                    {
                        // Same rule as SpellingWithPercent: the caller formats it with an integer,
                        // because "D" rejects non-integral values. 7 gives "Grammar\n7 %".
                        return Localization.Translate("Grammar\n{0:D} %");
                    }
                }
                /// <summary>
                /// Meaning + percent value
                /// </summary>
                public static string MeaningWithPercent
                {
                    get
                    {
                        // The caller formats this with an integer; "D" rejects floating-point
                        // arguments. 100 gives "Meaning\n100 %".
                        return Localization.Translate("Meaning\n{0:D} %");
                    }
                }
                /// <summary>
                /// Word choice + percent value
                /// </summary>
                public static string WordChoiceWithPercent
                {
                    get
                    {
                        // The caller formats this with an integer; "D" rejects floating-point
                        // arguments. 0 gives "Word choice\n0 %".
                        return Localization.Translate("Word choice\n{0:D} %");
                    }
                }
            }
        }
        /// <summary>
        /// Localized strings for main application hub: Home screen
        /// </summary>
        public static class Home
        {
            /// <summary>
            /// The practices sessions date pts.
            /// </summary>
            public static string Pts
            {
                get{
                    return Localization.Translate ("pts");
                }
            }
            /// <summary>
            /// The progress.
            /// </summary>
            public static string Progress
            {
                get
                {
                    return Localization.Translate("Progress");
                }
            }
            /// <summary>
            /// The earned last practice.
            /// </summary>
            public static string EarnedLastPractice
            {
                get
                {
                    // This sends the same text as Statistics.EarnedDuringPractice, so both always
                    // show the same translation. Editing one literal separates them.
                    return Localization.Translate("Earned last practice");
                }
            }
            /// <summary>
            /// The start practice
            /// </summary>
            /// <value>The start practice.</value>
            public static string StartPractice{ get {
					return Localization.Translate ("Start practice"); } }
            /// <summary>
            /// The explore the app
            /// </summary>
            /// <value>The explore the app.</value>
            public static string ExploreTheApp{ get {
					return Localization.Translate ("Explore app"); } }
            /// <summary>
            /// The start practice lead.
            /// </summary>
            public static string StartPracticeLead
            {
                get
                {
                    return Localization.Translate("START PRACTICE");
                }
            }
            /// <summary>
            /// The continue practice lead.
            /// </summary>
            public static string ContinuePracticeLead
            {
                get
                {
                    return Localization.Translate("CONTINUE PRACTICE");
                }
            }
            /// <summary>
            /// The open unit list.
            /// </summary>
            public static string OpenUnitList
            {
                get
                {
                    // OpenUnitList and ViewDue send the identical text "View", so they cannot be
                    // translated differently unless one literal changes.
                    return Localization.Translate("View");
                }
            }
            /// <summary>
            /// The view due.
            /// </summary>
            public static string ViewDue
            {
                get
                {
                    return Localization.Translate ("View");
                }
            }
            /// <summary>
            /// The practice unit.
            /// </summary>
            public static string PracticeUnit
            {
                get
                {
                    // PracticeUnit, PracticeButton and Units.Learn all send "Practise" and share
                    // one translation.
                    return Localization.Translate("Practise");
                }
            }
            /// <summary>
            /// The practice button.
            /// </summary>
            public static string PracticeButton
            {
                get
                {
                    return Localization.Translate("Practise");
                }
            }
            /// <summary>
            /// The personal dictionary title.
            /// </summary>
			public static string PersonalDictionaryTitle
			{
				get {
					return Localization.Translate ("Personal Dictionary");
				}
			}
            /// <summary>
            /// The add words  button title.
            /// </summary>
			public static string AddWordsButtonTitle
			{
                get
                {
                    return Localization.Translate("Add words");
                }
            }
            /// <summary>
            /// The add units button title.
            /// </summary>
            public static string AddUnitsButtonTitle
            {
                get
                {
                    return Localization.Translate("Activate unit");
                }
            }
			/// <summary>
			/// The downloading language.
			/// </summary>
			public static string DownloadingLanguage{ get {
					return Localization.Translate ("Downloading your language...");
				} }
            /// <summary>
            /// The words to practice.
            /// </summary>
			public static string WordsToPractice{ get {
					return Localization.Translate ("words to practise");
				} }
            /// <summary>
            /// The for today.
            /// </summary>
			public static string ForToday{ get {
					// The leading space is part of the text sent for translation. It keeps a
					// separator when this is appended to other text; trimming it both changes the
					// text and runs the words together.
					return Localization.Translate (" today");
				} }
            /// <summary>
            /// The all done for today
            /// </summary>
            public static string AllDoneForToday
            {
                get
                {
                    return Localization.Translate("Done for today!");
                }
            }
            /// <summary>
            /// The all done practice more unit.
            /// </summary>
			public static string AllDonePracticeMoreUnit
			{
				get{ return Localization.Translate ("Practise more words by activating another unit"); }
			}
			/// <summary>
			/// The all done practice more dictionary.
			/// </summary>
			public static string AllDonePracticeMoreDictionary
			{
				get{ return Localization.Translate ("Practise more by adding words from the dictionary"); }
			}
			/// <summary>
			/// The you have unlocked1.
			/// </summary>
			public static string YouHaveUnlocked1
			{
				// This is the singular form with the count written into the text;
				// YouHaveUnlockedMultiple covers other counts and takes the number as {0}.
				get{ return Localization.Translate ("1 feature has been unlocked"); }
			}
			/// <summary>
			/// The you have unlocked multiple.
			/// </summary>
			public static string YouHaveUnlockedMultiple
			{
				// This is returned unformatted, so the caller supplies the feature count through
				// String.Format. 3 gives "3 features have been unlocked:".
				get{ return Localization.Translate ("{0} features have been unlocked:"); }
			}
            /// <summary>
            /// Personal Dictionary screens localization
            /// </summary>
            public static class PersonalDictionary
            {
                /// <summary>
                /// The date.
                /// </summary>
                public static string Date
                {
                    get
                    {
                        return Localization.Translate("Date added");
                    }
                }
                /// <summary>
                /// The alphabetic.
                /// </summary>
                public static string Alphabetic
                {
                    get
                    {
                        return Localization.Translate("Alphabetically");
                    }
                }
                /// <summary>
                /// The learning progress.
                /// </summary>
                public static string LearningProgress
                {
                    get
                    {
                        return Localization.Translate("Learning progress");
                    }
                }
                /// <summary>
                /// The sort by title.
                /// </summary>
                public static string SortByTitle
					{
						get {
							return Localization.Translate ("Sort by:");
						}
                }

            }
        }
		/// <summary>
		/// Localized texts for Card List screen
		/// </summary>
		public static class CardList
		{
            /// <summary>
            /// The no items title.
            /// </summary>
			public static string NoItemsTitle{ get{ return Localization.Translate ("Store and practise selected words from the dictionary."); } }
			/// <summary>
			/// The no items subtitle.
			/// </summary>
			public static string NoItemsSubtitle{get{ return Localization.Translate ("AS EASY AS 1, 2, 3:");}}
			/// <summary>
			/// The no items description.
			/// </summary>
			public static string NoItemsDescription{get{ return Localization.Translate ("1. Look up as many words in the dictionary as you like and add them to your Personal Dictionary.\n\n2. Practise words that aren't present in a word list.\n\n3. Save time by only practising words you are interested in.");}}
            /// <summary>
            /// The add words button title.
            /// </summary>
			public static string AddWordsButtonTitle{ get{ return Localization.Translate ("Add words"); } }
		}
		/// <summary>
		/// Localized texts for billing purchases
		/// </summary>
		public static class Billing
		{
			public static string NoPurchasesForTheAccount{get{ return Localization.Translate ("Sorry, we couldn't find any purchase(s) for your account.");}}
			public static string ProcessingPurchase{ get{ return Localization.Translate ("Your purchase(s) will be restored shortly.");}}
			public static string ErrorDuringPurchase{ get{ return Localization.Translate ("Sorry, there was an error restoring your purchase(s). Please try again later.");}} 
            /// <summary>
            /// Localization strings for Android
            /// </summary>
            public static class Android
			{
				public static string Error{ get{ return Localization.Translate ("Error");} }
                public static string RestoreError { get { return Localization.Translate("There was an error while attempting to restore your previously purchased products from Google Play. "); } }
                public static string ErrorPrevPurchasedItems { get { return Localization.Translate("Google Play returned invalid information for your previously purchased products. "); } }
                public static string ErrorPurchasingOrRefunding { get { return Localization.Translate("Error purchasing/refunding item: "); } }
                public static string ErrorConsumingPrevPurchase{ get{ return Localization.Translate ("Error consuming previous purchase");} }
                public static string InAppBillingProcessingError { get { return Localization.Translate("In-app Billing processing error: "); } }
                public static string ErrorQuerying { get { return Localization.Translate("There was an error querying your list of purchases from Google Play. "); } }
                public static string PurchaseValidationFailed { get { return Localization.Translate("Purchase validation failed. Data: "); } }
				public static string PurchaseConsumedError{ get{ return Localization.Translate ("Purchase consumed error: ");} }
                public static string ErrorBuyProduct { get { return Localization.Translate("There was an error while attempting to buy a product. "); } }
                public static string NoProductsToPurchase { get { return Localization.Translate("No products available for purchase"); } }
                public static string UnknownError { get { return Localization.Translate("Something went wrong, please try again later."); } }
				public static string BillingUnavailable
				{ 
					get
					{
						return Localization.Translate ("Billing seems to be unavailable, please try again later.");
					}
				}
				public static string AppStoreUnavailable
				{ 
					get
					{
						return Localization.Translate ("Currently the app store seems to be unavailble, please try again later.");
					}
				}
				public static string UnavailableProduct{ get{ return Localization.Translate ("Seems like this product unavailbable.");} }
				public static string NotOwned{get{ return Localization.Translate ("Seems like you own not products.");}}
				public static string PaymentInvalid{get{ return Localization.Translate ("Payment seems to be invalid, please try again.");}}
				public static string PaymentNotAllowed{get{ return Localization.Translate ("Payment does not seem to be enabled/allowed, please try again.");}}
				public static string Cancelled{get{ return Localization.Translate ("Action was cancelled.");}}
            }
		}
        /// <summary>
        /// All localized strings for Settings section
        /// </summary>
		public static class Settings
		{
            /// <summary>
            /// Title for Settings 
            /// </summary>
            /// <value>The screen title.</value>
			public static string ScreenTitle
			{
				get{ return Localization.Translate ("Settings"); }
			}
            /// <summary>
            /// The default hint.
            /// </summary>
			public static string DefaultHint
			{
				get
				{
					return Localization.Translate("Default hint");
				}
			}
            /// <summary>
            /// The audioprofile language.
            /// </summary>
            public static string AudioProfileLanguage{ get {
					return Localization.Translate ("Audio pronunciation");
				} }
            /// <summary>
            /// The default hint header.
            /// </summary>
			public static string DefaultHintHeader
			{
				get
				{ 
					return Localization.Translate("Automatically show a free hint during practice?");
				}
			}
            /// <summary>
            /// The mother tonque.
            /// </summary>
			public static string MotherTonque
			{ 
				get
				{ 
                    return Localization.Translate("My language(s)");
				}
			}
            /// <summary>
            /// The preffered english.
            /// </summary>
            public static string PrefferedEnglish{ get {
					return Localization.Translate ("Type of English");
				} }
            /// <summary>
            /// The british language.
            /// </summary>
				public static string BritishLanguage {
				get {
						return Localization.Translate ("International");
				}
			}
            /// <summary>
            /// The american language.
            /// </summary>
				public static string AmericanLanguage {
				get {
						return Localization.Translate ("American");
				}
			}
            /// <summary>
            /// The complete registration.
            /// </summary>
			public static string CompleteRegistration
			{
				get
				{
					return Localization.Translate("Register");
				}
			}
            /// <summary>
            /// The login or register.
            /// </summary>
			public static string LoginOrRegister	
			{
				get
				{ 
					return Localization.Translate("Login / Register");
				}
			}
            /// <summary>
            /// The logout title.
            /// </summary>
			public static string LogoutTitle	
			{
				get
				{ 
					return Localization.Translate("Log out");
				}
			}
            /// <summary>
            /// The logout message.
            /// </summary>
			public static string LogoutMessage	
			{
				get
				{ 
					return Localization.Translate ("Are you sure you want to log out?");
				}
			}
            /// <summary>
            /// The user information.
            /// </summary>
			public static string UserInformation	
			{
				get
				{ 
					return Localization.Translate("User information");
				}
			}
            /// <summary>
            /// The dictionary.
            /// </summary>
            public static string Dictionary
            {
				get{ return Localization.Translate ("Dictionary"); }
			}
            /// <summary>
            /// The classroom header.
            /// </summary>
            public static string ClassroomHeader
            {
                get
                {
                    return Localization.Translate("Classroom");
                }
            }
            /// <summary>
            /// The classroom title.
            /// </summary>
            public static string ClassroomTitle
            {
                get
                {
                    return Localization.Translate("My classes");
                }
            }
            /// <summary>
            /// The cards per session.
            /// </summary>
            public static string CardsPerSession
			{
				get{ return Localization.Translate ("Words per practice session"); }
			}
            /// <summary>
            /// The vibrate.
            /// </summary>
			public static string Vibrate
			{
				get{ return Localization.Translate ("Vibrate on wrong answer");  }
			}
            /// <summary>
            /// The play audio automatically.
            /// </summary>
            public static string PlayAudioAutomatically
			{
				get{ return Localization.Translate ("Play audio on correct answer"); }
			}
            /// <summary>
            /// The practice.
            /// </summary>
			public static string Practice
			{
				get{ return Localization.Translate ("Practice"); }
			}
            /// <summary>
            /// The send statistics.
            /// </summary>
            public static string SendStatistics
            {
                get{ return Localization.Translate ("Send usage statistics");  }
            }
            /// <summary>
            /// The practice reminder.
            /// </summary>
			public static string PracticeReminder
			{
				get{ return Localization.Translate ("Daily reminder"); }
			}
            /// <summary>
            /// The daily practice reminder.
            /// </summary>
            public static string DailyPracticeReminder{ get {
					return Localization.Translate ("Daily practice reminder");
				} }
            /// <summary>
            /// The version.
            /// </summary>
			public static string Version{ get{ return Localization.Translate("Version"); }}
            /// <summary>
            /// The app status.
            /// </summary>
            public static string AppStatus { get { return Localization.Translate("Application status"); } }
            /// <summary>
            /// The status.
            /// </summary>
			public static string Status{ get{ return Localization.Translate("Status"); }}
            /// <summary>
            /// The purchases.
            /// </summary>
            public static string Purchases{ get{ return Localization.Translate ("Purchases"); } }
            /// <summary>
            /// The restore purchases.
            /// </summary>
			public static string RestorePurchases{ get{ return Localization.Translate ("Restore purchases"); } }
            /// <summary>
            /// The tutorial section header.
            /// </summary>
			public static string TutorialSectionHeader{ get{ return Localization.Translate ("How to use the app"); } }
            /// <summary>
            /// The reset tutorial.
            /// </summary>
			public static string ResetTutorial{ get{ return Localization.Translate ("Show tooltips again"); } }
            /// <summary>
            /// The reset tutorial message.
            /// </summary>
			public static string ResetTutorialMessage
				{
					get
					{ 
						return Localization.Translate("Do you want to see the tips again?");
					}
				}
            /// <summary>
            /// The reset tutorial A ert button title.
            /// </summary>
			public static string ResetTutorialAlertButtonTitle
			{
				get{ return Localization.Translate ("Yes"); }
			}
            /// <summary>
            /// The daily reminder at.
            /// </summary>
			public static string DailyReminderAt
			{ 
				get
				{ 
                    return Localization.Translate("Daily at");
				}
			}
            /// <summary>
            /// The length of the dynamic session.
            /// </summary>
            public static string DynamicSessionLength { get { return Localization.Translate("Intelligent"); } }
            /// <summary>
            /// The show tutorial again.
            /// </summary>
			public static string ShowTutorialAgain{ get{ return Localization.Translate ("Show introduction again"); } }
            /// <summary>
            /// The take our survey.
            /// </summary>
			public static string TakeOurSurvey{ get 
			{
					return Localization.Translate ("Take our survey");
				}
			}
            /// <summary>
            /// The support.
            /// </summary>
            public static string Support { get { return Localization.Translate("Contact us"); } }
            /// <summary>
            /// The contact.
            /// </summary>
			public static string Contact { get { return Localization.Translate ("Support"); } }
            /// <summary>
            /// The share.
            /// </summary>
			public static string Share { get { return Localization.Translate ("Share"); } }
            /// <summary>
            /// The tell friend.
            /// </summary>
			public static string TellAFriend{ get{ return Localization.Translate("Tell a friend"); } }
            /// <summary>
            /// The what new.
            /// </summary>
			public static string WhatsNew{ get{ return Localization.Translate ("What's new?"); } }
            /// <summary>
            /// The copyright.
            /// </summary>
			public static string Copyright{ get{ return Localization.Translate("Copyright"); }}
            /// <summary>
            /// Trial time left (Title)
            /// </summary>
            /// <param name="trialDays">Trial days.</param>
			public static string TrialDaysLeft(int trialDays)
			{
				// trialDays goes to Translate along with the text as the value for {0}; 14 is
				// meant to produce "Trial (14 days)".
				return Localization.Translate ("Trial ({0} days)", trialDays);
			}
            /// <summary>
            /// Localization for classroom
            /// </summary>
            public static class MyClasses
            {
                /// <summary>
                /// The no classes.
                /// </summary>
                public static string NoClasses
                {
                    get {
						return Localization.Translate ("You haven't joined a class yet");
                    }
                }
                /// <summary>
                /// The join class.
                /// </summary>
                public static string JoinClass
                {
                    get
                    {
                        return Localization.Translate("Join a class");
                    }
                }
                /// <summary>
                /// The join class title.
                /// </summary>
                public static string JoinClassTitle
                {
                    get
                    {
                        return Localization.Translate("Join class");
                    }
                }
                /// <summary>
                /// The class label.
                /// </summary>
                public static string ClassLabel
                {
                    get
                    {
                        return Localization.Translate("Class");
                    }
                }
                /// <summary>
                /// The teacher label.
                /// </summary>
                public static string TeacherLabel
                {
                    get
                    {
                        return Localization.Translate("Teacher");
                    }
                }
                /// <summary>
                /// Labels for Name input.
                /// </summary>
                public static string UserNameLabel
                {
                    get
                    {
						return Localization.Translate ("Enter your name");
                    }
                }
                /// <summary>
                /// The leave class.
                /// </summary>
                public static string LeaveClass
                {
                    get
                    {
                        return Localization.Translate("Leave class");
                    }
                }
                /// <summary>
                /// The class joined.
                /// </summary>
                /// <returns>The joined.</returns>
                /// <param name="user">User.</param>
                /// <param name="teacher">Teacher.</param>
                public static string ClassJoined(string user, string teacher)
                {
                    // The argument order fixes the placeholders: user fills {0} and teacher fills
                    // {1}. Swapping the arguments swaps the names in the sentence.
                    return Localization.Translate("You successfully joined {0} from {1}.", user, teacher);
                }
                /// <summary>
                /// The joined class token.
                /// </summary>
                /// <returns>The class token.</returns>
                /// <param name="token">Class code.</param>
                public static string JoinedClassToken(string token)
                {
                    // token fills {0}; the trailing colon expects the class details to follow.
                    return Localization.Translate("Joined class with code {0}:", token);
                }
                /// <summary>
                /// The join class invitation.
                /// </summary>
                public static string JoinClassInvitation
                {
                    get
                    {
                        return Localization.Translate("Enter the code you received from your teacher to join the class.");
                    }
                }
                /// <summary>
                /// The enter invitation code.
                /// </summary>
                public static string EnterInvitationCode
                {
                    get
                    {
                        return Localization.Translate("Enter invitation code");
                    }
                }
                /// <summary>
                /// The invitation code.
                /// </summary>
                public static string InvitationCode
                {
                    get
                    {
                        return Localization.Translate("Invitation code");
                    }
                }
                /// <summary>
                /// The join class note.
                /// </summary>
                public static string JoinClassNote
                {
                    get
                    {
						return Localization.Translate ("Please note that you can only be part of one class at a time.");
                    }
                }
                /// <summary>
                /// The class coursebooks will appear.
                /// </summary>
                public static string ClassCoursebooksWillAppear
                {
                    get
                    {
                        return Localization.Translate("The class word list(s) will appear on your home screen soon.");
                    }
                }
                /// <summary>
                /// The join finish.
                /// </summary>
                public static string JoinFinish
                {
                    get
                    {
						return Localization.Translate ("Finish");
                    }
                }
                /// <summary>
                /// The enter correct invitation code.
                /// </summary>
                public static string EnterCorrectInvitationCode
                {
                    get
                    {
						return Localization.Translate ("Invitation code is not valid");
                    }
                }
                /// <summary>
                /// The class info title.
                /// </summary>
                public static string ClassInfoTitle
				{
					get {
						return Localization.Translate ("You're in the class:");
					}
				}
                /// <summary>
                /// The join class confirmation title.
                /// </summary>
                /// <returns>The class confirmation title.</returns>
                /// <param name="value">Value.</param>
                public static string JoinClassConfirmationTitle(string value)
                {
						// value fills {0} and is expected to be the entered class code.
						return Localization.Translate ("The code {0} enables you to join:", value);
                }
                /// <summary>
                /// The privacy policy title.
                /// </summary>
                public static string PrivacyPolicyTitle
                {
                    get
                    {
                        return Localization.Translate("By joining this class you agree to our");
                    }
                }
                /// <summary>
                /// The join class button title.
                /// </summary>
                public static string JoinClassButtonTitle
                {
                    get
                    {
                        return Localization.Translate("Join class");
                    }
                }
                /// <summary>
                /// The register now to join class message.
                /// </summary>
                public static string RegisterNowToJoinClassQuestion
                {
                    get
                    {
						return Localization.Translate ("You need to register to join a class. Register now?");
                    }
                }
                /// <summary>
                /// The register now to join class title.
                /// </summary>
                public static string RegisterNowToJoinClassTitle
                {
                    get
                    {
                        // This reuses the Settings text rather than its own literal, so this title
                        // always matches the Settings "Register" entry and changes with it.
                        return Localized.Settings.CompleteRegistration;
                    }
                }
            }
		}
		/// <summary>
		/// Unit activation localization strings
		/// </summary>
		public static class Unit
		{
            /// <summary>
            /// The additional words header.
            /// </summary>
			public static string AdditionalWords{ get{ return Localization.Translate ("Additional words:");}}
            /// <summary>
            /// The unit activation.
            /// </summary>
            public static string UnitActivation
            {
				get{ return Localization.Translate ("Unit activation"); }
			}
            /// <summary>
            /// The do you want to activate alert.
            /// </summary>
			public static string DoYouWantToActivate
			{
				// This is returned unformatted with two placeholders: {0} is the unit and {1} is
				// the list. The caller's String.Format arguments must follow that order.
				get{ return Localization.Translate ("Do you want to activate '{0}' from the list '{1}' and start practice?"); }
			}
		}
		/// <summary>
		/// Localized texts for speific Practice button in Unit view
		/// </summary>
		public static class Practice
		{
            /// <summary>
            /// The start practice.
            /// </summary>
            public static string StartPractice
			{
				get{ return Localization.Translate ("Start practice"); }
			}
            /// <summary>
            /// The add to practice.
            /// </summary>
			public static string AddToPractice{ get {
					return Localization.Translate ("Add to practice");
				} }
            /// <summary>
            /// The remove from practice.
            /// </summary>
			public static string RemoveFromPractice{ get {
					return Localization.Translate ("Remove from practice");
				} }
            /// <summary>
            /// The description.
            /// </summary>
			public static string Description
			{
				get
				{
					return Localization.Translate("Description");
				}
			}
            /// <summary>
            /// The audio error.
            /// </summary>
			public static string AudioError
			{
				get
				{
					return Localization.Translate("Couldn't play audio");
				}
			}
            /// <summary>
            /// The set practice reminder.
            /// </summary>
			public static string SetPracticeReminder
			{
				get
				{ 
                    return Localization.Translate("Set yourself a daily practice reminder.");
				}
			}
            /// <summary>
            /// The practice reminder.
            /// </summary>
			public static string PracticeReminder
			{
				get{ return Localization.Translate ("Practice reminder"); }
			}
            /// <summary>
            /// List title when opening single list
            /// </summary>
			public static string WordListTitle
			{
				get{
					return Localization.Translate ("My Word List");
				}
			}
            /// <summary>
            /// The description for word added to practice from dictionary opened as a list
            /// </summary>
			public static string WordsInPractice
			{
				get{
					return Localization.Translate ("Words from dictionary in practice");
				}
			}
            /// <summary>
            /// The description for the empty MyWordList opened as a list
            /// </summary>
			public static string NoWordsInPractice
			{
				get{
					return Localization.Translate ("You haven't added any words to My Word List");
				}
			}
            /// <summary>
            /// The report problem description.
            /// </summary>
			public static string ReportProblemDescription
			{
				get { return Localization.Translate("Problem description (optional)"); }
			}
			/// <summary>
			/// The report problem.
			/// </summary>
			public static string ReportProblem
			{
				get { return Localization.Translate("Report a problem"); }
			}
			#region Hint
            /// <summary>
            /// The hint cost uppercase.
            /// </summary>
				public static string HintCostUppercase {
					get { return Localization.Translate("COST:"); }
				}
            /// <summary>
            /// The hint cost.
            /// </summary>
				public static string HintCost {
					get { 
					return Localization.Translate("Cost:"); }
				}
            /// <summary>
            /// The hint free.
            /// </summary>
				public static string HintFree {
					get { return Localization.Translate("Free"); }
				}
            /// <summary>
            /// The hint points.
            /// </summary>
				public static string HintPoints {
					get { return Localization.Translate("points"); }
				}
            /// <summary>
            /// The hint points/day.
            /// </summary>
				public static string HintPointsDay {
					get { return Localization.Translate("points/day"); }
				}
				public static string HintUseHint {
				get { 
					return Localization.Translate("USE HINT"); }
				}
			#endregion
			#region General Practice
            /// <summary>
            /// The entered word needed error.
            /// </summary>
			public static string EnteredWordNeeded
			{
				get{ return Localization.Translate ("You need to enter a word to continue"); }
			}
            /// <summary>
            /// The dictionary.
            /// </summary>
			public static string Dictionary
			{
				get{ return Localization.Translate ("Dictionary"); }
			}
            /// <summary>
            /// The quit practice due items question.
            /// </summary>
			public static string QuitPracticeDueItemsQuestion
			{
				get{ return Localization.Translate ("Are you sure you want to quit practice? There are still words you need to practise."); }
			}
            /// <summary>
            /// The quit practice question.
            /// </summary>
            public static string QuitPracticeQuestion
			{
				get{ return Localization.Translate ("Quit practice?"); }
			}
            /// <summary>
            /// The continue.
            /// </summary>
            public static string Continue
			{
				get{ return Localization.Translate ("Continue"); }
			}
            /// <summary>
            /// The retype answer.
            /// </summary>
            public static string RetypeAnswer
			{
				get{ return Localization.Translate ("Retype answer"); }
			}
            /// <summary>
            /// The enter the word.
            /// </summary>
			public static string EnterTheWord{ get {
					return Localization.Translate ("Enter the word");
				} }
            /// <summary>
            /// The remove word question.
            /// </summary>
			public static string RemoveWordQuestion{ get{ return Localization.Translate ("Do you want to remove this word from practice?"); }}
            /// <summary>
            /// The remove.
            /// </summary>
            public static string Remove
			{
				get{ return Localization.Translate ("Remove"); }
			}
            /// <summary>
            /// The cancel.
            /// </summary>
            public static string Cancel
			{
				get{ return Localization.Translate ("Cancel"); }
			}
            /// <summary>
            /// The you will not see this word.
            /// </summary>
			public static string YouWillNotSeeThisWord{ get{ return Localization.Translate ("You will not practise this word anymore"); }}
            /// <summary>
            /// The skip.
            /// </summary>
            public static string Skip
			{
				get{ return Localization.Translate ("Skip"); }
			}
            /// <summary>
            /// The answer.
            /// </summary>
            public static string Answer
			{
				get{ return Localization.Translate ("Answer"); }
			}
            /// <summary>
            /// The try again.
            /// </summary>
            public static string TryAgain
			{
				get{ return Localization.Translate ("Try again"); }
			}
            /// <summary>
            /// The choose correct answer.
            /// </summary>
			public static string ChooseCorrectAnswer
			{
				get{ return Localization.Translate ("Choose correct answer"); }
			}
            /// <summary>
            /// The finish practice.
            /// </summary>
            public static string FinishPractice
			{
				get{ return Localization.Translate ("Finish practice"); }
			}
            /// <summary>
            /// The next practice.
            /// </summary>
			public static string NextPractice{ get {
					return Localization.Translate ("Next practice session");
				} }
            /// <summary>
            /// The give up.
            /// </summary>
            public static string GiveUp
			{
				get{ return Localization.Translate ("Give up"); }
			}
            /// <summary>
            /// Listening...
            /// </summary>
            public static string Listening
			{
				get{ return Localization.Translate ("Listening"); }
			}
            /// <summary>
            /// The recording permission.
            /// </summary>
			public static string RecordingPermission{ get{ return Localization.Translate ("Record audio permission is required"); }}
            /// <summary>
            /// The dot.
            /// </summary>
			public static string Dot{ get{ return Localization.Translate ("."); }}
            /// <summary>
            /// The feedback hint button.
            /// </summary>
			public static string FeedbackHintButton{ get{ return Localization.Translate("Improve feedback"); } }
            /// <summary>
            /// The feedback know word question.
            /// </summary>
			public static string FeedbackKnowWordQuestion{ get
				{
					return Localization.Translate ("It seems you didn't know this word so we will show it to you more often.");
				}
			}
            /// <summary>
            /// The choose correct picture.
            /// </summary>
		public static string ChooseCorrectPicture{ get { return Localization.Translate ("Choose the correct picture"); } }

#endregion
            /// <summary>
            /// Localized texts for Feedback in practice
            /// </summary>
			public static class Feedback
			{
				public static string SkipButton { get { return Localization.Translate ("Give up?");}}
				public static string ReportWrongFeedback { get { return Localization.Translate ("Report wrong feedback"); } }
				public static string Thanks { get { return Localization.Translate ("Thank you!"); } }
				public static string Submitted { get { return Localization.Translate ("Your feedback has been sent successfully."); } }
                /// <summary>
                /// The embedded "\n" and the spaces around it are part of the text sent, and the
                /// text breaks across two lines when shown.
                /// </summary>
                public static string ThanksForSentFeedback { get { return Localization.Translate ("Thank you! \n Your feedback has been sent successfully."); } }
				public static string DescribeProblem { get { return Localization.Translate ("Describe the problem"); } }
                /// <summary>
                /// The less often button title.
                /// </summary>
				public static string LessOftenButtonTitle{ get{ return Localization.Translate("Show less often"); } }
            }

            /// <summary>
            /// Localized texts for Unit actions when pressed Edit button in eniter units
            /// </summary>
			public static class Units
			{
                /// <summary>
                /// The remove.
                /// </summary>
                public static string Remove
				{
					get{ return Localization.Translate ("Remove"); }
				}
                /// <summary>
                /// The deactivate.
                /// </summary>
				public static string Deactivate{ get{ return Localization.Translate ("Deactivate"); }}
                /// <summary>
                /// The activate.
                /// </summary>
                public static string Activate
				{
					get{ return Localization.Translate ("Activate"); }
				}
                /// <summary>
                /// The learn.
                /// </summary>
                public static string Learn
                {
                    get { return Localization.Translate("Practise"); }
                }
                /// <summary>
                /// The repeat.
                /// </summary>
                public static string Repeat
				{
					get{ return Localization.Translate ("Review"); }
				}

			}
		}
		/// <summary>
		/// Localized texts for Dictionary
		/// </summary>
		public static class Dictionary
		{
			public static string SenseBasicDictionary { get { return Localization.Translate ("Basic Dictionary");} }
			public static string SenseAdvancedDictionary { get { return Localization.Translate ("Advanced Dictionary");} }
			public static string JallatiaDictionary { get { return Localization.Translate("Jallatia Dictionary"); } }
			public static string LaureateDictionary { get { return Localization.Translate("Laureate Dictionary"); } }

			public static string SenseBusinessDictionary { get { return Localization.Translate ("Business Dictionary");} }
			public static string SenseMultilingualDictionary { get { return Localization.Translate ("Multilingual Dictionary");} }
			public static string SenseEUDictionary { get { return Localization.Translate ("Professional Dictionary");} }
			/// <summary>
			/// Table header with translation column. In english language means 'TRANSLATION'
			/// </summary>
			public static string TranslationTableHeader
			{
				get
				{ 
						return Localization.Translate("TRANSLATION");
				}
			}
            /// <summary>
            /// The definition table header.
            /// </summary>
			public static string DefinitionTableHeader
			{
				get
				{ 
						return Localization.Translate("DEFINITION");
				}
			}
			/// <summary>
			/// Table header with synonyms items. In english language means 'SYNONYMS'
			/// </summary>
			public static string SynonymsHeader
			{
				get
				{
						return Localization.Translate("SYNONYMS");
				}
			}
			/// <summary>
			/// Table header with collocations items. In english language means '{word}:'
			/// </summary>
			public static string CollocationHeader
			{
				get
				{ 
						return Localization.Translate("COLLOCATION:");
				}
			}
			/// <summary>
			/// The examples table header.
			/// </summary>
			public static string ExamplesTableHeader
			{
				get
				{ 
						return Localization.Translate("EXAMPLE SENTENCES");
				}
			}
			/// <summary>
			/// Title for the Sense screen. In english language means 'Entry'
			/// </summary>
            /// <value>The sense screen title.</value>
			public static string SenseScreenTitle
			{
				get{ return Localization.Translate ("Entry"); }
			}
			/// <summary>
			/// Title for the search results screen. In english language means 'Search results'
			/// </summary>
            /// <value>The screen title.</value>
			public static string ScreenTitle
			{
				get{ return Localization.Translate ("Search results"); }
			}
			/// <summary>
			/// The all dictionaries screen title.
			/// </summary>
			public static string AllDictionariesScreenTitle
			{ 
				get
				{ 
						return Localization.Translate("My dictionaries");
				}
			}
			/// <summary>
			/// The placeholder for the search word inputs
			/// </summary>
			public static string SearchWord
			{ get { return Localization.Translate ("Search for a word"); } }
			/// <summary>
			/// The placeholder for the search word inputs in home screen
			/// </summary>
			public static string SearchWordHome
			{ 
				get
				{ 
					return Localization.Translate("Search dictionary");
				} 
			}
			public static string Plural { get { return Localization.Translate ("plural"); } }
			public static string WordCannotBeAdded { get { return Localization.Translate ("This word cannot be added to your practice queue yet. We're improving this feature continuously – please try again another time."); } }
			public static string SenseAvailableFrom { get { return Localization.Translate ("This word appears in "); } }
            /// <summary>
            /// The dictionary language screen title.
            /// </summary>
			public static string DictionaryLanguageScreenTitle
			{
				get{	return Localization.Translate ("Select your language(s)");}
			}
            /// <summary>
            /// The available language screen title.
            /// </summary>
			public static string AvailableLanguageScreenTitle
			{
				get{	return Localization.Translate ("Select language");}
			}
            /// <summary>
            /// The add language.
            /// </summary>
			public static string AddLanguage
			{	
				get
				{
					return Localization.Translate ("Add language"); 
				}
			}
            /// <summary>
            /// The languages count constraint.
            /// </summary>
			public static string LanguagesCountConstraint{
				get{ return Localization.Translate ("You can select up to two languages"); }
			}
            /// <summary>
            /// The selected from languages.
            /// </summary>
			public static string SelectedFromLanguages{
				// The leading space separates this text from whatever precedes it; the "2" matches
				// the limit stated in LanguagesCountConstraint and CanNotSelectMoreLangs.
				get{ return Localization.Translate (" of 2 languages:"); }
			}
            /// <summary>
            /// The no senses.
            /// </summary>
			public static string NoSenses{ get { return Localization.Translate("No senses"); } }
			/// <summary>
			/// The no words found title.
			/// </summary>
			public static string NoWordsFoundTitle 
			{ 
				get
				{
					return Localization.Translate("Sorry, we couldn't find any entries!");
				} 
			}
			/// <summary>
			/// NoWordsFoundTitle + Check Spelling Or Request Word
			/// </summary>
			public static string NoWordsFoundFull
			{ get { return String.Format ("{0}\n{1}", NoWordsFoundTitle, CheckSpellingOrRequestWord); }}
			/// <summary>
			/// The learn progress title.
			/// </summary>
            public static string LearnProgressTitle
			{ 
				get
				{
					// The trailing space makes this a different text from LearnProgressTitleColon;
					// the two are translated independently.
					return Localization.Translate("Learning progress ");
				}
			}
            /// <summary>
            /// The learn progress title colon.
            /// </summary>
			public static string LearnProgressTitleColon
			{ 
				get
				{
					return Localization.Translate("Learning progress:");
				}
			}
            /// <summary>
            /// The review progress title.
            /// </summary>
			public static string ReviewProgressTitle
			{ 
				get
				{
						// The trailing space makes this a different text from
						// ReviewProgressTitleColon; the two are translated independently.
						return Localization.Translate("Review progress ");
				}
			}
			/// <summary>
			/// The review progress title colon.
			/// </summary>
			public static string ReviewProgressTitleColon
			{ 
				get
				{
						return Localization.Translate("Review progress:");
				}
			}
            /// <summary>
            /// The no translation.
            /// </summary>
            public static string NoTranslation{ get {
					return Localization.Translate ("No translation");
				} }
            /// <summary>
            /// The no senses in dictionary found.
            /// </summary>
			public static string NoSensesInDictionaryFound{ get {
					return Localization.Translate ("This dictionary does not contain any senses for the selected word");
				} }
			public static string TranslationAvailableInFullDictionary
			{get { return Localization.Translate ("Translation available in full dictionary"); } }
            /// <summary>
            /// The supported languages.
            /// </summary>
			public static string SupportedLanguages{ get{ return Localization.Translate ("Supported languages:"); } }
            /// <summary>
            /// The senses count in full dictionary.
            /// </summary>
			public static string SensesCountInFullDictionary
			{
				get
				{ 
						// Returned unformatted; the caller must format it with an integer, because
						// "D" rejects floating-point values. 5 gives "5 word sense(s) available in
						// full dictionary".
						return Localization.Translate("{0:D} word sense(s) available in full dictionary");
				}
			}
            /// <summary>
            /// The buy dictionary.
            /// </summary>
			public static string BuyDictionary
					{
						get{ return Localization.Translate ("Buy dictionary"); }
				}
            /// <summary>
            /// The Maximum 2 languages.
            /// </summary>
			public static string CanNotSelectMoreLangs{ get{ return Localization.Translate ("Can't select more than 2 languages"); } }
            /// <summary>
            /// The filter dictionary entries by.
            /// </summary>
			public static string FilterDictionaryEntriesBy
			{
				get{ return Localization.Translate ("Filter dictionary entries by:"); }
			}
            /// <summary>
            /// The click on an individual word.
           /// </summary>
			public static string ClickOnAnIndividualWord
			{ 
				get
				{
						return Localization.Translate("Tap any word to see the dictionary entry.");
				}
			}
            /// <summary>
            /// The found no words.
            /// </summary>
			public static string FoundNoWords
			{
				get{
					return Localization.Translate ("Sorry, we couldn't find any entries!");}
			}
			/// <summary>
			/// Check spelling text for the request a word screen and alert.
			/// </summary>
			public static string CheckSpelling
			{
				get
				{
						// The trailing space is what separates this from RequestWordButtonTitle
						// when the two are joined in CheckSpellingOrRequestWord.
						return Localization.Translate("Please try again or ");
				}
			}
			/// <summary>
			/// The request word button title.
			/// </summary>
			public static string RequestWordButtonTitle
			{
				get
				{ 
						return Localization.Translate("request a word");
				}
			}
            /// <summary>
            /// Connect to teh internern to search online.
            /// </summary>
			public static string ConnectToTheInternerToSearchOnline
			{ 
				get
				{
						// The trailing space separates this from RequestWordButtonTitle when the
						// two are joined in ConnectToTheInrnertOrRequestWord.
						return Localization.Translate("Please connect to the internet to search online or you can ");
				}
			}
			/// <summary>
			/// Check the spelling or dictionary filters.
			/// </summary>
			public static string CheckSpellingOrFilters
			{ 
				get{ return Localization.Translate("Please check your spelling. We will be adding more words with the next update."); }
			}
			/// <summary>
			/// Check CheckSpelling + RequestWordButtonTitle + dot
			/// </summary>
			public static string CheckSpellingOrRequestWord
			{ get { return Localization.Translate ("{0}{1}.", CheckSpelling, RequestWordButtonTitle); } }
			/// <summary>
			/// Connect To The Interner Or Request Word
			/// </summary>
			public static string ConnectToTheInrnertOrRequestWord
			{ get { return Localization.Translate ("{0}{1}.", ConnectToTheInternerToSearchOnline, RequestWordButtonTitle); } }
            /// <summary>
            /// The multilingual dictionary.
            /// </summary>
			public static string MultilingualDictionary
			{ 
				get
				{
					return Localization.Translate("Translations");
				}
			}
			/// <summary>
			/// The translation available.
			/// </summary>
			public static string TranslationAvailable
			{ 
				get
				{ 
					return Localization.Translate("Translation available");
				}
			}
			/// <summary>
			/// The sense available in dictionary.
			/// </summary>
			/// <returns>The available in dictionary.</returns>
			/// <param name="dictionaryName">Dictionary name.</param>
			public static string SenseAvailableInDictionary(string dictionaryName)
			{ 
				// The sentence is completed with the translated LearnMore text as {0}.
				return Localization.Translate("Sense available in full version. {0}", LearnMore);
			}
            /// <summary>
            /// The language available in full version.
            /// </summary>
			public static string LanguageAvailableInFullVersion
			{ 
				get{ return Localization.Translate("Purchase the subscription to search for words in your language(s). {0}", MoreInfo); }
			}
			/// <summary>
			/// The learn more.
			/// </summary>
			public static string LearnMore
			{	
				get
				{
					return Localization.Translate ("Learn more.");
				}
			}
			/// <summary>
			/// The more info.
			/// </summary>
			public static string MoreInfo
			{	
				get
				{
					return Localization.Translate ("");
				}
			}
			/// <summary>
			/// The no definition.
			/// </summary>
			public static string NoDefinition
			{ 
				get
				{ 
					return Localization.Translate("Definition is not available");
				}
			}
            /// <summary>
            /// The spelling.
            /// </summary>
			public static string Spelling
			{ 
				get
				{
					return Localization.Translate ("spelling"); 
				}
			}
            /// <summary>
            /// The set the filter to all words.
            /// </summary>
			public static string SetTheFilter
			{ 
				get
				{
					return Localization.Translate ("set the filter to 'All words'"); 
				}
			}
            /// <summary>
            /// The select topics title.
            /// </summary>
			public static string SelectTopicsTitle
			{ 
				get
				{
						return Localization.Translate("Select preferred topics:");
				}
			}
            /// <summary>
            /// The technical term.
            /// </summary>
			public static string TechnicalTerm{ get{ return Localization.Translate ("technical term"); } }
            /// <summary>
            /// The request word title.
            /// </summary>
			public static string RequestWordTitle{ get{ return Localization.Translate ("Request word"); } }
            /// <summary>
            /// The request word spelling alert.
            /// </summary>
			public static string RequestWordSpellingAlert{ get{ return Localization.Translate ("Please make sure you have spelled the word you are looking for correctly."); } }
            /// <summary>
            /// The request word finished alert.
            /// </summary>
			public static string RequestWordFinishedAlert{ get{ return Localization.Translate ("Thank you for requesting this word – we will consider adding it to the dictionary."); } }
            /// <summary>
            /// The autodetect.
            /// </summary>
            public static string AutoDetect
            {
                get
                {
				return Localization.Translate ("Auto-detect");
			}
            }
            /// <summary>
            /// The detect language.
            /// </summary>
            public static string DetectLanguage { get { return Localization.Translate("Detect language"); } }
            /// <summary>
            /// The choose a language.
            /// </summary>
            public static string ChooseALanguage { get { return Localization.Translate("Choose a language"); } }
            /// <summary>
            /// The dont have this language yet.
            /// </summary>
			public static string DontHaveThisLanguageYet
			{
				get{ return Localization.Translate ("Sorry, we do not support this language yet."); }
			}
			public static string ToLookUpThisWordAddLanguage
				{
					// Returned unformatted; the caller supplies the language name for {0}.
					get{ return Localization.Translate ("To look up this word please add {0} to your list of languages."); }
				}
			public static string RemoveLanguageConfiramtionMessage
			{
				get{ return Localization.Translate ("Are you sure you want to remove this language?");}
			}
			public static string RemoveLanguageConfiramtionTitle
			{
				get{ return Localization.Translate ("Remove language?");}
			}
		}
		/// <summary>
		/// Localized texts for Wizard
		/// </summary>
		public static class Wizard
		{
            /// <summary>
            /// The my word lists.
            /// </summary>
            public static string MyCoursebooks
			{
				get{ return Localization.Translate ("My word lists"); }
			}
            /// <summary>
            /// The add word lists.
            /// </summary>
            public static string AddCoursebooks
			{
				get{ return Localization.Translate ("Add word lists"); }
			}
            /// <summary>
            /// The try for free.
            /// </summary>
            public static string TryForFree
			{
				get{ return Localization.Translate ("Try for free"); }
			}
            /// <summary>
            /// The buy.
            /// </summary>
            public static string Buy
			{
				get{ return Localization.Translate ("Buy"); }
			}
            /// <summary>
            /// The deactivate message.
            /// </summary>
            public static string DeactivateMessage
			{
				get{ return Localization.Translate ("Are you sure you want to remove this word list from practice?"); }
			}
            /// <summary>
            /// The deactivate title.
            /// </summary>
            public static string DeactivateTitle
			{
				get{ return Localization.Translate ("Remove word list?"); }
			}
            /// <summary>
            /// The select coursebook series.
            /// </summary>
            public static string SelectCoursebookSeries
			{
				get{ return Localization.Translate ("Select word list set"); }
			}
            /// <summary>
            /// The select coursebook.
            /// </summary>
            public static string SelectCoursebook
			{
				get{ return Localization.Translate ("Select word list"); }
			}
            /// <summary>
            /// The max books message.
            /// </summary>
			public static string MaxBooksMessage
			{
				get{ return Localization.Translate ("You can select up to 10 word lists. If you would like to activate this word list, please deactivate another word list first."); }
			}
		}
		public static class Profile
		{
            /// <summary>
            /// The name.
            /// </summary>
			public static string Name{ get { 
						return Localization.Translate ("Name");
				}
			}
            /// <summary>
            /// The first name.
            /// </summary>
			public static string FirstName
			{
				get{ return Localization.Translate ("First name"); }
			}
			
			/// <summary>
			/// The general info.
			/// </summary>
			public static string GeneralInfo{ get { 
					return Localization.Translate ("General info");
				} }
            /// <summary>
            /// The last name.
            /// </summary>
			public static string LastName
			{
				get{ return Localization.Translate ("Last name"); }
			}
            /// <summary>
            /// The your language.
            /// </summary>
			public static string YourLanguage{ get {
					return Localization.Translate ("Your language");
				} }
			/// <summary>
			/// The newsletter.
			/// </summary>
			public static string Newsletter
			{
				get
				{ 
						return Localization.Translate("Newsletter");
				}
			}
            /// <summary>
            /// The your language question.
            /// </summary>
			public static string YourLanguageQuestion{ get {
					return Localization.Translate ("Choose your language:");
				} }
            /// <summary>
            /// The confirm password.
            /// </summary>
			public static string ConfirmPassword{ get{ return Localization.Translate ("Confirm password"); } }
			/// <summary>
			/// The password must contain letters and spaces.
			/// </summary>
			public static string PasswordRequirements{ get{ return Localization.Translate ("Password (6–12 characters)"); } }
            /// <summary>
            /// The enter name.
            /// </summary>
			public static string EnterName
			{
				get{ return Localization.Translate ("Please enter your name"); }
			}
            /// <summary>
            /// The user description question.
            /// </summary>
			public static string UserDescriptionQuestion
			{
				get{ return Localization.Translate ("Which statement best describes you?"); }
			}
            /// <summary>
            /// The select language and submit.
            /// </summary>
			public static string SelectLanguageAndSubmit
			{
				get{ return Localization.Translate ("Please select your language and submit"); }
			}
            /// <summary>
            /// The select your language.
            /// </summary>
			public static string SelectYourLanguage
			{
				get{ return Localization.Translate ("Select your language"); }
			}
            /// <summary>
            /// The coursebook question.
            /// </summary>
			public static string CoursebookQuestion
			{
				get{ return Localization.Translate ("Choose your content:"); }
			}
            /// <summary>
            /// The badge name.
            /// </summary>
			public static string BadgeName
			{
				get{ return Localization.Translate("Badge name"); }
			}
			/// <summary>
			/// The username.
			/// </summary>
			public static string Username
			{
				get{ return Localization.Translate("Username"); }
			}
            /// <summary>
            /// The select language.
            /// </summary>
			public static string SelectLanguage
			{
				get{ return Localization.Translate ("Select language"); }
			}
            /// <summary>
            /// The please select language.
            /// </summary>
			public static string PleaseSelectLanguage
			{
				get{ return Localization.Translate ("Please select your language"); }
			}
            /// <summary>
            /// The language selection.
            /// </summary>
			public static string LanguageSelection
			{
				get{ return Localization.Translate ("Language selection"); }
			}
            /// <summary>
            /// The confirm login.
            /// </summary>
			public static string ConfirmLogin
				{
					get{ return Localization.Translate ("Confirm login"); }
				}
			/// <summary>
			/// The token sign alert message.
			/// </summary>
			public static string TokenSignAlertMessage
			{ get { return Localization.Translate ("Tap Continue to log in via the link you used. Do you want to proceed?"); } }
			/// <summary>
			/// The token sign anonym alert message.
			/// </summary>
			public static string TokenSignAnonymAlertMessage
			{ get { return Localization.Translate ("Tap Continue to log in via the link you used. All the learning progress on this device will be lost. Do you want to proceed?"); } }
            /// <summary>
            /// Localization strings for Subscription settings
            /// </summary>
			public static class Subscription
			{
                /// <summary>
                /// The month.
                /// </summary>
                public static string Month
				{
					get
					{ 
						return Localization.Translate("per month");
					}
				}
                /// <summary>
                /// The year.
                /// </summary>
                public static string Year
				{
					get
					{ 
						return Localization.Translate("per year");
					}
				}
                /// <summary>
                /// The time unit.
                /// </summary>
                public static string Months
				{
					get
					{ 
						return Localization.Translate("months");
					}
				}
                /// <summary>
                /// The already subscribed.
                /// </summary>
                public static string AlreadySubscribed
				{
					get
					{ 
						return Localization.Translate("You have subscribed");
					}
				}
                /// <summary>
                /// The subscription expired.
                /// </summary>
                public static string SubscriptionExpired
				{
					get
					{ 
						return Localization.Translate("Subscription has ended");
					}
				}
                /// <summary>
                /// The trial ends in.
                /// </summary>
                public static string TrialEndsIn
				{
					get
					{ 
						return Localization.Translate("Trial period ends in");
					}
				}
                /// <summary>
                /// The trial title.
                /// </summary>
                public static string TrialTitle
				{
					get
					{ 
						return Localization.Translate("Trial");
					}
				}
                /// <summary>
                /// The label showing loading options.
                /// </summary>
                public static string Loading
				{
					get
					{ 
						return Localization.Translate("Loading...");
					}
				}
                /// <summary>
                /// The already subscribed question.
                /// </summary>
                public static string AlreadySubscribedQuestion
				{
					get
					{ 
						return Localization.Translate("Do you already have a subscription? ");
					}
				}
                /// <summary>
                /// The restore purchases.
                /// </summary>
                public static string RestorePurchases
				{
					get
					{ 
						return Localization.Translate("Restore purchases");
					}
				}
                /// <summary>
                /// The register now question.
                /// </summary>
                public static string RegisterNowQuestion
				{
					get
					{ 
						return Localization.Translate("You need to register to purchase a subscription. Register now?");
					}
				}
                /// <summary>
                /// The cant purchase iTunes.
                /// </summary>
                public static string CannotPurchase
				{
					get
					{ 
						return Localization.Translate("Purchase failed. Please check your iTunes account in Settings.");
					}
				}
                /// <summary>
                /// The subscription plans.
                /// </summary>
				public static string SubscriptionPlans
				{
					get{ return Localization.Translate ("Subscription plans"); }
				}
			public static string PurchaseFullVersion
			{
				get{ return Localization.Translate ("Purchase full version"); }
			}
                /// <summary>
                /// Alert when product id is not registered in android
                /// </summary>
                public static string ProductNotAvailable
                {
                    get { return Localization.Translate("The selected product is not available for purchase on Google Play. Please contact support.");}
                }
                /// <summary>
                /// The payment detailnavigation title.
                /// </summary>
                public static string PaymentDetailnavigationTitle
				{
					get
					{ 
						return Localization.Translate("Subscription Details");
					}
				}
                /// <summary>
                /// The payments title.
                /// </summary>
                public static string PaymentsTitle
				{
					get
					{ 
						return Localization.Translate("Payments");
					}
				}
                /// <summary>
                /// The subscription validation in progress.
                /// </summary>
                public static string SubscriptionValidationInProgress
                {
                    get { return Localization.Translate("Subscription validation still in progress...");}
                }

                /// <summary>
                /// The benefit.
                /// </summary>
                public static class Benefit
				{
                    /// <summary>
                    /// The title.
                    /// </summary>
                    public static string Title
					{
						get{ return Localization.Translate ("Full version benefits:"); }
					}
                    /// <summary>
                    /// The full version features.
                    /// </summary>
                    public static string FullVersionFeatures
					{
						get{ return Localization.Translate ("Full version"); }
					}
                    /// <summary>
                    /// The improve english.
                    /// </summary>
						public static string ImproveEnglish
						{
						get{ return Localization.Translate ("Improve my general English vocabulary"); }
						}
						public static string TrackProgress
						{
						get{ return Localization.Translate ("Track your learning progress and target problem areas"); }
						}
				}
			}
            /// <summary>
            /// The badge info.
            /// </summary>
			public static class BadgeInfo
			{
                /// <summary>
                /// The daily xp increase.
                /// </summary>
                public static string DailyXPIncrease
					{
					get{ return Localization.Translate ("Daily XP increase"); }
					}
                /// <summary>
                /// The concentration.
                /// </summary>
                public static string Concentration
					{
					get{ return Localization.Translate ("Concentration"); }
					}
                /// <summary>
                /// The on target.
                /// </summary>
				public static string OnTarget
					{
						get{ return Localization.Translate ("On target"); }
					}
                /// <summary>
                /// The all due.
                /// </summary>
				public static string AllDue
					{
						get{ return Localization.Translate ("All today's words practised"); }
					}
                /// <summary>
                /// The extra mile.
                /// </summary>
                public static string ExtraMile
					{
						get{ return Localization.Translate ("Extra mile"); }
					}
                /// <summary>
                /// The days in a row.
                /// </summary>
				public static string DaysInARow
					{
						get{ return Localization.Translate ("Days in a row"); }
					}
                /// <summary>
                /// The my achievements.
                /// </summary>
				public static string MyAchievements
					{
					get{ return Localization.Translate ("My achievements"); }
					}
			}
		}
        /// <summary>
        /// The first launch.
        /// </summary>
		public static class FirstLaunch
        {
				public static string SurveyAlreadyCompleted{
					get{ return Localization.Translate ("You have already completed the survey"); }
			}
            /// <summary>
            /// The start tutorial button title.
            /// </summary>
			public static string StartTutorialButtonTitle
            {
                get
                {
                    return Localization.Translate("Get started");
                }
            }
            /// <summary>
            /// The agreement.
            /// </summary>
			public static class Agreement
			{
                /// <summary>
                /// The app purpose note.
                /// </summary>
				public static string AppPurposeNote
				{
					get{ return Localization.Translate ("Please note that this app is intended for intermediate learners of English"); }
				}
                public static string FirstSetupCompleted
				{
					get{ return Localization.Translate ("Everything is ready for you to start practising"); }
				}
                public static string Disclaimer
                {
                    get {
                        return Localization.Translate ("Disclaimer");
                    }
                }
                public static string Agreed
                {
                    get {
                        return Localization.Translate ("I acknowledge");
                    }
                }
                /// <summary>
                /// The terms and conditions.
                /// </summary>
                public static string TermsAndConditions
                {
                    get {
                        return Localization.Translate ("Terms and Conditions");
                    }
                }
                /// <summary>
                /// The confirm terms and conditions.
                /// </summary>
                public static string ConfirmTermsAndConditions
                {
                    get {
                        return Localization.Translate ("Confirm Terms & Conditions");
                    }
                }
                /// <summary>
                /// The privacy policy.
                /// </summary>
                public static string PrivacyPolicy
                {
                    get {
                        return Localization.Translate ("Privacy Policy");
                    }
                }
                /// <summary>
                /// The i accept the.
                /// </summary>
                public static string IAcceptThe
                {
                    get {
						return Localization.Translate ("I accept the ");
                    }
                }
                /// <summary>
                /// By tapping agree.
                /// </summary>
                public static string ByTappingAgree
                {
                    get {
						return Localization.Translate ("By tapping ‘Agree’ you agree to our ");
                    }
                }
                /// <summary>
                /// I accept terms.
                /// </summary>
                /// <value>I accept terms.</value>
                public static string IAcceptTerms
                {
                    get{ return IAcceptThe + TermsAndConditions + "."; }
                }
                /// <summary>
                /// Tapping agree to T and C.
                /// </summary>
                /// <value>The tapping agree to t and C.</value>
                public static string TappingAgreeToTC
                {
                    // This joins the pieces with + as IAcceptTerms does, but ends with ". " so
                    // further text can follow on the same line. The English result is "By tapping
                    // ‘Agree’ you agree to our Terms and Conditions. ".
                    get{ return ByTappingAgree + TermsAndConditions + ". "; }
                }
                /// <summary>
                /// For more information about look at.
                /// </summary>
                /// <value>For more information about look at.</value>
                public static string ForMoreInformationAboutLookAt
                {
                    // The trailing space separates this word from PrivacyPolicy when
                    // MoreInfoAboutPrivacyPolicy joins them.
                    get { return Localization.Translate ("Our "); }
                }
                /// <summary>
                /// This sets out your rights to object.
                /// </summary>
                /// <value>This sets out your rights to object.</value>
                public static string ThisSetsOutYourRightsToObject
                {
                    get {
						// The leading space separates this sentence from PrivacyPolicy when the
						// pieces are joined.
						return Localization.Translate (" sets out how Dorlezo University Press handles your personal information, and your rights to object to your personal information being used for marketing to you or being processed as part of our business activities. We will only use your personal information for providing you with this service.");
					}
				}
                /// <summary>
                /// More info about privacy policy.
                /// </summary>
                /// <value>More info about privacy policy.</value>
                public static string MoreInfoAboutPrivacyPolicy
                {
                    get { return Localization.Translate (ForMoreInformationAboutLookAt + PrivacyPolicy + ThisSetsOutYourRightsToObject); }
                }
			}
            /// <summary>
            /// The downloading.
            /// </summary>
			public static class Downloading
			{
                /// <summary>
                /// The syncronizing user data.
                /// </summary>
				public static string SyncronizingUserData
				{
					get{ return Localization.Translate ("Loading..."); }
				}
                /// <summary>
                /// The app starting.
                /// </summary>
                public static string AppStarting
				{
					get{ return Localization.Translate ("Starting app"); }
				}
                /// <summary>
                /// The downloading dictionary.
                /// </summary>
                public static string DownloadingDictionary
				{
					get{ return Localization.Translate ("Downloading content"); }
					}
			public static string Cancelled
				{
					get{ return Localization.Translate ("Download cancelled"); }
					}

			public static string Stoped
				{
					get{ return Localization.Translate ("Download stopped"); }
					}
			public static string CalculatingSize
				{
					get{ return Localization.Translate ("Calculating size..."); }
					}
			public static string CancelQuestion
				{
					get{ return Localization.Translate ("Cancel download?"); }
					}

			public static string StopQuestion
				{
					get{ return Localization.Translate ("Stop download?"); }
					}

			public static string DownloadError
				{
					get{ return Localization.Translate ("Download error"); }
					}
			/// <summary>
			/// Download error. Retrying...
			/// </summary>
			public static string DownloadErrorRetry
			{
				get{ return Localization.Translate ("Download error. Retrying..."); }
			}
			/// <summary>
			/// The app already has a dictionary? message.
			/// </summary>
			public static string AppRequiresDictionary
			{
				get{ return Localization.Translate ("The app requires at least one dictionary to start."); }
			}
			/// <summary>
			/// The continue.
			/// </summary>
			public static string Continue
			{
				get{ return Localization.Translate ("Continue"); }
			}
			/// <summary>
			/// The cancel download.
			/// </summary>
				public static string Cancel
				{
					get{ return Localization.Translate ("Cancel download"); }
				}
				/// <summary>
				/// The stop download.
				/// </summary>
				public static string Stop
				{
					get{ return Localization.Translate ("Stop download"); }
				}
				/// <summary>
				/// The check connection.
				/// </summary>
				public static string CheckConnection
				{
					get{ return Localization.Translate ("Please check your Internet connection to download the dictionary and start the app."); }
				}
				/// <summary>
				/// The not enough space.
				/// </summary>
				public static string NotEnoughSpace
				{
					get{ return Localization.Translate ("Not enough space"); }
				}
				/// <summary>
				/// The exit.
				/// </summary>
				public static string Exit
				{
					get{ return Localization.Translate ("Exit"); }
				}
				/// <summary>
				/// The cancel warning.
				/// </summary>
				public static string CancelWarning
				{
					// Only the first sentence is translated here; AppRequiresDictionary is
					// translated in its own getter and added after a blank line, so the two always
					// appear in that order.
					get{ return Localization.Translate ("Application will exit then and you can download the dictionary on the next app launch.") + "\n\n" + AppRequiresDictionary; }
				}
				/// <summary>
				/// The extracting.
				/// </summary>
				public static string Extracting
				{
					get{ return Localization.Translate ("Extracting..."); }
				}
				/// <summary>
				/// The checking available space.
				/// </summary>
				public static string CheckingAvailableSpace
				{
					get{ return Localization.Translate ("Checking available space"); }
				}
				/// <summary>
				/// The additional space needed.
				/// </summary>
				/// <returns>The space needed.</returns>
				/// <param name="size">Size.</param>
				public static string AdditionalSpaceNeeded(double size){ return Localization.Translate("Additional {0} MB required to install the dictionary. Please free up some space to proceed.",size);}
			/// <summary>
			/// Alert question to proceed downloading translation.
			/// </summary>
			/// <returns>The translation alert title.</returns>
			/// <param name="language">Language.</param>
			public static string DownloadTranslationAlertTitle(string language) { return Localization.Translate ("Download English-{0} translations?", language); }
			/// <summary>
			/// Alert.
			/// </summary>
			/// <returns>The translation alert text.</returns>
			/// <param name="archivedSizeInMb">Download size in MB.</param>
			/// <param name="plainSizeInMb">Installed size in MB.</param>
			public static string DownloadTranslationAlertText(string archivedSizeInMb, string plainSizeInMb){ return Localization.Translate ("This language is {0} MB to download and will use {1} MB of space on your device.", archivedSizeInMb, plainSizeInMb); }
		}
		}
			/// <summary>
			/// For the authorization section
			/// </summary>
		public static class Autorization
		{
			public static class Promo
			{
				/// <summary>
				/// The title.
				/// </summary>
				public static string Title
				{
					get{ return Localization.Translate ("Please enter an access code to unlock the app:"); }
				}
				/// <summary>
				/// The placeholder.
				/// </summary>
				public static string Placeholder
				{
					get{ return Localization.Translate ("Access code"); }
				}
				/// <summary>
				/// The support button title.
				/// </summary>
				public static string SupportButtonTitle
				{
					get{ return Localization.Translate ("Contact support"); }
				}
				/// <summary>
				/// The support email subject.
				/// </summary>
				public static string SupportEmailSubject
				{
					get{ return Localization.Translate ("App Support"); }
				}
				/// <summary>
				/// The start button title.
				/// </summary>
				public static string StartButtonTitle
				{
					get{ return Localization.Translate ("Get started"); }
				}
				/// <summary>
				/// The title support.
				/// </summary>
				public static string TitleSupport
				{
					get{ return Localization.Translate ("If you are having problems with unlocking the app, please contact our support:"); }
				}
				/// <summary>
				/// The wrong promo code.
				/// </summary>
				public static string WrongPromoCode
				{
					get{ return Localization.Translate ("Sorry, this code doesn’t exist or has already been used."); }
				}
			}
            /// <summary>
            /// The sign in.
            /// </summary>
			public static class SignIn
			{
                /// <summary>
                /// The sign in title.
                /// </summary>
                public static string SignInTitle
				{
					get{ return Localization.Translate ("Sign in"); }
				}
                /// <summary>
                /// The email.
                /// </summary>
                public static string Email
				{
					get{ return Localization.Translate ("Email"); }
				}
                /// <summary>
                /// The password.
                /// </summary>
                public static string Password
				{
					get{ return Localization.Translate ("Password"); }
				}
                /// <summary>
                /// The sign in facebook.
                /// </summary>
                public static string SignInFacebook
				{
					get{ return Localization.Translate ("Sign in with Facebook"); }
				}
                /// <summary>
                /// The sign in with email.
                /// </summary>
                public static string SignInEmail
				{
					get{ return Localization.Translate ("Sign in with email"); }
				}
                /// <summary>
                /// The login failed question.
                /// </summary>
                public static string LoginFailedQuestion
				{
					get{ return Localization.Translate ("Login failed. Continue anyway?"); }
				}
                /// <summary>
                /// The forgot password.
                /// </summary>
                public static string ForgotPassword
				{
					get{ return Localization.Translate ("Forgot password?"); }
				}
                /// <summary>
                /// The enter your email.
                /// </summary>
                public static string EnterYourEmail
				{
					get{ return Localization.Translate ("Enter your email address"); }
				}
                /// <summary>
                /// The continue.
                /// </summary>
                public static string Continue
				{
					get{ return Localization.Translate ("Continue"); }
				}
				/// <summary>
				/// The ordinal.
				/// </summary>
				public static string OR
				{
					get{ return Localization.Translate ("Or"); }
				}

                /// <summary>
                /// The incorrect password.
                /// </summary>
                public static string IncorrectPassword
				{
					get{ return Localization.Translate ("Incorrect password"); }
				}
                /// <summary>
                /// The skip registration.
                /// </summary>
                public static string SkipRegistration
				{
					get{ return Localization.Translate ("Skip registration"); }
				}
			}
            /// <summary>
            /// The sign up.
            /// </summary>
			public static class SignUp
			{
			/// <summary>
			/// Returns localized string of value "Sign up page title"
			/// </summary>
			public static string SignUpTitle{
					get{ return Localization.Translate ("Sign up");}
			}
				/// <summary>
				/// The create account.
				/// </summary>
				public static string CreateAccount
				{
					get{ return Localization.Translate ("Create an account"); }
				}
				/// <summary>
				/// The discard progress question.
				/// </summary>
				public static string DiscardProgressQuestion
				{
					get{ return Localization.Translate ("Discard progress?"); }
				}
				public static string ReturnToHome
				{
					get{ return Localization.Translate ("Return to previous screen"); }
				}
				/// <summary>
				/// The thanks.
				/// </summary>
				public static string Thanks
				{
					get{ return Localization.Translate ("Thank you for registering"); }
				}
			/// <summary>
			/// The first and last name.
			/// </summary>
			public static string FirstAndLastName
			{
				get{ return Localization.Translate ("First & last name"); }
			}
			/// <summary>
			/// The email.
			/// </summary>
			public static string Email
			{
				get{ return Localization.Translate ("Email"); }
			}
			/// <summary>
			/// The your language.
			/// </summary>
			public static string YourLanguage
			{
				get{ return Localization.Translate ("Your language"); }
			}
			/// <summary>
			/// The next.
			/// </summary>
			public static string Next
			{
				get{ return Localization.Translate ("Next"); }
			}
			/// <summary>
			/// The finish.
			/// </summary>
			public static string Finish
			{
				get{ return Localization.Translate ("Finish"); }
			}
				/// <summary>
				/// The click link.
				/// </summary>
				public static string ClickLink
				{
					get{ return Localization.Translate ("Please click on the link we have emailed you to confirm your registration."); }
				}
				/// <summary>
				/// The goal improve english.
				/// </summary>
				public static string GoalImproveEnglish
				{
					get{ return Localization.Translate ("Improve my general English vocabulary"); }
				}
				/// <summary>
				/// The goal exam preparing.
				/// </summary>
				public static string GoalExamPreparing
				{
					get{ return Localization.Translate ("Prepare for an English exam"); }
				}
				/// <summary>
				/// The newsletter.
				/// </summary>
				public static string Newsletter
				{
					get{ return Localization.Translate ("Yes, I would like to receive the newsletter!"); }
				}
				/// <summary>
				/// The updates wellerel.
				/// </summary>
				public static string UpdatesWellerel
				{
					get{ return Localization.Translate ("Yes, I'd like to receive updates and special offers from Wellerel!"); }
				}
				/// <summary>
				/// The passwords do not match.
				/// </summary>
				public static string PasswordsDoNotMatch
				{
					get{ return Localization.Translate ("Passwords do not match"); }
				}
				/// <summary>
				/// The password confirmed.
				/// </summary>
				public static string PasswordConfirmed
				{
					get{ return Localization.Translate ("Password confirmed"); }
				}
				/// <summary>
				/// The confirm password.
				/// </summary>
				public static string ConfirmPassword
				{
					get{ return Localization.Translate ("Confirm password"); }
				}
				/// <summary>
				/// The password restrictions.
				/// </summary>
				public static string PasswordRestrictions
				{
					get{ return Localization.Translate ("Password cannot contain any special characters or is too short"); }
				}
				/// <summary>
				/// The learning language.
				/// </summary>
				public static string LearningLanguage
				{
					get{ return Localization.Translate ("Learning language"); }
				}
				/// <summary>
				/// The preparing first launch.
				/// </summary>
				public static string PreparingFirstLaunch
				{
					get{ return Localization.Translate ("We are configuring the app for the first launch"); }
				}
			/// <summary>
			/// The name default.
			/// </summary>
			public static string NameDefault{
				// Returned unformatted; the caller puts a name into {0}. The trailing space is
				// part of the text sent.
				get{ return Localization.Translate ("{0} (default) "); }
			}
			}
			/// <summary>
			/// For the Forgot password section
			/// </summary>
			public static class ForgotPassword
			{
				/// <summary>
				/// The password reminder.
				/// </summary>
				public static string PasswordReminder
				{
					get{ return Localization.Translate ("Forgot password"); }
				}
				/// <summary>
				/// The password reset.
				/// </summary>
				public static string PasswordReset
				{
					get{ return Localization.Translate ("Password reset"); }
				}
				/// <summary>
				/// The password reset sent.
				/// </summary>
				public static string PasswordResetSent
				{
					get{ return Localization.Translate ("Password reset sent"); }
				}
				/// <summary>
				/// The forgot password question.
				/// </summary>
				public static string ForgotPasswordQuestion
				{
					get{ return Localization.Translate ("Forgot your password? No problem. Enter your email address and we will send you a link to reset your password."); }
				}
			public static string ForgotPasswordQuestionNewPassword
			{
					get{ return Localization.Translate ("Forgot password? No problem - enter your email and we will send you a new password within an hour"); }
			}
				/// <summary>
				/// The enter email.
				/// </summary>
				public static string EnterEmail
				{
					get{ return Localization.Translate ("Please enter your email address"); }
				}
				/// <summary>
				/// The enter password.
				/// </summary>
				public static string EnterPassword
				{
					get{ return Localization.Translate ("Please enter your password"); }
				}
				/// <summary>
				/// The contact support.
				/// </summary>
				public static string ContactSupport
				{
					get{ return Localization.Translate ("Contact support"); }
				}
				/// <summary>
				/// The configure email.
				/// </summary>
				public static string ConfigureEmail
				{
					get{ return Localization.Translate ("Please configure an email account in your device settings"); }
				}
				/// <summary>
				/// The check email.
				/// </summary>
				public static string CheckEmail
				{
					get{ return Localization.Translate ("We have sent you an email with a link to reset your password. Please check your emails."); }
				}
				/// <summary>
				/// The email sent.
				/// </summary>
				public static string EmailSent
				{
					get{ return Localization.Translate ("Email sent"); }
				}
				/// <summary>
				/// The email sending cancelled.
				/// </summary>
				public static string EmailSendingCancelled
				{
					get{ return Localization.Translate ("You have cancelled sending this email."); }
				}
				/// <summary>
				/// The email draft saved.
				/// </summary>
				public static string EmailDraftSaved
				{
					get{ return Localization.Translate ("Draft email saved"); }
				}
				/// <summary>
				/// The send new password.
				/// </summary>
				public static string SendNewPassword
				{
					get{ return Localization.Translate ("Send new password"); }
				}
			public static string CheckEmailOrContactSupport
			{
					get{ return Localization.Translate ("Please check your emails for our password reset email – you should receive it within an hour.\n\nIf you're having any problems with our app, please contact support"); }
			}
			}
            /// <summary>
            /// The error.
            /// </summary>
			public static class Error
			{
				/// <summary>
				/// The email sending failed MSG.
				/// </summary>
				public static string EmailSendingFailed
				{
					get{ return Localization.Translate ("Email failed: an error occurred while trying to compose this email"); }
				}
			/// <summary>
			/// The wrong email message.
			/// </summary>
			public static string WrongEmail
			{
				get{ return Localization.Translate ("Wrong email"); }
			}
				/// <summary>
				/// The account doesn't exists.
				/// </summary>
				public static string AccountDoesNotExist
				{
					get{ return Localization.Translate ("A user account with this email address doesn't exist"); }
				}
				/// <summary>
				/// The password contains special chars error.
				/// </summary>
				public static string PasswordContainsSpecialChars
				{
					get{ return Localization.Translate ("Password cannot contain any special characters"); }
				}
				/// <summary>
				/// The Check credentials message
				/// </summary>
				public static string CheckCredentials
				{
					get{ return Localization.Translate ("Login failed. Please check your login details."); }
				}
				/// <summary>
				/// The login cancelled message
				/// </summary>
				public static string LoginCancelled
				{
					get{ return Localization.Translate ("Login cancelled."); }
				}
				/// <summary>
				/// The login denied message
				/// </summary>
				public static string LoginDenied
				{
					get{ return Localization.Translate ("Login denied."); }
				}
				/// <summary>
				/// The registration failed.
				/// </summary>
				public static string RegistrationFailed
				{
					get{ return Localization.Translate ("Registration failed. Please try again later"); }
				}
				/// <summary>
				/// If user tries to register account, which already exist
				/// </summary>
				/// <value>The user exists.</value>
				public static string UserExists
				{
					get{ return Localization.Translate ("User already exists"); }
				}
				/// <summary>
				/// If the user clicks the share button without sign in or register 
				/// </summary>
				public static string LoginToUseShareFeature
				{
					get { return Localization.Translate ("Please, sign in or register to use Share feature"); }
				}
                /// <summary>
                /// Alert message when resources are not downloaded to use share feature 
                /// </summary>
                public static string DownloadResourcesToUseShareFeature
                {
                    get { return Localization.Translate("Please, download resources to use Share feature"); }
                }
			}
		}
		/// <summary>
		/// Purchase failed or completed alerts
		/// </summary>
		public static class Purchase
		{
			public static string PurchasesRestored{ get{ return Localization.Translate ("Purchase(s) restored"); } }
			public static string RestorePurchaseSoon{ get{ return Localization.Translate ("Purchase(s) will be restored if available"); } }
			public static string NoPurchasesToRestore{ get{ return Localization.Translate ("No purchase(s) restored. If you have made a purchase and it doesn't appear, please contact support."); } }
            /// <summary>
            /// Short version. Buy for {0} {1}
            /// </summary>
            public static string BuyFor
            {
				// Returned unformatted with two placeholders that the caller fills in order, for
				// example a price and a currency.
				get{ return Localization.Translate ("Buy for {0} {1}"); }
			}
		}
        /// <summary>
        /// The onboarding.
        /// </summary>
		public static class Onboarding
		{		
			public static class Home
			{
				public static string DueItemsCountBadge
				{
					get
					{
							return Localization.Translate("This number shows you how many words you need to practise today.");
					}
				}
			}
			public static class Dictionary
			{
                /// <summary>
                /// The filter button.
                /// </summary>
				public static string FilterButton
				{
					get{ return Localization.Translate ("You can use filters to limit the search results."); }
				}
                /// <summary>
                /// The topics button.
                /// </summary>
				public static string TopicsButton
				{
					get{ return Localization.Translate ("Choose from more than 20 professional topics to prioritise related word senses."); }
				}
                /// <summary>
                /// The all in practice filter.
                /// </summary>
				public static string AllInPracticeFilter
				{
					get{ return Localization.Translate ("This filter shows you the words you have added to practice from the dictionary."); }
				}
                /// <summary>
                /// The key words filter.
                /// </summary>
				public static string KeyWordsFilter
				{
					get{ return Localization.Translate ("This filter shows you the most important words to learn in English."); }
				}		
				/// <summary>
				/// The select languages button.
				/// </summary>
				public static string SelectLanguagesButton
				{
					get{ return Localization.Translate ("Select up to two languages in addition to English and look up translations."); }
				}
                /// <summary>
                /// The add to practise button.
                /// </summary>
				public static string AddToPracticeButton
				{
					get{ return Localization.Translate ("Tap this button to practise words from the dictionary. The words will appear during your daily practice."); }
				}	
                /// <summary>
                /// The add remove button.
                /// </summary>
				public static string ToggleAddRemoveButton
				{
					get{ return Localization.Translate ("You can add a word to practice by activating it here."); }
				}	
                /// <summary>
                /// The senses part of speech label.
                /// </summary>
				public static string SensesPOSLabel
				{
					get{ return Localization.Translate ("Tap any part of speech to jump to the one you are looking for."); }
				}
                /// <summary>
                /// The practice tab.
                /// </summary>
				public static string PracticeTab
				{
					get{ return Localization.Translate ("Use this view to quickly test if you know the words by tapping the rows."); }
				}
			}
			public static class Coursebook
			{
                /// <summary>
                /// The unit item indicator.
                /// </summary>
				public static string UnitItemIndicator
				{
					get{ return Localization.Translate ("A green dot means the word is in the learning stage. A blue dot means that it is in the review stage and a grey dot means that it is not active."); }
				}
                /// <summary>
                /// The unit item image.
                /// </summary>
				public static string UnitItemImage
				{
					get{ return Localization.Translate ("A green dot means the unit is in the learning stage and a blue dot that it is in the review stage."); }
				}
                /// <summary>
                /// The edit button.
                /// </summary>
				public static string EditButton
				{
					get{ return Localization.Translate ("Tap the pen to remove units from practice."); }
				}
			}
			public static class Practice
			{
                /// <summary>
                /// All hints.
                /// </summary>
				public static string AllHints
				{
					get{ return Localization.Translate ("You can use hints to help you find the answer."); }
				}
                /// <summary>
                /// The hint price.
                /// </summary>
				public static string HintPrice
				{
					get{ return Localization.Translate ("Hints cost more Experience Points if they give you more information about the answer."); }
				}
                /// <summary>
                /// The give up.
                /// </summary>
				public static string GiveUp
				{
					get{ return Localization.Translate ("Tap to see the answer. You will not win any Experience Points."); }
				}
                /// <summary>
                /// The info button.
                /// </summary>
				public static string InfoButton
				{
					get{ return Localization.Translate ("Tap this button if you want to find out more about a word or remove it from practice."); }
				}
                /// <summary>
                /// The remove button.
                /// </summary>
				public static string RemoveButton
				{
					get{ return Localization.Translate ("Tap this button if you want to remove a word from practice."); }
				}
			}
			public static class Feedback
			{
                /// <summary>
                /// The batterfly wings.
                /// </summary>
				public static string BatterflyWings
				{
					get{ return Localization.Translate ("Tap the wings to find out how you can improve your answer."); }
				}
			}
			public static class Chat
			{
				public static string ForumLink
				{
					get{ return Localization.Translate ("Probiere doch einmal unser Nachhilfe-Forum aus."); }
				}
			}
		}
        /// <summary>
        /// Chat strings 
        /// </summary>
        public static class Chat
		{
			public static string ScreenTitle
			{
				get{ return Localization.Translate ("Chat");}
			}

				public static string  MessagerTitle(string chatType)
	{
			// chatType fills {0} between "Chat with" and "Teacher".
			return Localization.Translate ("Chat with {0} Teacher", chatType);
	}
            /// <summary>
            /// Chat Topics screen localization
            /// </summary>
            public static class Topics
			{
				public static string Description
				{
					get{ return Localization.Translate ("Choose the subject you want to get help with"); }
				}
                /// <summary>
                /// The go home button title.
                /// </summary>
				public static string GoHomeButtonTitle
				{
					get{ return Localization.Translate ("Go to home screen"); }
				}
                /// <summary>
                /// Text on subject buttons when trial intro enabled
                /// </summary>
                /// <returns>The text.</returns>
                /// <param name="days">Days.</param>
					public static string TrialText(int days)
				{
					// Only values above 1 use the numbered plural text. 1, 0 and negative numbers
					// all get the fixed one-day text: 3 gives "3 days trial" and 1 gives "1 day
					// trial".
					if (days > 1) {
							return Localization.Translate ("{0} days trial", days);
						} 
						return Localization.Translate ("1 day trial");
					}
			}
            /// <summary>
            /// Chat Actions localization
            /// </summary>
            public static class Actions
			{
                /// <summary>
                /// The call alert title.
                /// </summary>
                public static string CallAlertTitle
				{
					get{ return Localization.Translate ("Call teacher"); }
				}
				public static string Description
				{
					get{ return Localization.Translate ("Need help learning English? Ask a Fenteria teacher"); }
				}
				public static string TakePhoto
				{
					get{ return Localization.Translate ("Take a photo"); }
				}
				public static string Library
				{
					get{ return Localization.Translate ("Library"); }
				}
				public static string CallAction
				{
					get{ return Localization.Translate ("Call"); }
				}
			}
            /// <summary>
            /// The alert.
            /// </summary>
            public static class Alert
			{
                /// <summary>
                /// The registration success.
                /// </summary>
                public static string RegistrationSuccess
				{
					get{ return Localization.Translate ("Registration successful."); }
				}
                /// <summary>
                /// The chat topic blocked.
                /// </summary>
                public static string ChatTopicBlocked
				{
					get{ return Localization.Translate ("Subject is not purchased. Would you like to purchase it now?"); }
				}
				public static string ChatTopicForumBlocked
				{
					get{ 
						return Localization.Translate ("Forum feature for this topic is not purchased. Would you like to purchase it now?");
					}
				}
				public static string ChatTopicChatBlocked
				{
					get{ 
						return Localization.Translate ("Chat feature for this topic is not purchased. Would you like to purchase it now?");
					}
				}
				public static string ChatTopicCallBlocked
				{
					get{ 
						return Localization.Translate ("Call feature for this topic is not purchased. Would you like to purchase it now?");
					}
				}
                /// <summary>
                /// The welcome alert title.
                /// </summary>
                public static string WelcomeAlertTitle
				{
					get{ return Localization.Translate ("Welcome to Fenteria!"); }
				}
                /// <summary>
                /// The welcome alert description.
                /// </summary>
                public static string WelcomeAlertDescription
				{
					get{ return Localization.Translate ("Your 7 days period starts right now"); }
				}
				public static string NoCameraAccess
				{
					get{ return Localization.Translate ("Fenteria doesn't have permission to use your camera. Please change your privacy settings.");}
				}
			}
            /// <summary>
            /// Localization for Chat account
            /// </summary>
            public static class Registration
			{
				public static string ScreenTitle
				{
					get{ return Localization.Translate ("Chat account"); }
				}
                /// <summary>
                /// Localization strings for masked Input fields
                /// </summary>
                public static class InputField
				{
                    /// <summary>
                    /// The country.
                    /// </summary>
                    public static string Country
					{
						get{ return Localization.Translate ("Country"); }
					}
                    /// <summary>
                    /// The phone.
                    /// </summary>
                    public static string Phone
					{
						get{ return Localization.Translate ("Mobile"); }
					}
                    /// <summary>
                    /// The code.
                    /// </summary>
                    public static string Code
					{
						get{ return Localization.Translate ("Enter verification code"); }
					}
				}
                /// <summary>
                /// Erorr messages received
                /// </summary>
                public static class ErrorMessages
				{
                    /// <summary>
                    /// The code expired.
                    /// </summary>
                    public static string CodeExpired
					{
						get{ return Localization.Translate ("Verification code expired"); }
					}
                    /// <summary>
                    /// The code invalid.
                    /// </summary>
                    public static string CodeInvalid
					{
						get{ return Localization.Translate ("Verification code invalid"); }
					}
                    /// <summary>
                    /// The phone number invalid.
                    /// </summary>
                    public static string PhoneNumberInvalid
					{
						get{ return Localization.Translate ("Phone number invalid"); }
					}
                    /// <summary>
                    /// The teacher phone request failed.
                    /// </summary>
                    public static string TeacherPhoneRequestFailed
					{
						get{ return Localization.Translate ("Cannot get teacher phone number from the chat server"); }
					}
                    /// <summary>
                    /// The subscription request failed.
                    /// </summary>
                    public static string SubscriptionRequestFailed
					{
						get{ return Localization.Translate ("Cannot get chat subscriptions from server"); }
					}
                    /// <summary>
                    /// The chat history failed.
                    /// </summary>
                    public static string ChatHistoryFailed
					{
						get{ return Localization.Translate ("Could not load chat history"); }
					}
				}
			}
            /// <summary>
            /// Chat verification localization
            /// </summary>
            public static class Verification
			{
				public static string ScreenTitle
				{
					get{ return Localization.Translate ("Verification"); }
				}
				public static string EnterPhone
				{
					get{ return Localization.Translate ("Enter your details to verify your account:"); }
				}
				public static string Explanation
				{
					get{ return Localization.Translate ("Please enter your mobile number so we can send you a verification code."); }
				}
				public static string ExplanationSecurity
				{
					get{ return Localization.Translate ("We will not share your mobile number with any third party."); }
				}
				public static string ExplanationCountry
				{
					get{ return Localization.Translate ("Please select your country so we can assign the right teacher to you."); }
				}
				public static string Finish
				{
					get{ return Localization.Translate ("Please enter the verification code we sent you to complete your registration."); }
				}
			}
		}
		/// <summary>
		/// Localized common statements
		/// </summary>
		public static class Common
		{
			/// <summary>
			/// Localized string for loading state.
			/// </summary>
			/// <value>The loading string</value>
			public static string Loading{ get { return
						Localization.Translate ("Loading...");
				} }
            /// <summary>
            /// The version.
            /// </summary>
			public static string Version{ get { return
						Localization.Translate ("version {0}");
				} }
			/// <summary>
			/// Common localized string for the login page title and login buttons
			/// </summary>
			/// <value>The login string</value>
			public static string Login{ get { return
						Localization.Translate ("Login");
		} }
			/// <summary>
			/// Common localized text for the Purchased string
			/// </summary>
			/// <value>The purchased string</value>
			public static string Purchased { get { return
						Localization.Translate ("Purchased");
				} }
            /// <summary>
            /// Localizations for Alerts 
            /// </summary>
			public static class Alert
			{
                /// <summary>
                /// The error.
                /// </summary>
                public static string Error
                {
                    get { return Localization.Translate("Oops!");}
                }
                /// <summary>
                /// The info.
                /// </summary>
                public static string Info
                {
					get { return Localization.Translate ("Info");}
				}
                /// <summary>
                /// The confirmation.
                /// </summary>
                public static string Confirmation
                {
					get { return Localization.Translate ("Confirmation");}
				}
                /// <summary>
                /// The success.
                /// </summary>
                public static string Success
                {
					get { return Localization.Translate ("Success");}
				}
                /// <summary>
                /// The saved.
                /// </summary>
				public static string Saved
				{
					get { return Localization.Translate ("Saved"); }
				}
			}
			public static class Button
			{
                /// <summary>
                /// Common localized string for "GetStarted" button title
                /// </summary>
                public static string GetStarted
				{
					get {
						return Localization.Translate ("Get started");
					}
				}
                /// <summary>
                /// The ok.
                /// </summary>
                public static string Ok
				{
					get {
						return Localization.Translate ("OK");
					}
				}
				/// <summary>
				/// The ok, next.
				/// </summary>
				public static string OkNext
				{
					get {
							return Localization.Translate ("OK, next");
					}
				}
				/// <summary>
				/// The close.
				/// </summary>
				public static string Close
				{
					get {
							return Localization.Translate ("Close");
					}
				}
                /// <summary>
                /// The cancel.
                /// </summary>
                public static string Cancel
				{
					get {
						return Localization.Translate ("Cancel");
					}
				}
				public static string Agree
				{
					get {
						return Localization.Translate ("Agree");
					}
				}
				/// <summary>
				/// The retry.
				/// </summary>
				public static string Retry
				{
					get {
						return Localization.Translate ("Retry");
					}
				}
				/// <summary>
				/// The submit.
				/// </summary>
				public static string Submit
				{
					get {
						return Localization.Translate ("Submit");
					}
				}
				/// <summary>
				/// The send.
				/// </summary>
				public static string Send
				{
					get {
						return Localization.Translate ("Send");
					}
				}
				/// <summary>
				/// The more.
				/// </summary>
				public static string More
				{
					get {
						return Localization.Translate ("More...");
					}
				}
                /// <summary>
                /// The next.
                /// </summary>
                public static string Next
				{
					get{ return Localization.Translate ("Next"); }
				}
                /// <summary>
                /// The start.
                /// </summary>
                public static string Start
				{
					get{ return Localization.Translate ("Start"); }
				}
                /// <summary>
                /// The stop.
                /// </summary>
                public static string Stop
				{
					get{ return Localization.Translate ("Stop"); }
				}
                public static string Exit
				{
					get{ return Localization.Translate ("Exit"); }
				}
                /// <summary>
                /// The add.
                /// </summary>
                public static string Add
				{
					get{ return Localization.Translate ("Add"); }
				}
                /// <summary>
                /// The yes.
                /// </summary>
                public static string Yes
				{
					get{ return Localization.Translate ("Yes"); }
				}
                /// <summary>
                /// The no.
                /// </summary>
                public static string No
				{
					get{ return Localization.Translate ("No"); }
				}
				/// <summary>
				/// The no thanks.
				/// </summary>
				public static string NoThanks
				{
					get { return Localization.Translate ("No, thanks"); }
				}
				/// <summary>
				/// The remind me later.
				/// </summary>
				public static string RemindMeLater
				{
					get { return Localization.Translate ("Remind me later"); }
				}
                /// <summary>
                /// The edit.
                /// </summary>
                public static string Edit
				{
					get{ return Localization.Translate ("Edit"); }
				}
				/// <summary>
				/// The download.
				/// </summary>
				public static string Download
				{
					get{ return Localization.Translate ("Download"); }
				}
			}
            /// <summary>
            /// The error.
            /// </summary>
			public static class Error
			{
                public static string NoConnection
				{
					get{ return Localization.Translate ("No Internet connection"); }
				}
				/// <summary>
				/// The something wrong.
				/// </summary>
				public static string SomethingWrong
				{
					get{ return Localization.Translate ("Something went wrong"); }
				}
                /// <summary>
                /// The no email app.
                /// </summary>
                public static string NoEmailApp
				{
					get{ return Localization.Translate ("Email app not installed"); }
				}
                /// <summary>
                /// The no email apps.
                /// </summary>
                public static string NoEmailApps
				{
					get{ return Localization.Translate ("Email app not installed."); }
				}
				/// <summary>
				/// The play sound.
				/// </summary>
				public static string PlaySound
				{
					get{ return Localization.Translate ("Error trying to play audio"); }
				}
                /// <summary>
                /// The device cannot call.
                /// </summary>
                public static string DeviceCannotCall{ get {
						return Localization.Translate ("Please install this app on a device you can use to make phone calls.");
					} }
			}
            /// <summary>
            /// The time.
            /// </summary>
			public static class Time
			{
            /// <summary>
            /// Time units come in singular and plural pairs as separate texts; the caller chooses
            /// the form for the count, since nothing here picks one.
            /// </summary>
            public static string Months
                {
                    get {
					return Localization.Translate ("months");}
                }

                public static string Month
                {
                    get {
					return Localization.Translate ("month");}
                }
                public static string Days
                {
                    get {
					return Localization.Translate ("days");}
                }

                public static string Day
                {
                    get {
					return Localization.Translate ("day");}
                }
                public static string Hours
                {
                    get {
					return Localization.Translate ("hours");}
                }

                public static string Hour
                {
                    get {
					return Localization.Translate ("hour");}
                }

                public static string Minutes
                {
                    get {
					return Localization.Translate ("minutes");}
                }

                public static string Minute
                {
                    get {
					return Localization.Translate ("minute");}
                }

                public static string Seconds
                {
                    get {
					return Localization.Translate ("seconds");}
                }

                public static string Second
                {
                    get {
					return Localization.Translate ("second");}
                }

				public static string Week
				{
					get {
						return Localization.Translate ("week");
					}
				}

				public static string Year
				{
					get {
						return Localization.Translate ("year");
					}
				}
                }
		}
        /// <summary>
        /// The german.
        /// </summary>
		public static class German
		{
			/// <summary>
			/// Common localized string for loading field in German.
			/// </summary>
			public static string Loading{ get { return Localization.Translate ("Wird geladen...");
				} }
			/// <summary>
			/// The button.
			/// </summary>
			public static class Button
			{
				/// <summary>
				/// The get started.
				/// </summary>
				public static string GetStarted{ get { return Localization.Translate ("Los geht’s!");
						}
				}
				/// <summary>
				/// The ok.
				/// </summary>
				public static string Ok
				{
					get{ return Localization.Translate ("OK");}
				}
				/// <summary>
				/// The next.
				/// </summary>
				public static string Next
				{   get{ return Localization.Translate ("Weiter");}
				}
				public static string No
				{
					get { return Localization.Translate ("Nein"); }
				}
				public static string Yes
				{
					get { return Localization.Translate ("Ja"); }
				}
                /// <summary>
                /// The cancel.
                /// </summary>
                public static string Cancel
				{
					get { return Localization.Translate ("Abbrechen"); }
				}
                /// <summary>
                /// The done.
                /// </summary>
                public static string Done
                {
                    get { return Localization.Translate ("Auswählen"); }
                }
                /// <summary>
                /// The call.
                /// </summary>
                public static string Call
				{
					get{ return Localization.Translate ("Anruf");}
				}
			}
			/// <summary>
			/// The chat.
			/// </summary>
			public static class Chat
			{
                public static string ScreenTitle
				{
					get{ return Localization.Translate ("Chat"); }
				}
			/// <summary>
			/// German localization for MessagerTitle
			/// </summary>
			/// <returns>The title.</returns>
			/// <param name="chatType">Chat type.</param>
			public static string  MessagerTitle(string chatType)
			{
					// chatType fills {0}; the trailing space is part of the text sent.
					return Localization.Translate ("Chat mit dem Nachhilfelehrer {0} ", chatType);
			}
                /// <summary>
                /// The topics.
                /// </summary>
                public static class Topics
				{
					public static string Description
					{
						get{ return Localization.Translate ("Wähle das Unterrichtsfach aus, für das Du Hilfe benötigst"); }
					}
					public static string GoHomeButtonTitle
					{
						get{ return Localization.Translate ("Starte die Vokabellern-App"); }
					}
					public static string TrialText(int days)
					{
						// Only values above 1 take the numbered text; every value of 1 or less,
						// including 0 and negatives, returns the fixed single-day text.
						if (days > 1) {
							return Localization.Translate ("{0} Tage testen", days);
						} 
						return Localization.Translate ("1 Tage testen");
					}
				}
                /// <summary>
                /// The actions.
                /// </summary>
                public static class Actions
				{
					public static string CallAlertTitle
					{
						get{ return Localization.Translate ("Nachhilfelehrer anrufen"); }
					}
					/// <summary>
					/// country fills {0} inside the parentheses.
					/// </summary>
					public static string CallAlertCountryDescription(string country)
					{
						return Localization.Translate ("(Hotline-Nr. {0})", country);
					}
				public static string TrialText(int days)
				{
					// This uses the same rule as Topics.TrialText: values above 1 are numbered and
					// everything else gets the fixed single-day text.
					if (days > 1) {
						return Localization.Translate ("{0} Tage testen", days);
					} 
					return Localization.Translate ("1 Tage testen");
				}

					public static string Description(string topicInGerman)
				{
						// topicInGerman fills {0}; the parameter name shows the caller passes the
						// subject already in German.
						return Localization.Translate ("Kontaktiere einen Nachhilfelehrer, um Hilfe im Fach {0} zu erhalten.", topicInGerman);
					}

					public static string CallAction
					{
						get{ return Localization.Translate ("Anruf"); }
                    }

					public static string TakePhoto
					{
						get{ return Localization.Translate ("Foto aufnehmen"); }
					}
					public static string Library
					{
						get{ return Localization.Translate ("Fotogalerie"); }
					}
				}
                /// <summary>
                /// The alert.
                /// </summary>
                public static class Alert
				{
					public static string RegistrationSuccess
					{
						get{ return Localization.Translate ("Du hast Dich erfolgreich für den Fenteria-Chat registriert"); }
					}
					/// <summary>
					/// Subject blocked 
					/// </summary>
					public static string ChatTopicBlocked
					{
						get{ return Localization.Translate ("Das Fach ist noch nicht gebucht. Möchtest Du es jetzt buchen?"); }
					}
					public static string ChatTopicForumBlocked
					{
						get{ 
							return Localization.Translate ("Forum feature for this topic is not purchased. Would you like to purchase it now?");
						}
					}
					public static string ChatTopicChatBlocked
					{
						get{ 
							return Localization.Translate ("Chat feature for this topic is not purchased. Would you like to purchase it now?");
						}
					}
					public static string ChatTopicCallBlocked
					{
						get{ 
							return Localization.Translate ("Call feature for this topic is not purchased. Would you like to purchase it now?");
						}
					}
				/// <summary>
				/// Welcome message
					/// </summary>
					public static string WelcomeAlertTitle
					{
						get{ return Localization.Translate ("Willkommen beim Fenteria!"); }
					}
					/// <summary>
					/// Explanation of trial period 
					/// </summary>
					public static string WelcomeAlertDescription
					{
						get{ return Localization.Translate ("Deine 7-tägige Testphase startet ab sofort"); }
					}
					public static string NoCameraAccess
					{
						get{ return Localization.Translate ("Fenteria doesn't have permission to use your camera. Please change your privacy settings.");}
					}

				}
                /// <summary>
                /// The registration.
                /// </summary>
                public static class Registration
				{
					public static string ScreenTitle
					{
						get{ return Localization.Translate ("Chat-Konto"); }
					}
					public static class InputField
					{
						public static string Country
						{
							get{ return Localization.Translate ("Land"); }
						}
						public static string Phone
						{
							get{ return Localization.Translate ("0043 660 123456789"); }
						}
						public static string PhoneExplanation
						{
							get{ return Localization.Translate ("Bitte nutze die Ländervorwahl 0043 für Österreich oder 0049 für Deutschland"); }
						}
						public static string Code
						{
							get{ return Localization.Translate ("Bestätigungscode eingeben"); }
						}

					}
					public static class ErrorMessages
					{
						public static string CodeExpired
						{
							get{ return Localization.Translate ("Verification code expired"); }
						}
						public static string CodeInvalid
						{
							get{ return Localization.Translate ("Verification code invalid"); }
						}
						public static string PhoneNumberInvalid
						{
							get{ return Localization.Translate ("Phone number invalid"); }
						}
						public static string SomethingWrongTryAgain
						{
							get{ return Localization.Translate ("Something went wrong. Please try again."); }
						}
						/// <summary>
						/// This picks the largest unit whose value is at least 1 and uses integer
						/// division, so partial units are dropped. For example, 45 gives "45
						/// seconds", 90 gives "1 minutes" (90 / 60 = 1), 3599 gives "59 minutes",
						/// and 7199 gives "1 hours". Zero and negative values fall into the seconds
						/// branch unchanged.
						/// </summary>
						public static string FloodWait(int seconds)
						{
						if (seconds < 60) {
							return Localization.Translate ("Please wait {0} seconds before trying again", seconds);
						} else if (seconds < 3600) {
							// Integer division rounds down: 150 seconds reports 2 minutes.
							return Localization.Translate ("Please wait {0} minutes before trying again", seconds / 60);
						}
						// The count is seconds / 3600, rounded down: 10800 gives 3 and 5400 gives
						// 1.
						return Localization.Translate ("Please wait {0} hours before trying again", seconds / 3600);
						}
						public static string TeacherPhoneRequestFailed
						{
							get{ return Localization.Translate ("Cannot get teacher phone number from chat server"); }
						}
						public static string SubscriptionRequestFailed
						{
							get{ return Localization.Translate ("Cannot get chat subscriptions from server"); }
						}
						public static string ChatHistoryFailed
						{
							get{ return Localization.Translate ("Could not load chat history"); }
						}
						public static string ChatInitializationFailed
						{
							get{ return Localization.Translate ("Could not initialize a chat"); }
						}
						public static string NoConnection
						{
							get{ return Localization.Translate ("Keine Internetverbindung"); }
						}
						public static string DeviceCannotCall
						{
							get{ return Localization.Translate ("Bitte installiere diese App auf einem Gerät, das Du für Anrufe verwenden kannst."); }
						}
					}
				}
                /// <summary>
                /// The verification.
                /// </summary>
                public static class Verification
				{
					public static string ScreenTitle
					{
						get{ return Localization.Translate ("Bestätigung"); }
					}
					public static string EnterPhone
					{
						get{ return Localization.Translate ("Gib Deine Telefonnummer ein, um einen Bestätigungscode zu erhalten."); }
					}
					public static string Explanation
				{
						get{ return Localization.Translate ("Die Telefonnummer wird benötigt, um einen Bestätigungscode für die weitere Identifizierung im Chat zu erhalten."); }
					}
					public static string ExplanationSecurity
				{
						get{ return Localization.Translate ("Deine Telefonnummer bleibt in unserem System und wird nicht an Drittfirmen weitergegeben."); }
					}
					public static string ExplanationCountry
				{
						get{ return Localization.Translate ("Die Landesinformation ist nötig, damit wir Dir die richtige Telefonnummer eines Nachhilfelehrers in deinem Land zuordnen können."); }
					}
					public static string Finish
					{
						get{ return Localization.Translate ("Um die Registrierung abzuschließen, gib bitte den Bestätigungscode ein, den Du als SMS-Nachricht erhalten hast."); }
					}
				}
			}
		}
	}
}
