/*
 * Maps the app's analytics events to a Firebase event name and a parameter text. GetEventName
 * folds related members into one shared name and sends every member without a label to
 * select_content. GetEventParamenter gives each member its own description and falls back to the
 * member's name. Read as a pair, the name groups events and the parameter tells which member
 * fired: StartPracticeFromUnit and StartPracticeFromHomeGeneral both get practice_screen_open but
 * carry different texts. Both lookups are protected static and keep no state, so derived classes
 * may call them in any order.
 */
namespace Mobile.Tools
{
    /// <summary>
    /// Has only protected static members and no state, so derived classes reach the lookups
    /// directly; nothing else is public but the nested enum and the default constructor.
    /// </summary>
    public class FirebaseEventsLoggingHelper
    {
        /// <summary>
        /// Members take implicit values counting from 0 in declaration order, so inserting one
        /// above others renumbers everything after it; both switches match by member and are
        /// unaffected, but any stored numeric value would shift.
        /// </summary>
        public enum FirebaseEvent
        {
            // User events
            TutorialFinished,
            /// <summary>
            /// Shares tutorial_screen_open with TutorialFinished; only the parameter, Tutorial was
            /// swiped against Tutorial finished, tells the two apart.
            /// </summary>
            TutotialSwiped,
            /// <summary>
            /// Has a parameter case but no name case, so GetEventName returns select_content and
            /// GetEventParamenter returns Push notifications accepted.
            /// </summary>
            PushNotificatonsAccepted,
            LogIn,
            RegisterIn,
            /// <summary>
            /// Maps to user_login like LogIn; only the parameter adds that Facebook was used.
            /// </summary>
            LoginViaFacebook,
            SkipRegistration,
            /// <summary>
            /// Both language-selection members share onboarding_language_selection_open, split by
            /// whether the parameter names an anonymous or a registered user.
            /// </summary>
            OnboardingAnonymusLanguageSelected,
            OnboardingRegisteredLanguageSelected,
            OnboardingContentSelectorFinished,
            FirebaseUnlockExploreApp,
            /// <summary>
            /// Unlike FirebaseUnlockExploreApp, which gets firebase_unlock_screen_open, this member
            /// has no name case and falls to select_content; WizardStartPractice and
            /// FirebaseUnlockStartPractice split the same way.
            /// </summary>
            WizardExploreApp,
            FirebaseUnlockStartPractice,
            WizardStartPractice,


            /// <summary>
            /// When user selects the first step of the review - view available content
            /// </summary>
            ViewFromHomeGeneral,
            /// <summary>
            /// When user selects the first step of the review - view available content
            /// </summary>
            ViewFromHomeCoursebook,
            /// <summary>
            /// When user selects the first step of the review - view available content
            /// </summary>
            ViewFromHomePersonalDictionary,
            /// <summary>
            /// Gets select_content as its name and Home screen was swiped as its parameter.
            /// </summary>
            HomeScreenFirstSwiped,
            NotificationTapped,
            /// <summary>
            /// Has its own name, dictionary_search_result_tapped, while
            /// DictionarySearchResultTapped below has none and gets select_content, so the two
            /// members never share an event name.
            /// </summary>
            SearchDictionaryTapped,


            // Menu item events (non specific to module)
            HomeMenuSelected,
            DictionaryMenuSelected,
            StatisticsMenuSelected,
            SettingsMenuSelected,
            ContentSelectorMenuSelected,


            // Exercise unify events
            StartPracticeFromHomeGeneral,
            StartPracticeFromHomeCoursebook,
            StartPracticeFromHomePersonalDictionary,
            StartPracticeFromUnit,


            // Exercise specific events
            VoiceAnswer,
            AudioHintSelected,
            DefinitionHintSelected,
            TranslationHintSelected,
            ExternalTranslationHintSelected,
            ImageHintSelected,
            FirstLetterHintSelected,
            /// <summary>
            /// Its event name is hint_jumbled_letters, while its parameter reads Keyboard hint
            /// selected.
            /// </summary>
            KeyboardHintSelected,
            RemoveWordFromSensePresentationExercise,
            ExerciseSkipped,
            ExerciseGiveUpTapped,
            PracticeClosed,


            // Dictionary events
            DictionaryPracticeTabTapped,
            DictionaryExpandedTabTapped,
            DictionaryReversePracticeTabTapped,
            DictionaryFilterTapped,
            UnitItemDeactived,
            DictionarySearchResultTapped,
            /// <summary>
            /// when user taps on the language selector
            /// </summary>
            DictionaryLanguageSelectorTapped,
            /// <summary>
            /// Gets select_content like DictionaryLanguageSelectorTapped; the two differ only by
            /// parameter, tapped against changed.
            /// </summary>
            DictionaryLanguageChanged,

            
            // Sense
            SensesListActivateToggleTapped,
            SenseScreenOpen,
            SensesListSenseTap,
            SenseAudioTapped,
            // when user selects add to practice button
            SenseAddToPractice,


