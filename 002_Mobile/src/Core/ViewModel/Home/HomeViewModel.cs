/*
 * Backs the home dashboard: most properties re-read the current user profile through
 * UserProfile.Retrieve() on every access, and the two setters retrieve the profile, change it and
 * Store it again. DueCardsCount is filled only by FetchAsync, so the practice titles, labels and
 * CanPractice see zero until that call has been awaited. Unit auto-activation asks Subject for
 * subjects that still have inactive units and reports the outcome through callbacks supplied by
 * the caller instead of navigating itself. Company branding (logo, backgrounds, gradient) falls
 * back to built-in images or colours, or to null, when the profile has no company or a lookup
 * throws.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

using MobileBackend;
using MobileBackend.ExerciseContent;
using MobileBackend.UserData;
using MobileBackend.UserData.Gamification;
using MobileBackend.DictionaryApi;
using MobileBackend.Common;
using SolvoVia.Common;
using SolvoVia.UserData;
using SolvoVia.UserData.Gamification;
using static SolvoVia.Dictionaries;

using Mobile.Tools;
using Mobile.Intro;

namespace Mobile.Core.ViewModel.Home
{
    public class HomeViewModel
    {
        #region View model logic

		#region Output

		// New stuff

		public string NothingToActivateMessage
		{
			get 
			{ 
				return Localization.Translate("There are no more words due for practice today");
			}
		}

		public string ActivateUnitDialogTitle
		{
			get 
			{ 
				return Mobile.Tools.Localized.Unit.UnitActivation;
			}
		}

		public string ActivateUnitDialogMessage(string unitName, string bookName)
		{
			return string.Format(Mobile.Tools.Localized.Unit.DoYouWantToActivate, unitName, bookName);
		}

		// End of new stuff

		public string LastEarnedExperiencePoints
		{
			get
			{
				ExperiencePoints points = UserProfile.Retrieve().lastExperiencePoints;
				// A profile with no recorded last experience award shows "0".
				if(points != null)
				{
					return points.value.ToString();
				}
				return "0";
			}
		}

		public int UserLevel
		{
			get 
			{
				return UserProfile.Retrieve().userLevel.value;
			}
		}

		public string UserName
		{
			get
			{
				return UserProfile.Retrieve().registrationData.nickname;
			}
		}

		public bool ShowUserNameView
		{
			get 
			{
				// The user name view is shown only when the native language is English; any other
				// language hides it.
				return UserProfile.Retrieve().registrationData.nativeLanguage == Language.ENGLISH;
			}
		}

		public float PercentInCurrentLevel
		{
			get 
			{
				return (float) UserProfile.Retrieve().percentsToNextLevel;
			}
		}

		public Badge LastBadge
		{
			get 
			{
				return UserProfile.Retrieve().lastBadge;
			}
		}

		public bool IsLastBadgeSelectable
		{
			get 
			{
                // With no badge earned yet there is nothing to open, and a badge at level 0 is
                // also not selectable.
                if(UserProfile.Retrieve().lastBadge == null) return false;
				return UserProfile.Retrieve().lastBadge.level != 0;
			}
		}

		public File ProfileImageFile
		{
			get 
			{ 
				return File.FromPath("Images/Controller/Main/User_def");
			}
		}

		public File LastBadgeImageFile
		{
			get
			{ 
				var lastBadge = UserProfile.Retrieve().lastBadge;
				// Without a last badge the locked placeholder image is used, so the view always
				// gets a file.
				return (lastBadge != null) 
					? File.FromPath("Images/Controller/Statistics/Badges/" + lastBadge.smallImageName) 
					: File.FromPath("Images/Controller/Statistics/Badges/locked-small");
			}
		}

		public string LastBadgeTitle
		{
			get 
			{
				var lastBadge = UserProfile.Retrieve().lastBadge;
				return (lastBadge != null) ? lastBadge.title : "";
			}
		}

		public int LastOpenedPage
		{
			get
			{
				// The profile stores the page as uint; in the default unchecked context a stored
				// value above int.MaxValue casts to a negative int and falls back to page 0, as
				// does exactly int.MaxValue.
				var page = (int)UserProfile.Retrieve().lastDashboardPage;
				if(page < 0 || page >= int.MaxValue)
				{
					return 0;
				}
				return page;
			}
			set
			{
				var profile = UserProfile.Retrieve();
				// A negative value wraps here, e.g. -1 is stored as 4294967295, which the getter
				// reads back as -1 and turns into 0.
				profile.lastDashboardPage = (uint)value;
				profile.Store();
			}
		}

		public bool DashboardSwiped
		{
			get
			{
				return UserProfile.Retrieve().dashboardSwiped;
			}
			set
			{
				var profile = UserProfile.Retrieve();
				profile.dashboardSwiped = value;
				profile.Store();
			}
		}

		#endregion

		#region Core logic

		// New home helpers

		public async Task ProceedAutoActivation(Action showUnitsList, Action<Unit, string> showUnitActivationDialog, Action showNothingToActivateDialog, Subject preferedSubject = null)
		{
			var subjectsWithNotActiveUnits = await GetListOfSubjectsWithNotActiveUnits();
			Subject activeSubject = null;

			//if active subject available
			if(subjectsWithNotActiveUnits.Any())
			{
				// The preferred subject wins only if its subjectId matches one of the subjects
				// that still have inactive units; otherwise the first such subject is used. On a
				// match the passed-in preferedSubject object is kept, not the list element.
				if(preferedSubject != null)
				{
					foreach (var subject in subjectsWithNotActiveUnits)
					{
						if(subject.subjectId == preferedSubject.subjectId)
						{
							activeSubject = preferedSubject;
						}
					}
				}
				if(activeSubject == null)
				{
					activeSubject = subjectsWithNotActiveUnits.First ();
				}
				// A subject can have inactive units yet no next unit to offer; in that case the
				// user is sent to the units list to choose.
				var unitToActivate = activeSubject.GetNextUnitToActivate();
				//if no unit to activate
				if (unitToActivate == null) 
				{
					//navigate to units view
					showUnitsList.Invoke ();
				} 
				else 
				{
					// The dialog gets the unit and the subject title, the same unit/book pair that
					// ActivateUnitDialogMessage formats.
					showUnitActivationDialog.Invoke (unitToActivate, activeSubject.title);
				}
			} 
			else 
			{
				// 		if no subjects whith not actove units
				// 			show no words alert
				showNothingToActivateDialog.Invoke ();
			}
		}
        //used to understand can we totally activate next unit
        //and to draw correct button picture
        public async Task<bool> CanActivateUnit()
        {
            //get subject list
            var subjects = await GetListOfSubjectsWithNotActiveUnits();

            // True whenever at least one subject still has inactive units, whichever unit would be
            // chosen.
            if(subjects.Any())
            {
                return true;
            }
            else 
            {
                return false;
            }
        }

		async Task<List<Subject>> GetListOfSubjectsWithNotActiveUnits()
		{
            return await Subject.GetListOfSubjectsWithNotActiveUnits();
		}

		public async Task<CardListViewModel> AllDueWordsViewModel()
		{
			// Each call builds a new list view model from all UI patterns that are currently due.
			return new CardListViewModel(await UiPattern.GetAllDueUiPatterns());
		}

		// endnew home helpers
		public bool CanPractice
		{
			get{ return DueCardsCount > 0; }
		}

		public bool ShowPlusLabel
		{
			get
			{ 
				return DueCardsCount <= 0;
			}
		}

		public bool TrialButtonShown
		{
			get
			{ 
				return UserProfile.Retrieve ().isOldTrialProceeding; 
			}
		}

		public static string TrialPeriodTitle
		{
			get { 
				var daysLeft = UserProfile.Retrieve ().trialDaysLeft;
				// The second format argument adds the plural ending: exactly 1 gives no suffix,
				// and any other count such as 0 or 3 gives "s".
				return Localization.Translate("{0} day{1} left",daysLeft,daysLeft==1 ?  "":"s" );  
			}
		}

		public static bool IsApplicationLocked
		{
			get { return UserProfile.Retrieve ().isWholeApplicationLocked; }
		}

		public static bool IsOldTrial
		{
			// Unlike the neighbouring properties, this reads UserProfile.freemium directly instead
			// of a retrieved profile.
			get { return UserProfile.freemium.isOldTrial; }
		}

		public static bool IsOldTrialProceeding
		{
			get { return UserProfile.Retrieve ().isOldTrialProceeding; }
		}


		/// <summary>
		/// Only FetchAsync in this class sets this count, so it stays zero until the first fetch
		/// completes and keeps its value until the next fetch.
		/// </summary>
		public int DueCardsCount {get; private set;}
		public bool IsDefaultBookActive {get; private set;}

		public static bool ShowDictionarySearchBar
		{
			get {return Application.mobileConfig.showDictionarySearchBox;}
		}

		public async Task<string> GetDashboardPracticeTitle()
		{
			// Three-way choice: due cards mean practice; otherwise the title offers adding units
			// if any subject has inactive units, else adding words. CanActivateUnit is queried
			// only when no cards are due.
			if(DueCardsCount > 0)
			{
				return Mobile.Tools.Localized.Home.PracticeUnit;
			}
			else if(await CanActivateUnit())
			{
				return Mobile.Tools.Localized.Home.AddUnitsButtonTitle;
			}
			else
			{
				return Mobile.Tools.Localized.Home.AddWordsButtonTitle;
			}
		}

		public async Task<string> GetDashboardPracticeAdditionalString()
		{
			// Uses the same branch order as GetDashboardPracticeTitle, so the title and this
			// subtitle describe the same state.
			if(DueCardsCount > 0)
			{
				return string.Empty;
			}
			else if(await CanActivateUnit())
			{
				return Mobile.Tools.Localized.Home.AllDonePracticeMoreUnit;
			}
			else
			{
				return Mobile.Tools.Localized.Home.AllDonePracticeMoreDictionary;
			}
		}

		public string DashboardForTodayString
		{
			get
			{
				// Zero or negative counts show the all-done text; otherwise two localized
				// fragments are joined, and DashboardDueCardsCountString supplies the number.
				return DueCardsCount <= 0 ?
					Mobile.Tools.Localized.Home.AllDoneForToday :
					Mobile.Tools.Localized.Home.WordsToPractice + Mobile.Tools.Localized.Home.ForToday;
			}
		}

		public string DashboardDueCardsCountString
		{
			get
			{
				return DueCardsCount <= 0 ?
					string.Empty :
					DueCardsCount.ToString();
			}
		}

		public async Task FetchAsync()
		{
			DueCardsCount = await LearningItemProgress.GetDueProgressesCount();
		}

		#region Company logo

		public File DefaultCompanyLogo
		{
			get { return File.FromPath("Images/Controller/Home/homelogo"); }
		}

		public bool IsCompany
		{
			get { return UserProfile.Retrieve().company != null; }
		}

		public System.IO.Stream GetCompanyLogo(ImageResolution resolution)
		{
			// Any exception from the profile or the download is swallowed and reported as null, so
			// callers must handle a missing stream, for example with DefaultCompanyLogo.
			try
			{
				var company = UserProfile.Retrieve().company;
				return company == null ? null : MobileResourceDownload.GetLogo(company,resolution);
			}
			catch
			{
				return null;
			}
		}

		#endregion

		public System.IO.Stream GetComplanyBackgroudLeft()
		{
			return GetCompanyBackgound((company) => MobileResourceDownload.GetBackgroundLeftStream (company));
		}

		public System.IO.Stream GetComplanyBackgroudCenter()
		{
			return GetCompanyBackgound((company) => MobileResourceDownload.GetBackgroundCenterStream (company));
		}

		public System.IO.Stream GetComplanyBackgroudRight()
		{
			return GetCompanyBackgound((company) => MobileResourceDownload.GetBackgroundRightStream (company));
		}

		System.IO.Stream GetCompanyBackgound(Func<Company,System.IO.Stream> getStream)
		{
			try
			{
				// The company is passed on even when it is null, and any exception thrown by the
				// stream getter becomes a null result.
				return getStream == null ? null : getStream(UserProfile.Retrieve ().company);
			}
			catch
			{
				return null;
			}
		}

		public ColorGradient GetCompanyTopAndBottomGradient()
		{
			// The default blue gradient is built first so that every exit, including the catch,
			// has a fallback.
			var currentColorGradient = ColorGradient.FromColors(Colors.Lead.PracticeButtonTopGradientBlue,Colors.Lead.PracticeButtonBottomGradientBlue);
			if(!IsCompany) {return currentColorGradient;}

			try
			{
				var companyGradient = UserProfile.Retrieve ().company.GetPracticeButtonGradient ();
				if(companyGradient == null)
				{
					return currentColorGradient;
				}
				// The company gradient holds its top and bottom colours as hex strings.
				return ColorGradient.FromHex (companyGradient.topColor,companyGradient.bottomColor);
			}
			catch(Exception e)
			{
				System.Diagnostics.Debug.WriteLine (e);
				return currentColorGradient;
			}
		}

		public Task ViewAppeared()
		{
			// Notifies synchronization that the home screen is visible; ViewDisappeared sends the
			// matching hidden notice.
			return MobileSynchronization.OnHomeScreenShown ();
		}

		public Task ViewDisappeared()
		{
			return MobileSynchronization.OnHomeScreenHidden ();
		}

		public void SetRefreshableCallback(Action callback)
		{
			// The callback is handed to MobileSynchronization, which can invoke it later to
			// refresh the home screen.
			MobileSynchronization.RegisterUiRefreshCallback (callback);
		}

		#endregion

		#region Wizard

		public FirebaseUnlockViewModel FirebaseUnlockViewModel {get;set;}

		public bool ShowWizard 
		{
			get 
			{
				// Waits synchronously on ReadActivated through Result; the wizard is shown only
				// when no activated subject has isActive set, which includes an empty list.
				return Subject.ReadActivated().Result.Any(s => s.isActive) == false;
			}
		}

		public bool ShowFirebaseScreen
		{
			get 
			{
				// Reading this property has a side effect: when a last voucher redemption exists,
				// it replaces FirebaseUnlockViewModel, so that property is set only after this one
				// has returned true. An exception from the lookup counts as no redemption, and any
				// earlier FirebaseUnlockViewModel is then left as it was.
				UserProfile.VoucherRedemption lastRedemption = null;
				try
				{
					lastRedemption = UserProfile.VoucherRedemption.GetLastRedemption ();
				}
				catch (Exception)
				{}
				if(lastRedemption != null)
				{
					FirebaseUnlockViewModel = new FirebaseUnlockViewModel (lastRedemption);
				}
				return lastRedemption != null;
			}
		}
		#endregion

        #endregion
	}
}
