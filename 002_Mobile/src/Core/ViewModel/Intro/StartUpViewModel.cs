/*
 * Backs the intro and sign-in flow. Most members read the stored UserProfile each time they are
 * accessed, and only a few setters write it back. Members cover sign-in and registration state,
 * tutorial and region flags, Facebook login and email checks, and icon path lookup. The
 * ShowFirebaseScreen getter also creates FirebaseUnlockViewModel as a side effect.
 */
using System;
using System.Threading.Tasks;

using Mobile.Intro;
using Mobile.Core.Tools.Extentions;
using Mobile.Core.Model;

using MobileBackend.UserData;
using SolvoVia.Common;
using Mobile.Tools;
using MobileBackend.ExerciseContent;
using Mobile;
using System.Linq;

namespace Mobile.Core.ViewModel.Intro
{
    /// <summary>
    /// Startup view model.
    /// </summary>
    public class StartUpViewModel
    {
        /// <summary>
        /// Gets a value indicating whether this instance is logged in.
        /// </summary>
        public bool IsSignedIn
        {
            get
            {
                // The profile can be absent before any sign-in, so a null profile counts as not
                // signed in.
                var userProfile = UserProfile.Retrieve();
                return userProfile != null && userProfile.isLoggedIn;
            }
        }

        public string Email { get; set; }

        public enum RegistrationState 
        {
            Init, Continue
        }

        public RegistrationState State { get; set; }

        public enum Icon
        {
            Facebook, Back,
            EmailFocused, EmailNormal, EmailWrong, EmailCorrect,
            Dorlezo, JallatiaWorld
        }

        /// <summary>
        /// With no arguments, the view model starts in the Init registration state with the Dorlezo
        /// logo icon.
        /// </summary>
        public StartUpViewModel(RegistrationState state = RegistrationState.Init, Icon icon = Icon.Dorlezo)
        {
            State = state;
            LogoIcon = icon;
        }

        /// <summary>
        /// Returns a fixed resource path for each Icon member and an empty string for any value
        /// outside them. The email entries match the names TextFieldIconName.IconFactory builds.
        /// </summary>
        public static string GetIconDescription(Icon icon)
        {
            switch (icon)
            {
                case Icon.Facebook:
                    return "Images/Controller/Intro/fb_logo";
                case Icon.Back:
                    return "Images/Navigation/arrow_back";
                case Icon.EmailFocused:
                    return "Images/Controller/Sign/email_signin_focus";
                case Icon.EmailNormal:
                    return "Images/Controller/Sign/email_signin_normal";
                case Icon.EmailWrong:
                    return "Images/Controller/Sign/email_wrong";
                case Icon.EmailCorrect:
                    return "Images/Controller/Sign/email_correct";
                case Icon.Dorlezo:
                    return "Images/Controller/About/logo.png";
                case Icon.JallatiaWorld:
                    return "Images/Controller/About/jallatia_world";
                default:
                    return string.Empty;
            }
        }

        public bool HasNativeLanguage
        {
            get
            {
                // Counts as having a native language whenever the stored value is anything other
                // than Language.NULL.
                return UserProfile.Retrieve().registrationData.nativeLanguage != SolvoVia.Dictionaries.Language.NULL;
            }
        }

        public bool HasCultureRegion
        {
            get
            {
                return UserProfile.Retrieve().registrationData.hasCultureRegion;
            }
        }

        public Icon LogoIcon
        {
            get;
            private set;
        }

        public bool TokenLoginNeeded
        {
            get
            {
                return FirebaseLoginManager.TokenLoginNeeded;
            }
        }

        public bool TutorialWasShown
        {
            get
            {
                var profile = UserProfile.Retrieve();
                return profile.isTutorialShown;
            }
        }

        /// <summary>
        /// Sets the flag on the retrieved profile and then calls Store, so the change persists
        /// beyond this profile instance.
        /// </summary>
        public void SetTutorialWasShown()
        {
            var profile = UserProfile.Retrieve();
			profile.isTutorialShown = true;
            profile.Store ();
        }

        public void SetCultureRegion(string twoLetterIsoRegionName)
        {
            MobileBackend.UserData.UserProfile.SetCultureRegion(twoLetterIsoRegionName);
        }

        public string TwoLetterIsoRegionName { get; set; }

        /// <summary>
        /// Gets the LastUserEmail from local storage
        /// </summary>
        public async Task<string> GetLastUserEmailForLoginScreen()
        {
            return await MobileBackend.Common.ApplicationSharedData.GetLastUserEmailForLoginScreen();
        }

		/// <summary>
		/// Returns null on success, the API's error message when the result carries one, and a
		/// localized generic error for any exception thrown by the login call.
		/// </summary>
		public async Task<string> SignInViaFacebook(string token)
		{
			try
			{ 
				var apiResult = await UserProfile.FacebookLogin(token);	
                if (apiResult.errorMessage!=null)
                {
    				return apiResult.errorMessage;
                }
			}
			catch (Exception)
			{
				return Localized.Common.Error.SomethingWrong;
			}

			return null;
		}

        /// <summary>
        /// Check if is registration needed via email
        /// </summary>
        public bool IsRegistrationNeeded => UserProfile.IsRegistrationNeeded();

        /// <summary>
        /// Check is Facebook login enabled
        /// </summary>
        public bool IsFacebookLoginEnabled => 
            UserProfile.Retrieve().registrationData.publisherBranding.config.mobile.registration.facebookRegistration;

        /// <summary>
        /// Check if user has anonymus profile
        /// </summary>
        public bool IsAnonymus => UserProfile.Retrieve().registrationData.isAnonymous;

        /// <summary>
        /// Checks if the Registered and returns the status based on the inputString
        /// </summary>
        public async Task<bool> CheckIfRegistered()
        {
            // Email must be set before calling. An email that is not free is reported as already
            // registered, so this returns true for it.
            return !(await UserProfile.CheckEmailIsFree(Email));
        }

        public bool IsEmailValid()
        {
            return Validator.IsEmailValid(Email);
        }

        /// <summary>
        /// Waits synchronously on the task for activated subjects. The wizard is shown only when
        /// none of them is active, which includes an empty list.
        /// </summary>
        public bool ShowWizard => !Subject.ReadActivated().Result.Any(s => s.isActive);

        public bool ShowFirebaseScreen
        {
            get
            {
                // Any exception from GetLastRedemption is treated the same as having no
                // redemption.
                UserProfile.VoucherRedemption redemption = null;
                try
                {
                    redemption = UserProfile.VoucherRedemption.GetLastRedemption();
                }
                catch (Exception)
                {
                }

                // FirebaseUnlockViewModel is only assigned here, so read this property before that
                // one. When no redemption is found, FirebaseUnlockViewModel keeps whatever value
                // it held before.
                if (redemption != null)
                {
                    FirebaseUnlockViewModel = new FirebaseUnlockViewModel(redemption);
                }

                return redemption != null;
            }
        }

        public FirebaseUnlockViewModel FirebaseUnlockViewModel { get; set; }
    }
}