            // Statistics
            StatisticsWeekSelected,
            StatisticsMonthSelected,
            StatisticsYearSelected,
            StatisticsValmetraSelected,
            StatisticsBadgesSelected,
            StatisticsExperienceSelected,


            // WordLists events
            WordListsAddClicked,
            WordListsRemoved,
            WordListAdded,
            WordListsDetailsOpened,
            
            // Promotion banner
            BannerUnitsViewTapped,
            BannerUnitsItemViewTapped,
            BannerCardListViewTapped,
            BannerSensesViewTapped,
            BannerSenseViewTranslationAvailableTapped,
            BannerSenseViewTapped,
            BannerSensesItemViewTapped,
            BannerLanguageSelectionViewTapped,
            BannerDictionaryViewTapped,

            // Events the Android screens log under these names; they have no case in either
            // switch, so they go out as select_content with the member name as parameter.
            // Purchase screen opened from the dictionary list, the senses list and a coursebook's units
            DictLList_AllFeatures_Tap,
            SensesScreenBuyDictionaryTap,
            PurchaseScreenOpenedAudioCoursesSingleBook,
            // Personal dictionary sort dialog opened
            DictLList_Sort,
            // Logged after a successful sign-up, before the resources download
            TUTORIAL_START,
        }

        #region Protected properties

        /// <summary>
        /// Expression-bodied with a constant, so every read yields false and no setter can change
        /// it at run time.
        /// </summary>
        protected static bool DisableFirebaseLogging => false;
        #endregion

        #region Protected Methods
        /// <summary>
        /// Translates our internal FirebaseEvents to actual Firebase event names
        /// </summary>
        protected static string GetEventName(FirebaseEvent firebaseEvent)
        {
            // Stacked case labels share one return, so several members map to one name; a member
            // with no label reaches default.
            switch (firebaseEvent)
            {
                // Example: TutotialSwiped matches the second label and returns
                // tutorial_screen_open, the same string as TutorialFinished.
                case FirebaseEvent.TutorialFinished:
                case FirebaseEvent.TutotialSwiped:
                    return "tutorial_screen_open";

                case FirebaseEvent.LogIn:
                case FirebaseEvent.LoginViaFacebook:
                    return "user_login";

                case FirebaseEvent.RegisterIn:
                    return "user_registration";

                case FirebaseEvent.SkipRegistration:
                    return "skip_registration";

                case FirebaseEvent.OnboardingContentSelectorFinished:
                    return "onboarding_content_selector_open";
                case FirebaseEvent.OnboardingAnonymusLanguageSelected:
                case FirebaseEvent.OnboardingRegisteredLanguageSelected:
                    return "onboarding_language_selection_open";
                    
                case FirebaseEvent.FirebaseUnlockExploreApp:
                case FirebaseEvent.FirebaseUnlockStartPractice:
                    return "firebase_unlock_screen_open";

                // Returns notification_area_open, while its parameter, Home notifications icon
                // tapped, names the icon that was tapped.
                case FirebaseEvent.NotificationTapped:
                    return "notification_area_open";

                case FirebaseEvent.HomeMenuSelected:
                    return "home_menu_home";
                case FirebaseEvent.DictionaryMenuSelected:
                    return "home_menu_dictionary";
                case FirebaseEvent.StatisticsMenuSelected:
                    return "home_menu_statistics";
                case FirebaseEvent.SettingsMenuSelected:
                    return "home_menu_settings";
                case FirebaseEvent.ContentSelectorMenuSelected:
                    return "home_menu_content_selector";


                case FirebaseEvent.StartPracticeFromHomeGeneral:
                case FirebaseEvent.StartPracticeFromHomeCoursebook:
                case FirebaseEvent.StartPracticeFromHomePersonalDictionary:
                case FirebaseEvent.StartPracticeFromUnit:
                    return "practice_screen_open";

                // The three view members share home_view_button_tapped; GetEventParamenter
                // separates the general, coursebook and personal dictionary views.
                case FirebaseEvent.ViewFromHomeGeneral:
                case FirebaseEvent.ViewFromHomeCoursebook:
                case FirebaseEvent.ViewFromHomePersonalDictionary:
                    return "home_view_button_tapped";


                case FirebaseEvent.VoiceAnswer:
                    return "voice_answer";
                case FirebaseEvent.ExerciseSkipped:
                    return "exercise_skip";
                case FirebaseEvent.ExerciseGiveUpTapped:
                    return "exercise_give_up";


                // Each of the seven hint members has its own label and a name starting hint_, so
                // hint events never fall to select_content.
                case FirebaseEvent.AudioHintSelected:
                    return "hint_audio";
                case FirebaseEvent.DefinitionHintSelected:
                    return "hint_definition";
                case FirebaseEvent.TranslationHintSelected:
                    return "hint_translation";
                case FirebaseEvent.ExternalTranslationHintSelected:
                    return "hint_external_translation";

                case FirebaseEvent.ImageHintSelected:
                    return "hint_image";
                case FirebaseEvent.FirstLetterHintSelected:
                    return "hint_first_letter";
                case FirebaseEvent.KeyboardHintSelected:
                    return "hint_jumbled_letters";


                case FirebaseEvent.SearchDictionaryTapped:
                    return "dictionary_search_result_tapped";


                case FirebaseEvent.SenseScreenOpen:
                    return "sense_page_open";
                case FirebaseEvent.SenseAddToPractice:
                    return "add_to_practice_tapped";


                // WordListsAddClicked returns content_selector_add_word_list_open, while removal
                // and addition get remove_word_list and add_word_list.
                case FirebaseEvent.WordListsAddClicked:
                    return "content_selector_add_word_list_open";
                case FirebaseEvent.WordListsRemoved:
                    return "remove_word_list";
                case FirebaseEvent.WordListAdded:
                    return "add_word_list";


                // Catches every member without a label here, such as StatisticsWeekSelected or any
                // banner member, and any member added later without a matching case.
                default:
                    return "select_content";
            }
        }

