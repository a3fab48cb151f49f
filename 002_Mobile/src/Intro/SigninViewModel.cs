/*
 * Drives the email sign-in form. SignIn validates the fields, calls the backend login, and maps
 * its result to null on success or to an Error. HasNativeLanguage reads the stored profile to
 * check whether a native language is set.
 */
using System;
using System.Threading.Tasks;
using MobileBackend.UserData;
using Mobile.Tools;
using SolvoVia.Authentication;
using static SolvoVia.Dictionaries;
using Mobile.Core.Tools.Extentions;

namespace Mobile.Intro
{
	public class SigninViewModel
	{
		public string Email { get; set; }
		public string Password { get; set; }

		/// <summary>
		/// Compares with Language.NULL, which marks an unset native language.
		/// </summary>
		public bool HasNativeLanguage => UserProfile.Retrieve().registrationData.nativeLanguage != Language.NULL;

		public SigninViewModel(string email)
		{
			Email = email;
		}
		public async Task<Error> SignIn()
		{
			var error = ValidateFields();
			if (error != null)
				return error;

			var signResult = await UserProfile.Login(Email, Password);
			if (signResult.success)
			{
				return null;
			}
			else if (signResult.errorMessage != null)
			{
				return SignError.Create(signResult.errorMessage);
			}
			else
			{
				return SignError.User.LoginFailed;
			}
		}
		/// <summary>
		/// Checks in order: empty email, email format, then empty password. Only the first failure
		/// is reported.
		/// </summary>
		Error ValidateFields()
		{
			if (!Email.IsValid())
				return SignError.User.EmptyEmail;
			if (!Validator.IsEmailValid(Email))
				return SignError.User.InvalidEmail;
			if (!Password.IsValid())
				return SignError.User.EmptyPassword;
			return null;
		}
	}
}
