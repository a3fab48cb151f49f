/*
 * Keeps one persisted user profile row in SQLite and caches it in the static _instance, so static
 * members call Retrieve(), change the cached object and then Store() it. OnStored keeps that
 * cached object current by copying each stored profile into it. Initialize must run first to
 * create the row, because Retrieve's own fallback factory throws. On top of this state the class
 * handles registration, login, account switching and logout, voucher redemption, review prompts
 * scheduled by experience points, dictionary languages, the English dialect, classroom membership,
 * freemium trials and a periodic free add-to-practice allowance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using SolvoVia;
using SolvoVia.Authentication;
using SolvoVia.Authentication.Server.Contracts;
using SolvoVia.ClassroomApi;
using SolvoVia.Common;
using SolvoVia.Configuration;
using SolvoVia.Content;
using static SolvoVia.CoreFeedbackApi;
using static SolvoVia.Dictionaries;
using static SolvoVia.Dictionaries.Oxford;
using SolvoVia.Dictionary;
using SolvoVia.Synchronization;
using SolvoVia.UserData;
using SolvoVia.UserData.Gamification;
using SolvoVia.Web;
using JetBrains.Annotations;
using MobileBackend.Common;
using MobileBackend.DictionaryApi;
using MobileBackend.ExerciseContent;
using MobileBackend.Synchronization;
using MobileBackend.UserData.Gamification;
using MobileBackend.TeacherSupportApi;
using Newtonsoft.Json;
using SQLite;

namespace MobileBackend.UserData
{
	/// <summary>
	/// Static helpers read and write this class through the single row keyed "user_profile_id",
	/// which Initialize, Retrieve and ResetCache all use.
	/// </summary>
	[TableAttribute("UserProfile")]
	public class UserProfile : SolvoVia.UserData.UserProfileData
	{
		/// <summary>
		/// Becomes true after a registration that proceeds and at the end of ChangeUserId once sync
		/// has finished; LoginImpl reads it to detect a switch to another account.
		/// </summary>
		public bool isLoggedIn;
		public Badge lastBadge;

		/// <summary>
		/// Backing field for the badges property, filled on first access.
		/// </summary>
		private Badge[] badges_;

		/// <summary>
		/// Cached singleton shared by every static member; filled by Retrieve, OnStored or
		/// ResetCache, and cleared by Initialize under unit tests.
		/// </summary>
		private static UserProfile _instance;

		/// <summary>
		/// Switched on by GetDebugUserName when the test nickname is entered and never switched off
		/// again, so later nicknames are read as date-shift commands.
		/// </summary>
		[Transient]
		private static bool debugMode;

		/// <summary>
		/// Keys are the simple type names of hints, so all instances of one hint class share a
		/// single entry.
		/// </summary>
		private readonly HashSet<string> shownCostHintDialogs = new HashSet<string>();
		/// <summary>
		/// The last branding ResetCache saw; it is used to build a fresh profile when no row
		/// exists.
		/// </summary>
		private static PublisherBranding testingBranding;
		public LearningItemSorting learningItemSorting = new LearningItemSorting();
		/// <summary>
		/// Features newly unlocked by the most recent voucher redemption; ActivateSubjects and
		/// GetLastRedemption read it until ResetLastRedemption clears it.
		/// </summary>
		private static VoucherRedemption voucherRedemption;

		public static bool ShowReviewPrompt()
		{
			return Retrieve().ShowReviewPromptImpl();
		}

		public static void DisableReviewPrompt()
		{
			Retrieve().DisableReviewPromptImpl();
		}

		/// <summary>
		/// reviewPromptAppearance is a small state machine: -1 means disabled, 0 means not
		/// scheduled yet, and n &gt; 0 means n thresholds are used up. Example with config [100,
		/// 300]: at 50 XP the first call sets next = 150 and returns false. At 160 XP it sets next
		/// = 460 and returns true. At 470 XP the count 2 is not below the length 2, so prompts are
		/// disabled and it returns true once more.
		/// </summary>
		bool ShowReviewPromptImpl()
		{
			if (reviewPromptAppearance < 0)
				return false;

			ExperiencePoints[] xpPointsForReviewRequest = registrationData.publisherBranding.config.mobile.reviewPromptXpPoints;

			if (xpPointsForReviewRequest == null || !xpPointsForReviewRequest.Any())
				return false;

			if (reviewPromptAppearance == 0)
				SetNextAppearance(xpPointsForReviewRequest);

			if (experiencePoints >= nextReviewPromptAppearanceXp)
			{
				if (reviewPromptAppearance < xpPointsForReviewRequest.Length)
					SetNextAppearance(xpPointsForReviewRequest);
				else DisableReviewPromptImpl();

				return true;
			}
			return false;
		}

		/// <summary>
		/// Reads the threshold at the current count and then increments the count, so callers must
		/// ensure reviewPromptAppearance &lt; Length. The first call is covered by the non-empty
		/// check.
		/// </summary>
		void SetNextAppearance(SolvoVia.UserData.Gamification.ExperiencePoints[] configuredReviewPromptXpPoints)
		{
			nextReviewPromptAppearanceXp = experiencePoints + configuredReviewPromptXpPoints[reviewPromptAppearance];
			reviewPromptAppearance++;
		}

		void DisableReviewPromptImpl()
		{
			reviewPromptAppearance = -1;
		}

		public static bool IsRegistrationNeeded()
		{
			return Retrieve().registrationData.publisherBranding.config.registration.isRegistrationNeeded;
		}

		public static async Task<bool> CheckEmailIsFree(string email)
		{
			return await AuthenticationServiceClient.instance.CheckEmailIsFree(email).ConfigureAwait(false);
		}

		/// <summary>
		/// An already logged-in profile is expected to be anonymous and is upgraded through
		/// UpdateRegistrationData; any other profile registers from scratch. The server result is
		/// returned either way, but the local profile changes only when
		/// ShouldProceedAfterRegistration agrees.
		/// </summary>
		public static async Task<AuthApiResult> RegisterUser(RegistrationData userData)
		{
			UserProfile instance = Retrieve();
			
			AlpDebug.Verify(instance.registrationData.userId == userData.userId);

			AuthApiResult registrationResult;
			if (instance.isLoggedIn)
			{
				AlpDebug.Verify(instance.registrationData.isAnonymous && !userData.isAnonymous);
				registrationResult = await AuthenticationServiceClient.instance.UpdateRegistrationData(userData, instance).ConfigureAwait(false);
			}
			else
			{
				registrationResult = await AuthenticationServiceClient.instance.RegisterUser(userData, instance).ConfigureAwait(false);
			}

			if (ShouldProceedAfterRegistration(userData, registrationResult))
			{
				// The cached profile receives the new data before the voucher, email and
				// notification steps, because RedeemVoucherCode reads the user id from it.
				instance.registrationData = userData;
				instance.isLoggedIn = true;
				instance.Store();
                await ApplyFirebaseVoucherCode().ConfigureAwait(false);
                await ApplicationSharedData.AddUserEmail(userData.email).ConfigureAwait(false);
                await UserNotification.DownloadAndSynchronize().ConfigureAwait(false);
            }
			return registrationResult;
		}

		public static async Task<AuthApiResult> Login(string email, Password password)
		{
			return await LoginImpl(() => AuthenticationServiceClient.instance.Login(email, password, Retrieve())).ConfigureAwait(false);
		}

		public static async Task<AuthApiResult> Login(string email, string rawPassword)
		{
			// Password.Create receives the email and the current branding along with the raw text
			// before the call is passed to the Password overload.
			return await Login(email, Password.Create(email, rawPassword, publisherBranding)).ConfigureAwait(false);
		}

        public static async Task<AuthApiResult> FacebookLogin(string accessToken)
        {
            return await LoginImpl(() => AuthenticationServiceClient.instance.FacebookLogin(accessToken, Retrieve())).ConfigureAwait(false);
        }

		public static async Task<AuthApiResult> TokenLogin(string token)
		{
			return await LoginImpl(() => AuthenticationServiceClient.instance.TokenLogin(token, Retrieve())).ConfigureAwait(false);
		}

		public static async Task<AuthApiResult> ForgotPassword(string email)
		{
			return await AuthenticationServiceClient.instance.ForgotPassword(email).ConfigureAwait(false);
		}

		/// <summary>
		/// The email is read first because the database wipe and ResetCache below replace the
		/// cached profile with a fresh one. It is then written back to shared application data, and
		/// the discount mode is cleared before the voucher is re-read.
		/// </summary>
		public static async Task Logout()
		{
			string userEmail = _instance.registrationData.email;

			await ChatClient.Stop().ConfigureAwait(false);

			await MobileSynchronization.PauseSync().ConfigureAwait(false);
			
			await SqliteDatabase.DeleteAll().ConfigureAwait(false);

			await ResetCache().ConfigureAwait(false);
			await ChatClient.ResetCache();

			await ApplicationSharedData.AddUserEmail(userEmail).ConfigureAwait(false);
			await ApplicationSharedData.SetDiscountMode(null).ConfigureAwait(false);

			// recreate a new voucher data
			// call get which will check for app store memory and
			// reset the voucher if needed (as discount mode is null this time)
			await ApplicationSharedData.GetVoucherCode().ConfigureAwait(false);
		}

		/// <summary>
		/// The user id and login state are captured before the provider runs, because the
		/// comparison after a successful login needs the values from before it. Example: logged in
		/// as A, login as B succeeds, so Logout wipes the data and then ChangeUserId(B) runs.
		/// Logged out with an anonymous id, login as B keeps the local data, which moves to B.
		/// </summary>
		private static async Task<AuthApiResult> LoginImpl(Func<Task<LoginResult>> loginProvider)
		{
			UserProfile currentProfile = Retrieve();
			UserId currentUserId = currentProfile.registrationData.userId;
			bool wasLoggedIn = currentProfile.isLoggedIn;

			// Sync is paused before the provider call; ChangeUserId later waits for
			// synchronization to complete before it marks the profile logged in.
			await MobileSynchronization.PauseSync().ConfigureAwait(false);

			LoginResult result = await loginProvider().ConfigureAwait(false);

			// Signing in as a different account first clears every local trace of the previous
			// one. Re-signing into the same account, or a failed login, keeps local data.
			if (result.success && wasLoggedIn && currentUserId != result.userId)
			{
				await Logout().ConfigureAwait(false);
				// Logout replaced the cached profile, so the old reference is dropped.
				currentProfile = Retrieve();
				AlpDebug.Verify(!currentProfile.isLoggedIn || currentProfile.registrationData.isAnonymous);
			}

			if (result.success)
			{
                await ChangeUserId(result.userId).ConfigureAwait(false);

                await ApplicationSharedData.AddUserEmail(currentProfile.registrationData.email).ConfigureAwait(false);

                await ApplyFirebaseVoucherCode().ConfigureAwait(false);
                await UserNotification.DownloadAndSynchronize().ConfigureAwait(false);
			}
			return result;
		}

		/// <summary>
		/// Returns false on a failed result or on a non-anonymous PHASE6 registration; in both
		/// cases RegisterUser keeps the local profile unchanged.
		/// </summary>
		private static bool ShouldProceedAfterRegistration(RegistrationData userData, AuthApiResult regResult)
		{
			// When not succeessful do not proceed with any action below
			if (!regResult.success)
				return false;

			// If preset account is used and it is also registered the first time
			// then do not proceed with the rest of the method,
			// as the users must sign in using the authentication screen that comes after this first registration
			// not try to authenticate immediatelly as this would also cause automatic authentication and profile modifications during first registration
			// and would cause various break points in the UI behavior
			if (userData.publisherBranding.config.registration.registrationType == PublisherBrandingConfiguration.Registration.RegistrationType.PHASE6
				&& !userData.isAnonymous)
				return false;

			return true;
		}

		/// <summary>
		/// A null id leaves everything untouched. Otherwise sync status is reset to DateTime zero
		/// and a new revision, the id is stored, and only after synchronization completes is
		/// isLoggedIn set. Callers therefore see the profile logged in only after that wait.
		/// </summary>
		private static async Task ChangeUserId(UserId newUserId)
		{
			if (newUserId == null) return;

            Logger.Info("Logged in as user {0}", newUserId);
            Logger.Debug("Resetting sync information");

			(await SynchronizationStatus.instance.ConfigureAwait(false)).Update(new DateTime(0), new ObjectRevision());
			var userProfile = Retrieve();
			userProfile.registrationData = userProfile.registrationData.SetUserId(newUserId);
			userProfile.Store();

			// Initialize wired the environment's user id getter to Retrieve(), so it already
			// reports the stored id.
			AlpDebug.Verify(JallatiaEnvironment.userId == newUserId);
			Logger.Debug("UserID is set temporarily"); // to be overwritten by server response

			await MobileSynchronization.WaitUntilSynchronizationCompleted().ConfigureAwait(false);

			userProfile = Retrieve();
			userProfile.isLoggedIn = true;
			userProfile.Store();
		}

	    /// <summary>
	    /// Redeems a code that the public overload saved while logged out. The saved code is
	    /// cleared after any redemption that returns, even an unsuccessful one; only an exception
	    /// keeps it stored for the next login.
	    /// </summary>
	    private static async Task ApplyFirebaseVoucherCode()
	    {
	        string storedVoucherCode = await ApplicationSharedData.GetVoucherCode().ConfigureAwait(false);

	        if (storedVoucherCode.IsNullOrEmpty())
	            return;
            
            try
            {
                await RedeemVoucherCode(storedVoucherCode).ConfigureAwait(false);
                
                Logger.Debug("Reset application voucher data");
                await ApplicationSharedData.SetVoucherCode(null).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occured during redeeming voucher code" + ex);
            }
	    }
        
	    /// <summary>
	    /// Null or empty codes return null. When logged in, the code is redeemed at once, and
	    /// company resources are refreshed only when the company becomes non-null and differs from
	    /// before. Example: null to X refreshes, X to null does not. When logged out, the code is
	    /// saved and null is returned.
	    /// </summary>
	    public static async Task<VoucherRedemptionResult> ApplyFirebaseVoucherCode(string code)
	    {
	         // ignore invalid codes silently
	        if (code.IsNullOrEmpty())
	            return null;

	        var userProfile = Retrieve();
            // apply code immediatelly if logged in
	        if (userProfile.isLoggedIn)
	        {
	            var oldCompany = userProfile.company;
                var result = await RedeemVoucherCode(code).ConfigureAwait(false);
                Subject.ResetCache();

                if (userProfile.company != null && !userProfile.company.Equals(oldCompany))
                    await MobileSynchronization.RefreshCompanyResources(userProfile.registrationData.publisherBranding, userProfile.company).ConfigureAwait(false);
                
                // close voucher code dialog if opened
                MobileSynchronization.PostRefreshUi();
                return result;
	        }
            // store for the next registration
            else
            {
                await ApplicationSharedData.SetVoucherCode(code).ConfigureAwait(false);
            }
	        return null;
	    }

        /// <summary>
        /// Does nothing on a server outside unit tests. The blocking Wait ensures the row exists
        /// before migration and before the environment getters are registered. Those getters call
        /// Retrieve on each use, so they follow later profile changes.
        /// </summary>
        public static void Initialize(PublisherBranding branding, string userDataPath)
		{
			if (Platform.isServer && !Platform.isUnitTest)
				return;

			if (Platform.isUnitTest)
				_instance = null;

			SqliteDatabase.Initialize(userDataPath);
			SqliteDatabase.GetOrCreate<UserProfile>("user_profile_id", () => {
				var profile = new UserProfile(branding);
				profile.Store();
				return profile;
			}).Wait();

			SqliteDatabase.Migration.MigrateRegistrationData(branding);
			JallatiaEnvironment.Initialize(() => Retrieve().registrationData.publisherBranding, () => Retrieve().registrationData.userId, () => Platform.type);
		}

        /// <summary>
        /// Data migration runs only when the version that last stored the profile differs from the
        /// running version. Artifact cleanup runs, blocking, on every call.
        /// </summary>
        public static async Task MigrateUserData()
        {
            var profile = Retrieve();
            if (profile.storedByAppVersion != Platform.versionString)
            {
                await SqliteDatabase.Migration.MigrateUserData(profile.registrationData.publisherBranding).ConfigureAwait(false);
                profile.SetAppVersion(Platform.versionString);
                profile.Store();
            }

            SqliteDatabase.Migration.CleanupArtifacts().Wait();
        }

        /// <summary>
        /// initialAppVersion is set only once. Example: a profile last stored by version A with no
        /// initial version, now run by version B, gets initial = A and stored = B. A brand-new
        /// profile gets the given version for both.
        /// </summary>
        public void SetAppVersion(string appVersion)
        {
            AlpDebug.Verify(!appVersion.IsNullOrEmpty());
            if (initialAppVersion.IsNullOrEmpty())
                initialAppVersion = storedByAppVersion.IsNullOrEmpty() ? appVersion : storedByAppVersion;
            
            storedByAppVersion = appVersion;
        }

        /// <summary>
        /// Only the user id, branding and origin carry over; every other registration field starts
        /// empty.
        /// </summary>
        public static RegistrationData CreateEmptyRegistrationData()
        {
            var userProfile = Retrieve();
            return new RegistrationData(userProfile.registrationData.userId, 
                userProfile.registrationData.publisherBranding, 
                userProfile.registrationData.origin);
        }

		public double percentsToNextLevel
		{
			get { return UserLevel.GetPercentsToNextLevel(experiencePoints); }
		}

		public ExperiencePoints nextLevelExperiencePoints
		{
			get { return UserLevel.GetNextLevelPoints(experiencePoints); }
		}

		/// <summary>
		/// The +1 counts the creation day, so a profile created today divides by 1. One created
		/// yesterday with 300 XP averages 150.
		/// </summary>
		public double averageExperiencePointsPerDay
		{
			get
			{
				return experiencePoints.value / (double)((SystemDate.now.Date - creationTime.Date).Days + 1);
			}
		}

		/// <summary>
		/// Built once per profile object with six badge instances, and the same array is returned
		/// on later reads.
		/// </summary>
		public Badge[] badges
		{
			get
			{
				return badges_ ?? (badges_ = new Badge[]
				{
					new DailyKpIncreaseBadge(),
					new ConcentrationBadge(),
					new SniperBadge(),
					new AllDueItemsPracticedBadge(),
					new ExtraMileBadge(),
					new DaysInRowBadge()
				});
			}
		}
	
		/// <summary>
		/// Returns the cache when set. Otherwise it blocks on loading the row and throws if none
		/// exists, so Initialize or ResetCache must have created the row first.
		/// </summary>
		public static UserProfile Retrieve()
		{
			// Sometimes SQLite doesn't store fields OnStored is called after that.
			return _instance ?? (_instance = SqliteDatabase.GetOrCreate<UserProfile>("user_profile_id", () => {
				throw new InvalidOperationException("No user profile found in a running app");
			}).Result);
		}

		public void Store()
		{
			SqliteDatabase.Store(this);
		}

		/// <summary>
		/// Marked as used implicitly, for reflection-based creation; application code uses the
		/// branding constructor.
		/// </summary>
		[JetBrains.Annotations.UsedImplicitly, Obsolete("This method should never be called directly")]
		public UserProfile()
		{}

		/// <summary>
		/// The origin is derived from the current platform type.
		/// </summary>
		public UserProfile(PublisherBranding branding) : base(branding, Platform.type.ToUserOrigin())
		{}

		/// <summary>
		/// The first stored profile becomes the singleton. Later ones are copied shallowly into it,
		/// so references already held through Retrieve see the new values.
		/// </summary>
		[Obsolete("This can only be called from BaseSqliteObjectExt")]
		public override void OnStored()
		{
			if (_instance == null)
				_instance = this;
			else
				CloningVat.ShallowCopyInto(this, _instance, null);
		}

		internal static void Reload()
		{
		}

		public static void SetName(string name)
		{
			name = GetDebugUserName(name);
			var userProfile = Retrieve();
			userProfile.registrationData = userProfile.registrationData.SetNickname(name);
			userProfile.Store();
		}

		/// <summary>
		/// With debugMode on, a nickname starting with a digit or '-' moves the clock by the first
		/// number found in it. A trailing 's' means seconds, 'h' means hours and anything else
		/// means days. Example: "3h" adds 3 hours and "2" adds 2 days. The nickname then becomes
		/// the current date string.
		/// </summary>
		private static string GetDebugUserName(string name)
		{
			// Check if test user name is set
			if (name == "Jallatia test 17")
			{
				debugMode = true;
				// The trigger name itself pins SystemDate to its current value, then falls through
				// and becomes a date-string nickname, since 'J' is not a digit.
				SystemDate.SetCurrentDate(SystemDate.now);
			}

			if (!debugMode)
				return name;

			// move current date and not set user time
			if (name.Length > 0)
			{
				if (char.IsDigit(name[0]) || name[0] == '-')
				{
					int val = int.Parse(new Regex("[0-9]+").Match(name).Value);

					char lastChar = name[name.Length - 1];
					if (lastChar == 's')
					{
						SystemDate.AddTimeToCurrentDay(TimeSpan.FromSeconds(val));
					}
					else if (lastChar == 'h')
						SystemDate.AddTimeToCurrentDay(TimeSpan.FromHours(val));
					else
						SystemDate.AddTimeToCurrentDay(TimeSpan.FromDays(val));
				}
			}

			return SystemDate.now.ToString();
		}

		#region Course Book Sorting 

		public static void SetLearningItemSorting(LearningItemSortingType sortBy, SortingOrder order)
		{
			var userProfile = Retrieve();
			userProfile.learningItemSorting = new LearningItemSorting(sortBy,order);
			userProfile.Store();
		}
		#endregion Course Book Sorting

        public static void SetCultureRegion(string twoLetterIsoRegionName)
        {
            var userProfile = Retrieve();
            userProfile.registrationData = userProfile.registrationData.SetUserRegion(twoLetterIsoRegionName);
            userProfile.Store();
        }

		#region Dictionary

		/// <summary>
		/// The language moves to the end of selectedLanguages and is appended to
		/// dictionaryLanguages before the profile is stored.
		/// </summary>
		private static void AddDictionaryLanguage(UserProfile userProfile, Language language)
		{
			AlpDebug.Verify(language != Language.NULL);
			userProfile.OnAddNewDictionaryLanguage(language);
			userProfile.dictionaryLanguages.Add(language);
			userProfile.Store();
		}

		/// <summary>
		/// Removing and then adding moves an existing entry to the end without duplicating it.
		/// Example: [DE, FR] plus DE becomes [FR, DE].
		/// </summary>
		private void OnAddNewDictionaryLanguage(Language language)
		{
			if (selectedLanguages == null) selectedLanguages = new List<Language>();
			selectedLanguages.Remove(language);
			selectedLanguages.Add(language);
		}

        /// <summary>
        /// Same move-to-end rule for a list; NULL and zero-valued entries are skipped.
        /// </summary>
        private void OnAddNewDictionaryLanguage(List<Language> languages)
        {
            if (selectedLanguages == null) selectedLanguages = new List<Language>();
            foreach (Language language in languages)
            {
                if (language != Language.NULL && (int) language != 0)
                {
                    selectedLanguages.Remove(language);
                    selectedLanguages.Add(language);
                }
            }
        }
        
		/// <summary>
		/// ONLY_PURCHASED without the multilingual dictionary returns a new list holding only
		/// English and leaves the profile unread. Otherwise it normalizes and returns the profile's
		/// own list object, so callers that change it change the profile.
		/// </summary>
		public static List<Language> GetUserLanguages( LanguageType type = LanguageType.INCLUDE_EXPIRED )
		{
		    if (type == LanguageType.ONLY_PURCHASED)
		        if (!publisherBranding.config.freemium.multilingualDictionary.IsAvailable())
		            return new List<Language> {Language.ENGLISH};

            var userProfile = Retrieve();
			userProfile.EnsureDictionaryLanguageCorrect();
			return userProfile.dictionaryLanguages;
		}

		public static Dictionary<TranslationsServiceName, Language[]> GetAvailableTranslationServiceLanguages()
		{
			return publisherBranding.config.mobile.availableTranslationsServiceLanguages;
		}

		/// <summary>
		/// English is forced into first place. If English is then the only entry and a native
		/// language is set, that language is appended. Example: [FR] becomes [EN, FR]; an empty
		/// list with native DE becomes [EN, DE]. Each change is stored.
		/// </summary>
		private void EnsureDictionaryLanguageCorrect()
		{
			if (dictionaryLanguages.Count == 0 || dictionaryLanguages.FirstOrDefault() != Language.ENGLISH)
			{
				dictionaryLanguages.Remove(Language.ENGLISH);
				dictionaryLanguages.Insert(0, Language.ENGLISH);
				Store();
			}

			if (dictionaryLanguages.Count == 1 && registrationData.nativeLanguage != Language.NULL && (int)registrationData.nativeLanguage != 0)
			{
				dictionaryLanguages.Add(registrationData.nativeLanguage);
				Store();
			}
		}

		/// <summary>
		/// NULL entries are dropped, English is moved to the front and the second entry becomes the
		/// native language. Example: [DE, EN, FR] becomes [EN, DE, FR] with native DE. A list
		/// holding only English clears the native language.
		/// </summary>
		public static void SetUserLanguages(IEnumerable<Language> languages)
		{
			var languageList = languages.Where(l => l != Language.NULL).ToList();
			if (languageList.Count == 0 || languageList.FirstOrDefault() != Language.ENGLISH)
			{
				languageList.Remove(Language.ENGLISH);
				languageList.Insert(0, Language.ENGLISH);
			}
			
			var userProfile = Retrieve();
			userProfile.dictionaryLanguages.Clear();
			userProfile.dictionaryLanguages.AddRange(languageList);
			if (languageList.Count > 1)
			{
				Language nativeLang = languageList[1];
				userProfile.registrationData = userProfile.registrationData.SetNativeLanguage(nativeLang);
			}
			else
			{
				userProfile.registrationData = userProfile.registrationData.SetNativeLanguage(Language.NULL);
			}

			userProfile.OnAddNewDictionaryLanguage(languageList);
			userProfile.Store();
		}
		#endregion Dictionary

		
		#region English Dialect

        /// <summary>
        /// AllDialects means "not decided yet". When the feature is on and nothing is decided, the
        /// dialect is derived from active subjects and persisted. With no active subjects, the
        /// audio profile decides without anything being stored.
        /// </summary>
        public EnglishDialect GetEnglishDialect()
        {
            if (!registrationData.publisherBranding.config.mobile.enableAmericanDictionary)
                return EnglishDialect.British;

            
            if (_englishDialect != EnglishDialect.AllDialects) 
                return _englishDialect;
            
            // figure that out from the subject data
            var subjects = Subject.ReadAll().Where(s => s.isActive).ToArray();
            
            if (subjects.Any())
            {
                var containsEnDialectSubject = subjects.Any(s => s.content.englishDialect == EnglishDialect.American);
                SetEnglishDialectImpl(containsEnDialectSubject ? EnglishDialect.American : EnglishDialect.British);
                return _englishDialect;
            }
            
            if (audioProfileLanguage == AudioGeoInfo.NorthAmericanEnglish)
                return EnglishDialect.American;
            
            return EnglishDialect.British;
        }

        public static void SetEnglishDialect(EnglishDialect dialect)
        {
			var userProfile = Retrieve();
			userProfile.SetEnglishDialectImpl(dialect);
			userProfile.Store();
        }

		/// <summary>
		/// AllDialects leaves audioProfileLanguage as it was; either concrete dialect also sets the
		/// matching audio region.
		/// </summary>
		public void SetEnglishDialectImpl(EnglishDialect dialect)
		{
			_englishDialect = dialect;
            if (dialect != EnglishDialect.AllDialects)
                audioProfileLanguage = dialect == EnglishDialect.American ? AudioGeoInfo.NorthAmericanEnglish : AudioGeoInfo.BritishEnglish;
			Store();
        }

        /// <summary>
        /// An empty sequence has no American subject and so sets British.
        /// </summary>
        public static void SetEnglishDialect(IEnumerable<Subject> subjects)
        {
            if (subjects.Any(s => s.content.englishDialect == EnglishDialect.American))
            {
                // stick with EnUS if any of the subjects is the country version
                SetEnglishDialect(EnglishDialect.American);
            }
            else
            {
                // reset data back to default (international version) if no subject has an en dialect
                SetEnglishDialect(EnglishDialect.British);
            }
        }
		#endregion English Dialect

		/// <summary>
		/// Returns null when no badge of that type is in the list.
		/// </summary>
		public static TBadge GetBadge<TBadge>() where TBadge : class
		{
			return Retrieve().badges.OfType<TBadge>().FirstOrDefault();
		}

		#region Cost Hints Last Execution

		/// <summary>
		/// Returns true if user has shown cost hint dialog
		/// </summary>
		public static bool IsShownCostHintDialog(BaseHint hint)
		{
			var userProfile = Retrieve();
			var hintId = hint.GetType().Name;
			return userProfile.shownCostHintDialogs.Contains(hintId);
		}

		/// <summary>
		/// Sets if user has shown cost hint dialog
		/// </summary>
		public static void SetShownCostHintDialog(BaseHint hint)
		{
			var userProfile = Retrieve();
			var hintId = hint.GetType().Name;

			if (!userProfile.shownCostHintDialogs.Contains(hintId))
			{
				userProfile.shownCostHintDialogs.Add(hintId);
				userProfile.Store();
			}
		}

		public void ClearHintsUsageHistory()
		{
			shownCostHintDialogs.Clear();
		}

		#endregion Cost Hints Last Execution

        #region Classroom

        public static PublisherBranding publisherBranding { get { return UserProfile.Retrieve().registrationData.publisherBranding; } }
	    public static CulturalRegions culturalRegion { get { return Retrieve().registrationData.culturalRegion; } }

        public static PublisherBrandingConfiguration.Freemium freemium { get { return publisherBranding.config.freemium; } }

        public static bool isInClassroom
        {
            get { return Retrieve().classroom != null; }
        }
        
	    public static async Task<UiClassroom> GetClassroom(string classroomToken)
	    {
	        return await IClassroomStudentService.instance.GetClassroom(classroomToken, Retrieve()).ConfigureAwait(false);
	    }
        
	    /// <summary>
	    /// The classroom is saved locally only after the service call completes, so a throwing call
	    /// leaves the profile unchanged.
	    /// </summary>
	    public static async Task JoinClassroom(UiClassroom requestedClassroom)
        {
            UserProfile userProfile = Retrieve();
            await IClassroomStudentService.instance.JoinClassroom(requestedClassroom.id, userProfile.registrationData.userId, userProfile).ConfigureAwait(false);
            userProfile.classroom = requestedClassroom;
            userProfile.Store();
        }

        /// <summary>
        /// Without a classroom it returns before any service call.
        /// </summary>
        public static async Task LeaveClassroom()
        {
            UserProfile userProfile = Retrieve();
            if (AlpDebug.VerifyFails(userProfile.classroom != null))
                return;

            await IClassroomStudentService.instance.LeaveClassroom(userProfile.classroom.id, userProfile.registrationData.userId, userProfile).ConfigureAwait(false);
            userProfile.classroom = null;
            userProfile.Store();
        }
        
        #endregion Classroom

        #region Unit Tests

        /// <summary>
        /// First waits for the pending practice-items task. When a cached profile exists, its
        /// branding is reused for a replacement profile created when no row is found. The subject
        /// cache is reset afterwards.
        /// </summary>
        internal static async Task<UserProfile> ResetCache()
        {
			await LearningItemProgress.PracticeCache.itemsInPracticeTask.ConfigureAwait(false);

			testingBranding = publisherBranding ?? testingBranding;

			_instance = await SqliteDatabase.GetOrCreate("user_profile_id",
				() => new UserProfile(testingBranding)).ConfigureAwait(false);

		    Subject.ResetCacheImpl();

            return Retrieve();
        }

		#endregion Unit Tests

        #region In-app Purchases Premium Feature

        public static bool hasPrimarySubscription => UserProfile.publisherBranding.config.freemium.hasPrimarySubscription;

        /// <summary>
        /// One-time purchases carry a fixed sentinel expiration and are excluded. The result is the
        /// latest expiration among the remaining purchases, or null when there are none or there is
        /// no primary subscription.
        /// </summary>
        public DateTime? GetPrimarySubscriptionExpiration()
        {
            if (!hasPrimarySubscription)
                return null;
            
            var subscriptions = GetInAppPurchases().Where(a => a.utcExpirationTime != Purchase.ONE_TIME_PURCHASE_EXPIRATION_TIME).ToList();
            if (!subscriptions.Any())
                return null;
            
            return subscriptions.MaxBy(a => a.utcExpirationTime).utcExpirationTime;
        }

        /// <summary>
        /// Trial days apply only with a primary subscription and no subscription purchase yet; the
        /// value is the largest trialDays of all unlockables.
        /// </summary>
        int GetPrimarySubscriptionTrialDays()
        {
            if (!hasPrimarySubscription)
                return 0;

            if (GetPrimarySubscriptionExpiration().HasValue) 
                return 0;

            return freemium.allUnlockables.Max(u => u.trialDays);
        }

        public bool hasPrimarySubscriptionTrialDays => GetPrimarySubscriptionTrialDays() > 0;

        /// <summary>
        /// The +1 counts the partial current day. Example: a 7-day trial created 2 days and 1 hour
        /// ago gives 4 days 23 hours, so Days is 4 and the result is 5. Negative values become 0.
        /// </summary>
        public int GetPrimarySubscriptionTrialDaysLeft()
        {
            int trialDays = GetPrimarySubscriptionTrialDays();
            if (trialDays <= 0)
                return 0;

            int trialDaysLeft = (creationTime.AddDays(trialDays) - SystemDate.now).Days + 1;
            return Math.Max(0, trialDaysLeft);
        }

		public bool isOldTrialExpired
		{
			get
			{
				// Without an old-trial length configured, the trial never counts as expired.
				if (freemium.freeOldTrialDays != null)
				{
					return IsTrialExpired(freemium.freeOldTrialDays.Value);
				}
				else
				{
					return false;
				}
			}
		}

		// trial days left or zero when trial was expired or not registered because whole app was unlocked (trial days don't matter then)
        public int trialDaysLeft
        {
            get
            {
                if (!freemium.freeOldTrialDays.HasValue || freemium.wholeApplication.IsAvailable() || isWholeApplicationLocked)
                    return 0;

                int trialDaysLeft = (creationTime.AddDays(freemium.freeOldTrialDays.Value) - SystemDate.now).Days + 1;
                return Math.Max(0, trialDaysLeft);
            }
        }

		/// <summary>
		/// True only in old-trial mode while the trial is running and the whole application has not
		/// been bought.
		/// </summary>
		public bool isOldTrialProceeding
		{
			get
			{
				if (!freemium.isOldTrial)
					return false;

				if (!isOldTrialExpired && !freemium.wholeApplication.IsAvailable())
					return true;

				return false;
			}
		}

		/// <summary>
		///  true when old mode application was purchased
		///  but not subscribed or already used trial day and bought
		/// </summary>
		public bool isWholeApplicationLocked
		{
			get
			{
				if (!freemium.isOldTrial)
					return false;

				if (!isOldTrialExpired)
					return false;

				if (freemium.wholeApplication.IsAvailable())
					return false;

				return true;
			}
		}

		/// <summary>
		/// The practice cache reset is started without waiting, and the subscription result is
		/// applied right after.
		/// </summary>
		public void UpdateSubscriptions(SubscriptionUpdateResult updateResult)
		{
			// all content may have been locked or unlocked so reset practice cache as it will force to reload all LIPs
			LearningItemProgress.PracticeCache.Reset().NoAwait();

			base.ApplySubscriptionUpdateResult(updateResult);
		}

        /// <summary>
        /// The receipt goes to the server with the user id, the returned subscriptions are applied
        /// and stored, and the result is returned. The Google Play and restore methods below follow
        /// the same steps.
        /// </summary>
        public static async Task<SubscriptionUpdateResult> RegisterAppStorePurchase(string receipt)
		{
			var userProfile = Retrieve();
			var subscriptionResult = await AuthenticationServiceClient.instance.RegisterAppStorePurchase(
				userProfile.registrationData.userId, receipt, userProfile).ConfigureAwait(false);

			userProfile.UpdateSubscriptions(subscriptionResult);
			userProfile.Store();
			return subscriptionResult;
		}

		public static async Task<SubscriptionUpdateResult> RegisterGooglePlayPurchase(GooglePlayPurchase.StoreData purchaseData)
		{
			var userProfile = Retrieve();
			var subscriptionResult = await AuthenticationServiceClient.instance.RegisterGooglePlayPurchase(
				userProfile.registrationData.userId, purchaseData, userProfile).ConfigureAwait(false);

			userProfile.UpdateSubscriptions(subscriptionResult);
			userProfile.Store();
			return subscriptionResult;
		}

		public static async Task<SubscriptionUpdateResult> RestorePurchases()
		{
			var userProfile = Retrieve();
			var subscriptionResult = await AuthenticationServiceClient.instance.RestorePurchases(
				userProfile.registrationData.userId, userProfile).ConfigureAwait(false);

			userProfile.UpdateSubscriptions(subscriptionResult);
			userProfile.Store();
			return subscriptionResult;
		}

        /// <summary>
        /// A failed result is returned with no local change. On success, features unlocked before
        /// the change are recorded, the company and subscriptions are applied and stored, and the
        /// redemption record is built. Subjects are activated and notifications synchronized, and
        /// on mobile, resource status is reset so downloads can start.
        /// </summary>
        public static async Task<VoucherRedemptionResult> RedeemVoucherCode(string voucherCode)
        {
            var userProfile = Retrieve();
            var result = await AuthenticationServiceClient.instance.RedeemVoucherCode(
                    userProfile.registrationData.userId, new VoucherCode(voucherCode), userProfile).ConfigureAwait(false);

			if (result.success)
			{
                Logger.Debug("Applying voucher code");

				// The snapshot must come before ApplySubscriptionUpdateResult; taken later, the
				// difference would be empty and no redemption would be recorded for
				// ActivateSubjects.
				var oldUnlockedFeatures = userProfile.GetActiveInAppPurchases().SelectMany(p => p.GetUnlockedFeatures()).ToHashSet();

				if (result.company != null)
					userProfile.SetCompany(result.company);

                userProfile.ApplySubscriptionUpdateResult(result);
                userProfile.Store();
           
                VoucherRedemption.SetVoucherRedemptionInfo(userProfile, result, voucherCode, oldUnlockedFeatures);

                await VoucherRedemption.ActivateSubjects();

                await UserNotification.DownloadAndSynchronize().ConfigureAwait(false);
				
				// when some content is unlocked or locked start downloading its resources
				if (Platform.isMobile)
					MobileResourceDownload.Initial.ResetResourcesStatus();
            }

            return result;
        }

		/// <summary>
		/// Holds the features that the last voucher newly unlocked.
		/// </summary>
		public class VoucherRedemption
		{
		    /// <summary>
		    /// Compared by the id of a fresh MultilingualDictionary instance.
		    /// </summary>
		    public bool hasUnlockedDictionary
                => unlockedFeatures.Contains(new PublisherBrandingConfiguration.Freemium.MultilingualDictionary().id);
		    private readonly PublisherBrandingConfiguration.Freemium.FeatureId[] unlockedFeatures;
		    
            private VoucherRedemption(PublisherBrandingConfiguration.Freemium.FeatureId[] unlockedFeatures)
            {
                this.unlockedFeatures = unlockedFeatures;
            }

            /// <summary>
            /// Returns a null task rather than a completed one when the dictionary was not
            /// unlocked, so callers must check for null before awaiting.
            /// </summary>
            public Task<string> GetDictionaryCover()
		    {
                if (!hasUnlockedDictionary)
                    return null;
                return MobileResourceDownload.GetMedia(ResourceName.CoursebookCover("full_version"));
		    }

            /// <summary>
            /// Picks subjects whose id value equals the value of an unlocked feature.
            /// </summary>
            public Subject[] GetSubjects()
            {
                return Subject.ReadAll()
                    .Where(s => unlockedFeatures.Select(f => f.value).Contains(s.subjectId.value))
                    .ToArray();
            }

            /// <summary>
            /// The purchase is the one whose store product id equals the voucher code. When no such
            /// purchase exists or it unlocks nothing new, the previous record stays in place.
            /// </summary>
            public static void SetVoucherRedemptionInfo(UserProfile userProfile, VoucherRedemptionResult purchase, string voucherCode, HashSet<PublisherBrandingConfiguration.Freemium.FeatureId> oldUnlockedFeatutes)
            {
                var purchaseInfo = purchase.activePurchases.FirstOrDefault(p => p.nativeProductStoreId == voucherCode);
                if (purchaseInfo == null)
                    return;

                var newlyUnlockedFeatures = purchaseInfo.GetUnlockedFeatures()
                    .Where(f => !oldUnlockedFeatutes.Contains(f)).ToArray();

                if (!newlyUnlockedFeatures.Any()) return;
                if (newlyUnlockedFeatures.Length == 0) return; // nothing was unlocked

                voucherRedemption = new VoucherRedemption(newlyUnlockedFeatures);
            }

            public static VoucherRedemption GetLastRedemption()
            {
                return voucherRedemption;
            }

            public static void ResetLastRedemption()
            {
                voucherRedemption = null;
            }

            /// <summary>
            /// Activates at most the first three matching subjects one after another, in ReadAll
            /// order, using the configured first-unit flag.
            /// </summary>
            public static async Task ActivateSubjects()
            {
                var lastRedemption = GetLastRedemption();
                if (lastRedemption == null) return;

                bool activateFirstUnit = Retrieve().registrationData.publisherBranding.config.practiceWorkflow.activateFirstUnitByDefault;

                foreach (Subject s in lastRedemption.GetSubjects().Take(3))
                    await s.Activate(activateFirstUnit).ConfigureAwait(false);
            }
        }
        #endregion In-app Purchases Premium Feature

		public static HashSet<DictionaryName> GetAvailableDictionaryOrigins()
		{
			// The static method's name hides the base instance method, so the cast is needed to
			// reach it.
			return ((SolvoVia.UserData.UserProfileData)Retrieve()).GetAvailableDictionaryOrigins();
		}

		public static HashSet<DictionaryName> GetUnlockedDictionaryOrigins()
		{
			return ((SolvoVia.UserData.UserProfileData)Retrieve()).GetUnlockedDictionaryOrigins();
		}

		/// <summary>
		/// Drops coursebook unlockables, both the all-coursebooks kind and single coursebooks, and
		/// keeps only available ones.
		/// </summary>
		public IEnumerable<PublisherBrandingConfiguration.Freemium.Unlockable> GetAllAvailableFeatures()
		{
            //Remove DRb and CBs
		    return freemium.allUnlockables
                .Where(f => !(f is PublisherBrandingConfiguration.Freemium.AllCoursebooks) && !(f is PublisherBrandingConfiguration.Freemium.Coursebook))
		        .Where(f => f.IsAvailable());
        }

		/// <summary>
		/// Created on first read when the backing field is empty, so the getter never returns null.
		/// </summary>
		[JsonPropertyAttribute("essentialAddToPracticeControl"), SQLite.Ignore, JetBrains.Annotations.UsedImplicitly]
		public EssentialAddToPracticeCounter essentialAddToPracticeCounter
		{
			get
			{
				return (EssentialAddToPracticeCounter)(_essentialAddToPracticeCounter = _essentialAddToPracticeCounter ?? new EssentialAddToPracticeCounter());
			}
			private set
			{
				_essentialAddToPracticeCounter = value;
			}
		}

		static PublisherBrandingConfiguration.Freemium.EssentialAddToPractice essentialAddToPractice
			=> publisherBranding.config.freemium.essentialAddToPractice;

		/// <summary>
		/// ResetCounter moves resetTime forward by whole periods until it is in the future and
		/// clears the count. Example: with a 7-day period and resetTime 10 days ago, two steps put
		/// it 4 days ahead and set the count to 0.
		/// </summary>
		public class EssentialAddToPracticeCounter : EssentialAddToPracticeCounterData
		{
			void ResetCounter()
			{
				var config = UserProfile.publisherBranding.config.freemium.essentialAddToPractice;
				while (SystemDate.now > resetTime)
				{
					resetTime += TimeSpan.FromDays(config.freeAddToResetDurationDays);
					alreadyAdded = 0;
				}
			}
			
			/// <summary>
			/// The counter is reset first. A purchased feature returns 100, which is meant only for
			/// tests. Exceeding the limited number of months since profile creation gives 0.
			/// Otherwise the result is the limit minus what was added, floored at 0; for example,
			/// limit 20 with 25 added gives 0.
			/// </summary>
			public int freeWordsRemaining
			{
				get
				{
					ResetCounter();
                    var config = UserProfile.publisherBranding.config.freemium.essentialAddToPractice;
                    if (config.IsAvailable())
                    {
                        AlpDebug.Verify(Platform.isUnitTest, "This shouldn't be called when the feature is purchased");
                        return 100; // just to make is look fairly good in the tests
                    }
					if (config.LimitedNumberOfMonthsExceededFrom(UserProfile.Retrieve().creationTime))
                        return 0;

                    return Math.Max(config.freeAddToPracticeItems - alreadyAdded, 0);
				}
			}

			/// <summary>
			/// Resetting first makes the addition count toward the current period. Storing goes
			/// through Retrieve, so only the cached profile's counter is persisted.
			/// </summary>
			public void OnCardAdded(LearningItemProgress learningItem)
			{
				ResetCounter();
                ++alreadyAdded;
				UserProfile.Retrieve().Store();
			}
		}

		public static bool IsAddToPraticeAllowedByFreemium()
		{
			return essentialAddToPractice.IsAvailable() || !IsAddToPracticeLimitExceeded();
		}

		public static bool IsAddToPraticeAllowedByFreemium(LearningItemId learningItemId)
		{
			// Items in an active unit are always allowed, whatever the freemium limit.
			return learningItemId.IsInActiveUnit() || IsAddToPraticeAllowedByFreemium();
		}

		public static bool IsAddToPracticeLimitExceeded()
		{
			// Short-circuiting skips the counter when the feature is purchased, which avoids its
			// test-only branch.
			return !essentialAddToPractice.IsAvailable() && GetFreeWordsRemaining() <= 0;
		}
		
		public static int GetFreeWordsRemaining()
		{
			var upd = Retrieve();
			return upd.essentialAddToPracticeCounter.freeWordsRemaining;
		}

        /// <summary>
        /// Only ONLY_PURCHASED changes GetUserLanguages; INCLUDE_EXPIRED is the default and has no
        /// separate branch.
        /// </summary>
        public enum LanguageType{
            ONLY_PURCHASED,
            INCLUDE_EXPIRED,
        }
	}
}