        /// <summary>
        /// Get firebase event paramenter for the given event
        /// </summary>
        protected static string GetEventParamenter(FirebaseEvent firebaseEvent)
        {
            // Every member up to BannerDictionaryViewTapped has its own case here, so only the
            // members declared after it reach default.
            switch (firebaseEvent)
            {
                // Tutorial                   
                case FirebaseEvent.TutorialFinished:
                    // Texts here are free English phrases rather than identifiers; only the
                    // default branch returns an identifier.
                    return "Tutorial finished";

                case FirebaseEvent.TutotialSwiped:
                    return "Tutorial was swiped";

                case FirebaseEvent.PushNotificatonsAccepted:
                    return "Push notifications accepted";

                case FirebaseEvent.LogIn:
                    return "User logged in";

                case FirebaseEvent.RegisterIn:
                    return "User registed in";

                case FirebaseEvent.LoginViaFacebook:
                    return "User logged in via Facebook";

                case FirebaseEvent.SkipRegistration:
                    return "Registration skip";

                case FirebaseEvent.OnboardingContentSelectorFinished:
                    return "Onboarding word lists selected";

                case FirebaseEvent.OnboardingAnonymusLanguageSelected:
                    return "Onboarding language selected for anonymous user";

                case FirebaseEvent.OnboardingRegisteredLanguageSelected:
                    return "Onboasrding language selected for registered user";

                case FirebaseEvent.WizardExploreApp:
                    return "Explore App from onboarding content selector";

                case FirebaseEvent.FirebaseUnlockExploreApp:
                    return "Explore App from FirebaseUnlock screen";

                case FirebaseEvent.WizardStartPractice:
                    return "Start Practice from onboarding content selector";

                case FirebaseEvent.FirebaseUnlockStartPractice:
                    return "Start Practice from onboarding irebaseUnlock screen";

                case FirebaseEvent.StartPracticeFromUnit:
                    return "Start Practice from Unit view";

                case FirebaseEvent.StartPracticeFromHomeGeneral:
                    return "Start Practice from Home screen General view";            
                              
                case FirebaseEvent.StartPracticeFromHomeCoursebook:
                    return "Start Practice from Home screen Coursebook view";            
                
                case FirebaseEvent.StartPracticeFromHomePersonalDictionary:
                    return "Start Practice from Home screen Personal Dictionary view";

                // flow events

                case FirebaseEvent.ViewFromHomeGeneral:
                    return "View items from Home screen General view";

                case FirebaseEvent.ViewFromHomeCoursebook:
                    return "View units from Home screen Coursebook view";

                case FirebaseEvent.ViewFromHomePersonalDictionary:
                    return "View items from Home screen Personal Dictionary view";


                case FirebaseEvent.HomeScreenFirstSwiped:
                    return "Home screen was swiped";


                case FirebaseEvent.NotificationTapped:
                    return "Home notifications icon tapped";


                case FirebaseEvent.SearchDictionaryTapped:
                    return "Search Dictionary tapped";


                case FirebaseEvent.HomeMenuSelected:
                    return "Home menu bar selected";

                case FirebaseEvent.DictionaryMenuSelected:
                    return "Dictionary menu bar selected";

                case FirebaseEvent.StatisticsMenuSelected:
                    return "Statistics menu bar selected";

                case FirebaseEvent.SettingsMenuSelected:
                    return "Settings menu bar selected";

                case FirebaseEvent.ContentSelectorMenuSelected:
                    return "Word lists menu bar selected";

                case FirebaseEvent.VoiceAnswer:
                    return "Microphone tapped";

                case FirebaseEvent.ExerciseSkipped:
                    return "Exercise Skip tapped";

                case FirebaseEvent.ExerciseGiveUpTapped:
                    return "Exercise GiveUp tapped";

                case FirebaseEvent.PracticeClosed:
                    return "Practice exited";


                case FirebaseEvent.AudioHintSelected:
                    return "Audio hint selected";

                case FirebaseEvent.DefinitionHintSelected:
                    return "Definition hint selected";

                case FirebaseEvent.TranslationHintSelected:
                    return "Translation hint selected";

                case FirebaseEvent.ExternalTranslationHintSelected:
                    return "External Translation hint selected";

                case FirebaseEvent.ImageHintSelected:
                    return "Image hint selected";

                case FirebaseEvent.FirstLetterHintSelected:
                    return "First Letter hint selected";

                case FirebaseEvent.KeyboardHintSelected:
                    return "Keyboard hint selected";


                case FirebaseEvent.RemoveWordFromSensePresentationExercise:
                    return "Remove item from practice session on SensePresentaion";


                case FirebaseEvent.DictionaryPracticeTabTapped:
                    return "Dictionary Practice tab selected";

                case FirebaseEvent.DictionaryExpandedTabTapped:
                    return "Dictionary ExpandedList tab selected";

                case FirebaseEvent.DictionaryReversePracticeTabTapped:
                    return "Dictionary ReversedPractice tab selected";

                case FirebaseEvent.DictionaryFilterTapped:
                    return "Dictionary Filter tapped";

                case FirebaseEvent.DictionarySearchResultTapped:
                    return "Dictionary search result item selected";

                case FirebaseEvent.DictionaryLanguageSelectorTapped:
                    return "Dictionary LanguageSelector tapped";

                case FirebaseEvent.DictionaryLanguageChanged:
                    return "Dictionary language changed";


                case FirebaseEvent.SensesListActivateToggleTapped:
                    return "SensesList activate toggle tapped";

                case FirebaseEvent.SensesListSenseTap:
                    return "SensesList sense item selected";

                case FirebaseEvent.SenseScreenOpen:
                    return "Sense screen opened";

                case FirebaseEvent.SenseAudioTapped:
                    return "Sense audio tapped";

                case FirebaseEvent.SenseAddToPractice:
                    return "Sense AddToPractice button clicked";


                case FirebaseEvent.UnitItemDeactived:
                    return "Unit item deactivated";


                case FirebaseEvent.StatisticsWeekSelected:
                    return "Statistics Week tab selected";

                case FirebaseEvent.StatisticsMonthSelected:
                    return "Statistics Month tab selected";

                case FirebaseEvent.StatisticsYearSelected:
                    return "Statistics Year tab selected";

                case FirebaseEvent.StatisticsValmetraSelected:
                    return "Statistics Valmetra tab selected";

                case FirebaseEvent.StatisticsBadgesSelected:
                    return "Statistics Badges tab selected";

                case FirebaseEvent.StatisticsExperienceSelected:
                    return "Statistics Experience tab selected";


                case FirebaseEvent.WordListsAddClicked:
                    return "Word lists Add button clicked";

                case FirebaseEvent.WordListsRemoved:
                    return "WordList removed";

                case FirebaseEvent.WordListsDetailsOpened:
                    return "WordLists details opened";

                case FirebaseEvent.WordListAdded:
                    return "WordList added";


                case FirebaseEvent.BannerUnitsViewTapped:
                    return "Banner on UnitsView tapped";

                case FirebaseEvent.BannerUnitsItemViewTapped:
                    return "Banner on UnitsItemView tapped";

                case FirebaseEvent.BannerCardListViewTapped:
                    return "Banner on CardsView tapped";

                case FirebaseEvent.BannerSensesViewTapped:
                    return "Banner on SensesView tapped";

                case FirebaseEvent.BannerSenseViewTapped:
                    return "Banner on SenseView tapped";
                case FirebaseEvent.BannerSenseViewTranslationAvailableTapped:
                    return "Banner on SenseView (Translation Available) tapped";

                case FirebaseEvent.BannerSensesItemViewTapped:
                    return "Banner on senses item tapped";

                case FirebaseEvent.BannerLanguageSelectionViewTapped:
                    return "Banner on LanguagesView tapped";

                case FirebaseEvent.BannerDictionaryViewTapped:
                    return "Banner on Dictionary tapped";


                // Enum.ToString yields the declared identifier, so renaming one of these members
                // changes the returned text, e.g. TUTORIAL_START returns exactly TUTORIAL_START.
                default:
                    return firebaseEvent.ToString();
            }
        }
        #endregion
    }
}
