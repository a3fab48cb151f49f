using System;
using System.Text;
using System.Threading.Tasks;
using SolvoVia.UserData;
using SolvoVia.Authentication;
using MobileBackend.UserData;
using Mobile.Tools;
using Mobile.Core.Tools.Extentions;
using Mobile.Core.ViewModel.Intro;
using Mobile.Core.ViewModel.Dictionary;

namespace Mobile.Core.ViewMode.Intro
{
	/// <summary>
	/// Holds the sign-up form, checks it and sends the registration; the language choice comes from
	/// a LanguagesViewModel in registration mode.
	/// </summary>
	public class SignupViewModel
	{
		/// <summary>
		/// The email of the user.
		/// </summary>
		public string Email { get; set; }
		/// <summary>
		/// The username of the user.
		/// </summary>
		public string UserName { get { return FirstName + " " + LastName; } }
		/// <summary>
		/// The firstname of the user.
		/// </summary>
		public string FirstName { get; set; }
		/// <summary>
		/// The lastname of the user.
		/// </summary>
		public string LastName { get; set; }
		/// <summary>
		/// The password of the user.
		/// </summary>
		public string Password { get; set; }
		/// <summary>
		/// The password confirmation.
		/// </summary>
		public string PasswordConfirmation { get; set; }
		/// <summary>
		/// The state of the privacy policy (accepted or not).
		/// </summary>
		public bool PrivacyPolicyAccepted { get; set; }

		public static string PolicyURL { get { return Application.mobileConfig.privacyPolicyUrl; } }

		public static string TermsConditionsURL { get { return Application.mobileConfig.termsAndConditionsUrl; } }

		public static string PolicyDescription { get { return Application.mobileConfig.privacyPolicyDescription; } }

		public bool NewsletterEnabled { get; set; }
		public string TwoLetterIsoRegionName { get; set; }
		public bool HasNativeLanguage
		{
			get
			{
				// True once the stored profile's registration data has a native language other
				// than zero.
				return UserProfile.Retrieve().registrationData.nativeLanguage != 0;
			}
		}
		/// <summary>
		/// The LanguagesViewModel.
		/// </summary>
		/// <value>The view model.</value>
		public LanguagesViewModel LangViewModel { get; private set; }
		public StartUpViewModel.RegistrationState State { get; set; }

