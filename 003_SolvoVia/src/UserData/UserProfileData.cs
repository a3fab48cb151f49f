/*
 * Keeps the local user's profile as one database row under a fixed key: registration data, in-app
 * purchases, settings flags, experience points and level, and dictionary and chat selections. The
 * purchase list may be null after loading, so each accessor creates it first. The freemium checks
 * decide whether a feature is available from active purchases, trial days counted from
 * creationTime, and the branding's freemium configuration. RegistrationData is copy-on-write: each
 * Set method returns a changed clone, which the caller must store back. MergeWith on both classes
 * combines a profile or registration with one that comes from somewhere else.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SolvoVia.Authentication.Server.Contracts;
using SolvoVia.Common;
using SolvoVia.Configuration;
using SolvoVia.Dictionary;
using SolvoVia.Synchronization;
using SolvoVia.TeacherSupportApi;
using SolvoVia.UserData.Gamification;
using static SolvoVia.Dictionaries;
using JetBrains.Annotations;
using Newtonsoft.Json;
using SQLite;
using NotNullAttribute = JetBrains.Annotations.NotNullAttribute;

namespace SolvoVia.UserData {
    [Synchronizable]
    public class UserProfileData : BaseDatabaseObject {
        /// <summary>
        /// One constant key is used for every instance, so the table can hold a single profile row.
        /// </summary>
        protected const string USER_PROFILE_ID = "user_profile_id";
        public const string INITIAL_USER_NAME = "You";

        [Column("id"), PrimaryKey]
        public override string databasePrimaryKey {
            get { return USER_PROFILE_ID; }
            // The setter never stores anything; it only checks that the incoming key equals
            // USER_PROFILE_ID.
            set {
                SolvoVia.Common.AlpDebug.Verify(value == USER_PROFILE_ID);
            }
        }

        /// <summary>
        /// The RegistrationData Set methods never change this object in place, so a change takes
        /// effect only when their result is assigned here.
        /// </summary>
        [NotNull] public RegistrationData registrationData;

        [CanBeNull] public UiClassroom classroom;
        [CanBeNull] public Company company;

        public string
            initialAppVersion; // App version this profile was initially created on. Nullable. Can be used only for investigations after the fact

        public string storedByAppVersion { get; set; } // App version that stored this profile last time

        [System.Obsolete(
            "can be used only in migration to 2.2 (Freemium feature). Use appropriately flitered GetInAppPurchases() instead to access subscriptions"
        )]
        [CanBeNull]
        public Purchase subscription;

        /// <summary>
        /// Read from and written to JSON as "inAppPurchases"; it can be null after loading, which
        /// is why each user creates it on demand.
        /// </summary>
        [ItemNotNull, JsonProperty("inAppPurchases")]
        private List<Purchase> _inAppPurchases;

        [NotNull, ItemNotNull]
        internal IReadOnlyList<Purchase> GetInAppPurchases() {
            _inAppPurchases = _inAppPurchases ?? new List<Purchase>();
            // The wrapper is a view of the current list object, so purchases added to that list
            // later show through it. After ApplySubscriptionUpdateResult swaps in a new list, an
            // older wrapper still shows the old list.
            return new ReadOnlyCollection<Purchase>(_inAppPurchases);
        }

        public IReadOnlyList<Purchase> GetActiveInAppPurchases() {
            // Unlike GetInAppPurchases, this returns a copy filtered at call time, so later
            // purchases do not appear in it.
            return new ReadOnlyCollection<Purchase>(GetInAppPurchases().Where(p => !p.isExpired).ToList());
        }

        public void ApplySubscriptionUpdateResult(SubscriptionUpdateResult updateResult) {
            // A failed update, or one with no list, leaves the purchases as they are. A successful
            // update with an empty list clears them.
            if (!updateResult.success || null == updateResult.allRegisteredPurchases) {
                return;
            }

            lock (this) {
                // The list from the result replaces the stored one as a whole and is not merged.
                _inAppPurchases = updateResult.allRegisteredPurchases;
            }
        }

        public void AddPurchase(Purchase purchase) {
            _inAppPurchases = _inAppPurchases ?? new List<Purchase>();

            // A purchase whose id is already present is ignored, so the earlier entry is kept.
            if (_inAppPurchases.None(p => p.id == purchase.id)) {
                _inAppPurchases.Add(purchase);
            }
        }

        /// <summary>
        /// Stored in JSON under "essentialAddToPracticeControl".
        /// </summary>
        [JsonProperty("essentialAddToPracticeControl")]
        protected EssentialAddToPracticeCounterData _essentialAddToPracticeCounter;

        public DateTime creationTime;
        public string shownTutorialItems;
        public uint lastDashboardPage;
        public bool dashboardSwiped;
        public bool disableCollectGoogleAnalitics;
        public bool disableVibration;
        public bool disableAutomaticAudio;
        public bool isSurveyCompeted;
        public bool isTutorialShown;
        public bool isChatTutorialShown;
        public bool isActivationInfoShown;
        public bool isPracticeInfoShown;
        public bool isUserNotificationDisabled;
        public DateTime pushNotificationTime;
        public UserDefaultHint defaultHint;

        public ExperiencePoints nextReviewPromptAppearanceXp;

        public int reviewPromptAppearance;

        /// <summary>
        /// A stored maximum of 0 is the marker for a dynamic session size.
        /// </summary>
        private const int DYNAMIC_PRACTICE_SESSION_SIZE = 0;

        public int maxExercisesInPracticeSession;
        public bool isDynamicPracticeSessionSize { get { return maxExercisesInPracticeSession == DYNAMIC_PRACTICE_SESSION_SIZE; } }

        public int maxCardsInPracticeSession {
            get {
                if (isDynamicPracticeSessionSize) {
                    // For example, a stored 0 gives the branding's
                    // defaultMaximumCardsInPracticeSession, and a stored 20 gives 20.
                    return registrationData.publisherBranding.config.practiceWorkflow.defaultMaximumCardsInPracticeSession;
                }
                return maxExercisesInPracticeSession;
            }
        }

        public int
            previousDictionarySelectedTab; // This is the last used tab on the dictionary search results view. It is only used for the resume function of the dictionary

        internal readonly List<Language>
            dictionaryLanguages; // List of languages that can be added for translation support

        public List<Language> GetSelectedLanguages() {
            return selectedLanguages;
        }

        public Language
            selectedGoogleTranslateLanguage; // Selection of the native language for google translate dictionary search

        protected List<Language> selectedLanguages;

        [JsonProperty("experiencePoints"), NotNull]
        protected ExperiencePoints _experiencePoints;

        [NotNull]
        public ExperiencePoints lastExperiencePoints;

        /// <summary>
        /// The setter compares the new total only against the next level's points, so one
        /// assignment raises userLevel by at most one level. If the points pass two thresholds at
        /// once, the level moves up one step, and a later assignment can move it up again. Lowering
        /// the points never lowers the level.
        /// </summary>
        [SQLite.Ignore, SolvoVia.Common.Transient]
        public ExperiencePoints experiencePoints {
            get { return _experiencePoints; }
            set {
                _experiencePoints = value;
                var nextUserLevel = userLevel.GetNextUserLevel();
                if (null != nextUserLevel && _experiencePoints >= nextUserLevel.levelPoints) {
                    userLevel = nextUserLevel;
                }
            }
        }

        public UserLevel userLevel;

        public Oxford.AudioGeoInfo audioProfileLanguage;

        [JsonProperty("englishDialect")]
        protected EnglishDialect _englishDialect;


        /// <summary>
        /// Can be left null. That means that user country eqauls to its phone number country
        /// </summary>        
        public CountryInfo.IsoAlpha3Code userCountryForChat;
        
        public HashSet<SubjectDomain> dictionaryTopics = new HashSet<SubjectDomain>();

        /// <summary>
        /// Keyed first by phone number string, then by chat topic.
        /// </summary>
        public Dictionary<string, Dictionary<ChatTopic, ChatId>> telegramChatsPerPhoneNumber =
            new Dictionary<string, Dictionary<ChatTopic, ChatId>>();

        // Needed for tests only. We don't support dragging this except when preparing for migration
        [UsedImplicitly, Obsolete("This method should never be called directly")]
        protected UserProfileData() { }

        /// <summary>
        /// Lets a profile be passed wherever a PublisherBranding is expected, by returning the
        /// branding from registrationData.
        /// </summary>
        public static implicit operator PublisherBranding(UserProfileData up) {
            return up.registrationData.publisherBranding;
        }

        public UserProfileData(PublisherBranding branding_, UserOrigin origin_) {
            // Every new profile gets a freshly generated UserId.
            registrationData = new RegistrationData(UserId.GenerateNew(), branding_, origin_);

            shownTutorialItems = "";
            creationTime = SolvoVia.Common.SystemDate.now;

            // Collecting analytics starts switched off.
            disableCollectGoogleAnalitics = true;

            audioProfileLanguage = branding_.config.mobile.audioProfileLanguage;
            _englishDialect = EnglishDialect.AllDialects;

            // Both flags are set from the branding: audio autoplay is the inverse of the config
            // default. When old onboarding is disabled, the tutorial is marked as already shown.
            disableAutomaticAudio = !branding_.config.mobile.defaultAutoPlayAudioOnCorrectAnswer;
            isTutorialShown = !branding_.config.mobile.oldOnboardingEnabled;
            isChatTutorialShown = false;
            // Noon on the date of new DateTime(), marked as UTC.
            pushNotificationTime = DateTime.SpecifyKind(new DateTime().AddHours(12), DateTimeKind.Utc);

            _experiencePoints = new ExperiencePoints(0);
            lastExperiencePoints = new ExperiencePoints(0);
            // The level starts at whatever UserLevel.Get returns for zero points.
            userLevel = UserLevel.Get(new ExperiencePoints(0));

            // English is the one initial dictionary language, and the selected list starts empty.
            dictionaryLanguages = new List<Language> { Dictionaries.Language.ENGLISH };
            selectedLanguages = new List<Language>();
        }

        public override string ToString() {
            return registrationData.ToString();
        }

        public void SetCompany(Company company_) {
            company = company_;
        }

        /// <summary>
        /// Adds the other profile's purchases whose ids are not yet known, compared with
        /// string.Equals. It takes the other company only when this profile has none. It returns
        /// true only if one of these changed something; no other field is touched.
        /// </summary>
        public bool MergeWith(UserProfileData profile) {
            var dirty = false;

            if (null != profile._inAppPurchases && profile._inAppPurchases.Any()) {
                if (null == _inAppPurchases) {
                    _inAppPurchases = new List<Purchase>();
                }

                var unknownPurchases = profile._inAppPurchases
                    .Where(n => _inAppPurchases.None(i => string.Equals(i.id, n.id))).ToList();

                if (unknownPurchases.Count > 0) {
                    _inAppPurchases.AddRange(unknownPurchases);
                    dirty = true;
                }
            }

            if (null != profile.company && null == company) {
                company = profile.company;
                dirty = true;
            }

            return dirty;
        }

        /// <summary>
        /// Shortcut to the branding's freemium settings, used by the availability checks below.
        /// </summary>
        Configuration.PublisherBrandingConfiguration.Freemium freemium { get { return registrationData.publisherBranding.config.freemium; } }

        /// <summary>
        /// Properties have private setters; outside code changes a value only through the Set
        /// methods, each of which works on a clone.
        /// </summary>
        public class RegistrationData {
            [NotNull]
            public UserId userId { get; private set; }

            [NotNull, JsonProperty("name")]
            public string nickname { get; private set; }

            [CanBeNull]
            public string email { get; private set; }

            [JsonProperty("login")]
            private string login_;

            public string login {
                get { return login_; }
                set {
                    login_ = value;
                    // A null or empty login changes only login_, so email and facebookId keep
                    // their values. A login containing "@" is taken as the email, and any other
                    // login as the Facebook id.
                    if (!string.IsNullOrEmpty(value)) {
                        if (value.Contains("@"))
                            email = value;
                        else
                            facebookId = value;
                    }
                }
            }

            [CanBeNull]
            public Password password { get; private set; }

            [NotNull]
            public string firstName { get; private set; }

            [NotNull]
            public string lastName { get; private set; }

            [CanBeNull]
            public string facebookId { get; private set; }

            public Language nativeLanguage { get; private set; }
            public bool doubleOptIn { get; private set; }

            public bool advertisementsConsented { get; private set; }

            [NotNull]
            public PublisherBranding publisherBranding { get; private set; }

            public UserOrigin origin { get; private set; }
            public string twoLetterIsoRegionName { get; private set; }

            public CulturalRegions culturalRegion {
                get {
                    // If the branding lists no CAMENA countries, the result is None. Otherwise,
                    // with a list of "DE", a region of "DE" gives CAMENA, and any other region,
                    // including "", gives RestOfTheWorld.
                    if (publisherBranding.config.camenaCountries.Any()) {
                        return publisherBranding.config.camenaCountries.Contains(twoLetterIsoRegionName)
                            ? CulturalRegions.CAMENA
                            : CulturalRegions.RestOfTheWorld;
                    }
                    return CulturalRegions.None;
                }
            }

            public bool hasCultureRegion { get { return !string.IsNullOrEmpty(twoLetterIsoRegionName); } }

            public bool isAnonymous {
                // Anonymous means neither an email nor a Facebook id is set; a login or a password
                // does not count.
                get { return (string.IsNullOrEmpty(email) && string.IsNullOrEmpty(facebookId)); }
            }

            public bool hasPassword {
                get { return (null != password && !password.isEmpty); }
            }

            /// <summary>
            /// With both names empty, as the defaults leave them, this gives a single space.
            /// </summary>
            public string fullName { get { return firstName + " " + lastName; } }

            [UsedImplicitly]
            private RegistrationData() {
                // Defaults for a profile with no registration: nickname "You", empty names and
                // region, and Language.NULL.
                nickname = UserProfileData.INITIAL_USER_NAME;
                firstName = lastName = "";
                nativeLanguage = Language.NULL;
                twoLetterIsoRegionName = "";
            }

            public RegistrationData(UserId userId_, PublisherBranding branding_, UserOrigin origin_) : this() {
                userId = userId_;
                publisherBranding = branding_;
                origin = origin_;
            }

            private RegistrationData Clone() {
                // After cloning, the clone gets the same Password instance as the source, not the
                // one produced by CloningVat.Clone.
                var oldPasswd = password;
                var result = Common.CloningVat.Clone(this);
                result.password = oldPasswd;
                return result;
            }

            public override string ToString() {
                return string.Format("userId: {0}, origin: {1}, branding: {2}", userId, origin, publisherBranding);
            }

            RegistrationData CopyWith(Action<RegistrationData> setter) {
                // The setter changes only the clone; this instance stays as it was.
                var result = Clone();
                setter(result);
                return result;
            }

            [NotNull]
            public RegistrationData SetUserId(UserId userId_) {
                return CopyWith(x => { x.userId = userId_; });
            }

            [NotNull]
            public RegistrationData SetNickname(string nickname_) {
                return CopyWith(x => { x.nickname = nickname_; });
            }

            [NotNull]
            public RegistrationData SetEmail(string email_) {
                return CopyWith(x => { x.email = email_; });
            }

            [NotNull]
            public RegistrationData SetPassword(Password password_) {
                return CopyWith(x => { x.password = password_; });
            }

            [NotNull]
            public RegistrationData SetFirstName(string firstName_) {
                return CopyWith(x => { x.firstName = firstName_; });
            }

            [NotNull]
            public RegistrationData SetLastName(string lastName_) {
                return CopyWith(x => { x.lastName = lastName_; });
            }

            [NotNull]
            public RegistrationData SetFacebookId(string facebookId_) {
                return CopyWith(x => { x.facebookId = facebookId_; });
            }

            [NotNull]
            public RegistrationData SetNativeLanguage(Language nativeLanguage_) {
                return CopyWith(x => { x.nativeLanguage = nativeLanguage_; });
            }

            [NotNull]
            public RegistrationData SetDoubleOptIn(bool doubleOptIn_) {
                return CopyWith(x => { x.doubleOptIn = doubleOptIn_; });
            }

            [NotNull]
            public RegistrationData SetAdvertisementsConsented(bool advertisementsConsented_) {
                return CopyWith(x => { x.advertisementsConsented = advertisementsConsented_; });
            }

            [NotNull]
            public RegistrationData SetUserOrigin(UserOrigin userOrigin_) {
                return CopyWith(x => { x.origin = userOrigin_; });
            }

            [NotNull]
            public RegistrationData SetPublisherBranding(PublisherBranding publisherBranding_) {
                return CopyWith(x => { x.publisherBranding = publisherBranding_; });
            }

            [NotNull]
            public RegistrationData SetUserRegion(string twoLetterIsoRegionName_) {
                // Never change the values set in first user profile creation.
                // Change it only if it is set (or may be reset) to the initial value.
                // Note: Essential apps first profile is connected with region US which not in CAMENA region.
                //       And migration tools can detect CAMENA region from users phone number.
                //       But Movers/Prelim/etc have valid regionNames from the start.
                if (string.IsNullOrEmpty(twoLetterIsoRegionName_) || hasCultureRegion) {
                    return this;
                }
              
                return CopyWith(x => { x.twoLetterIsoRegionName = twoLetterIsoRegionName_; });
            }

            public RegistrationData MergeWith(RegistrationData registrationData_) {
                // The result starts as a copy of the incoming registration. Only the native
                // language and the region fall back to this instance's values when the incoming
                // ones are unset; every other field comes from the incoming data.
                var result = registrationData_.Clone();
                // Native language is nullable, however in this case we merge a none-nullable so we will always use the
                // native language of the guest user that just logged in
                if (Language.NULL == registrationData_.nativeLanguage) {
                    result.nativeLanguage = nativeLanguage;
                }
                // When logging in with a personal account, the country code of the user is irrelevant and is not set,
                // so we should not use the empty string the newly logged in account.
                if (result.twoLetterIsoRegionName.IsNullOrEmpty()) {
                    result.twoLetterIsoRegionName = twoLetterIsoRegionName;
                }
                return result;
            }

            /// <summary>
            /// Gives a registration with the constructor defaults: no user id, branding or origin
            /// set.
            /// </summary>
            public static RegistrationData Empty() {
                return new RegistrationData();
            }
        }

        public bool IsPurchased(Configuration.PublisherBrandingConfiguration.Freemium.Unlockable feature) {
            // A null feature, for example one that freemium.GetFeature did not find, counts as not
            // purchased.
            if (null == feature) {
                return false;
            }
            // True when any active purchase lists this feature's id among the features it unlocks.
            return GetActiveInAppPurchases().Any(a => a.GetUnlockedFeatures().Contains(feature.id));
        }

        public bool IsAvailable(Configuration.PublisherBrandingConfiguration.Freemium.Unlockable feature) {
            return GetPurchasableState(feature) == Configuration.PublisherBrandingConfiguration.Freemium.Unlockable.State.AVAILABLE;
        }

        private Configuration.PublisherBrandingConfiguration.Freemium.Unlockable.State GetPurchasableState(Configuration.PublisherBrandingConfiguration.Freemium.Unlockable feature) {
            // free-for-all, that is, no purchase is required at all
            if (null == feature.sku) {
                // A free AllCoursebooks feature returns here in either case and never reaches the
                // purchase, trial or dictionary checks. It is available only if every subject in
                // freemium.allSubjects is available.
                if (feature is Configuration.PublisherBrandingConfiguration.Freemium.AllCoursebooks) {
                    if (freemium.allSubjects.Any(a => !IsAvailable(a))) {
                        return Configuration.PublisherBrandingConfiguration.Freemium.Unlockable.State.NEEDS_TO_BE_PURCHASED;
                    }
                    return Configuration.PublisherBrandingConfiguration.Freemium.Unlockable.State.AVAILABLE;
                }
                else if (!feature.availableOnlyIfPurchased) {
                    return Configuration.PublisherBrandingConfiguration.Freemium.Unlockable.State.AVAILABLE;
                }
            }
            // Actually purchased
            if (IsPurchased(feature)) {
                return Configuration.PublisherBrandingConfiguration.Freemium.Unlockable.State.AVAILABLE;
            }
            // In test for a certain period
            if (feature.trialDays > 0 && !IsTrialExpired(feature.trialDays)) {
                return Configuration.PublisherBrandingConfiguration.Freemium.Unlockable.State.AVAILABLE;
            }
            // Has a particular dictionary purchase been made
            if (feature.availableIfAnyDictionaryIsPurchased && IsAnyDictionaryPurchased()) {
                return Configuration.PublisherBrandingConfiguration.Freemium.Unlockable.State.AVAILABLE;
            }

            // apparently not available
            return Configuration.PublisherBrandingConfiguration.Freemium.Unlockable.State.NEEDS_TO_BE_PURCHASED;
        }

        public bool IsAnyDictionaryPurchased() {
            // Three features are checked: the Oald and Business dictionaries and the multilingual
            // dictionary. The first purchased one ends the search.
            if (IsPurchased(freemium.GetFeature(DictionaryName.Oald))) {
                return true;
            }
            if (IsPurchased(freemium.GetFeature(DictionaryName.Business))) {
                return true;
            }
            if (IsPurchased(freemium.multilingualDictionary)) {
                return true;
            }
            return false;
        }

        public bool IsTrialExpired(int trialDays) {
            // The comparison is strict, so the moment that is exactly trialDays after creation
            // still counts as in the trial.
            return (SystemDate.now > creationTime.AddDays(trialDays));
        }

        public HashSet<DictionaryName> GetUnlockedDictionaryOrigins() {
            // Uses the full availability rules, including trials and dictionary purchases.
            // Essential is always added, and the set removes duplicates.
            return freemium.dictionaries.Where(d => IsAvailable(d)).Select(d => d.dictionaryName)
                .Concat(new[] { DictionaryName.Essential })
                .ToHashSet();
        }

        public HashSet<DictionaryName> GetAvailableDictionaryOrigins() {
            // Includes dictionaries that are purchased or not purchase-only, ignoring trials.
            // Essential is always added.
            return freemium.dictionaries.Where(d => IsPurchased(d) || !d.availableOnlyIfPurchased).Select(d => d.dictionaryName)
                .Concat(new[] { DictionaryName.Essential })
                .ToHashSet();
        }

        public HashSet<DictionaryName> GetAvailableDictionaryOriginsForWeb() {
            // && binds tighter than ||, so a dictionary is included when it has a sku, or when it
            // is purchase-only and purchased. Essential is always added.
            return freemium.dictionaries.Where(d => d.sku != null || d.availableOnlyIfPurchased && IsPurchased(d)).Select(d => d.dictionaryName)
                .Concat(new[] { DictionaryName.Essential })
                .ToHashSet();
        }

        public class EssentialAddToPracticeCounterData {

            protected int alreadyAdded;

            protected DateTime resetTime;
            /// <summary>
            /// The reset time starts at midnight of the current SystemDate day, and alreadyAdded
            /// starts at 0.
            /// </summary>
            protected EssentialAddToPracticeCounterData() {
                resetTime = SolvoVia.Common.SystemDate.now.Date;
            }
        }
    }
}