		public TextFieldIconName.SingIcon SignUpIcon = new TextFieldIconName.SingUp();
		/// <summary>
		/// Initializes a new instance of the <see cref="SignupViewModel"/> class.
		/// </summary>
		/// <param name="email">Email.</param>
		public SignupViewModel (string email, StartUpViewModel.RegistrationState state = StartUpViewModel.RegistrationState.Init)
		{
			this.Email = email;
			this.State = state;
			LangViewModel = new LanguagesViewModel (LanguagesViewModelMode.Registration);
		}
		/// <summary>
		/// Converts to string.
		/// </summary>
		/// <returns>The string.</returns>
		public string ToStr ()
		{
			// Indexes the second selected language without the count check that
			// UpdateRegistrationData makes, so fewer than two selections throws here.
			StringBuilder registration = new StringBuilder ("{")
				.Append ("RegistrationViewModel[")
				.Append ("FirstName = ").Append (FirstName).Append (", ")
				.Append ("LastName = ").Append (LastName).Append (", ")
				.Append ("Email = ").Append (Email).Append (", ")
				.Append ("Pass = ").Append (Password).Append (", ")
				.Append ("Language = ").Append (LangViewModel.SelectedModels [1].Type).Append (", ")
				.Append ("TwoLetterIsoRegionName = ").Append (TwoLetterIsoRegionName).Append ("]}");
			return registration.ToString ();
		}
		/// <summary>
		/// Sign up the user.
		/// </summary>
		/// <returns>The up.</returns>
		public async Task<Error> SignUp ()
		{
			// The request is built from the current field values at call time, so validation has
			// to run first.
			AuthApiResult regRes = await UserProfile.RegisterUser (UpdateRegistrationData ());
			System.Diagnostics.Debug.WriteLine ("Success: {0}, Message: {1}", regRes.success, regRes.errorMessage);
			if (regRes.success) {
				return null;
			} else {
				// A server message takes precedence; without one a generic registration failure is
				// returned. A null result means success.
				if (regRes.errorMessage != null) {
					return SignError.Create (regRes.errorMessage);
				} else {
					return SignError.User.RegistrationFailed;
				}
			}
		}
		/// <summary>
		/// Updates the registration data.
		/// </summary>
		/// <returns>The registration data.</returns>
		UserProfileData.RegistrationData UpdateRegistrationData ()
		{
			// Without an email only the stored region is sent, taken from the already saved
			// profile, and all other fields are left empty.
			if (string.IsNullOrEmpty (Email)) {
				return UserProfile.CreateEmptyRegistrationData ().SetUserRegion (UserProfile.Retrieve ().registrationData.twoLetterIsoRegionName);
			} else {
				// The password is derived from email and password together, so changing the email
				// changes what is sent as the password.
				var registrationData = UserProfile.CreateEmptyRegistrationData ()
				.SetPassword (Application.Current.GetTarget.CreatePassword (Email, Password))
				.SetEmail (Email)
				.SetFirstName (FirstName)
				.SetLastName (LastName)
				.SetNickname (FirstName + " " + LastName)
				.SetAdvertisementsConsented (NewsletterEnabled)
				.SetUserRegion (TwoLetterIsoRegionName);

				// The second selected language is the native one; without it, a continued
				// registration reuses the native language already stored in the profile.
				if (LangViewModel.SelectedModels != null && LangViewModel.SelectedModels.Count > 1) {
					registrationData = registrationData.SetNativeLanguage (LangViewModel.SelectedModels [1].Type);
				} else if (State == StartUpViewModel.RegistrationState.Continue) {
					registrationData = registrationData.SetNativeLanguage (UserProfile.Retrieve ().registrationData.nativeLanguage);
				}

				return registrationData;
			}
		}

		public event EventHandler<FieldStateEventArgs> InvalidFieldFound;
		/// <summary>
		/// Determines whether this instance is valid fields.
		/// </summary>
		/// <returns><c>true</c> if this instance is valid; otherwise, <c>false</c>.</returns>
		public bool IsValidFields ()
		{
			if (!Mobile.Tools.Validator.IsEmailValid (Email)) {
				// Raising the event lets the view mark the field; the checks stop at the first
				// failing field.
				InvalidFieldFound.Raise(this, new FieldStateEventArgs(FloatingTextFieldState.Wrong(SignUpIcon.Email), SignUpFieldType.Email));
				return false;
			}
			if (Application.mobileConfig.registration.requiresCharacterNumber) {
				// The length rule of 6 to 12 characters applies only when the configuration
				// requires it; otherwise any non-null password passes this step.
				if (Password == null || Password.Length < 6 || Password.Length > 12) {
					InvalidFieldFound.Raise(this, new FieldStateEventArgs(FloatingTextFieldState.Wrong(SignUpIcon.Password), SignUpFieldType.Password));
					return false;
				}
			}
			// A null password always fails here, even when the length rule is off.
			if (Password == null || !Password.Equals (PasswordConfirmation)) {
				InvalidFieldFound.Raise(this, new FieldStateEventArgs(FloatingTextFieldState.Wrong(SignUpIcon.Password), SignUpFieldType.ConfirmPassword));
				return false;
			}

			return true;
		}
		/// <summary>
		/// Determines whether this instance is filled input.
		/// </summary>
		/// <returns><c>true</c> if this instance is filled input; otherwise, <c>false</c>.</returns>
		public bool IsFilledInput ()
		{
			// The email is not part of this check; IsValidFields covers it.
			return FirstName.IsValid() 
				&& LastName.IsValid()
				&& Password.IsValid()
				&& PasswordConfirmation.IsValid() 
				&& PrivacyPolicyAccepted;
		}
	}
}
