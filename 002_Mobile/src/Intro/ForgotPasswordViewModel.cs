/*
 * Drives the forgot-password form. It holds the entered email and the state of its text field.
 * Remind validates the email first and asks the backend to send a reminder only if validation
 * passes. Validation failures set the field to Wrong and return a sign error, and a backend
 * failure becomes an error from its message.
 */
using System;
using System.Threading.Tasks;
using Mobile.Core.ViewModel.Intro;
using Mobile.Core.Tools.Extentions;
using Mobile.Tools;
using MobileBackend.UserData;
namespace Mobile.Intro
{
	public class ForgotPasswordViewModel
	{
		public string Email { get; set; }
		public FloatingTextFieldState CurrentTextFieldState = FloatingTextFieldState.Normal(new TextFieldIconName.SingUp().Email);

		public ForgotPasswordViewModel(string email)
		{
			Email = email;
		}

		/// <summary>
		/// Returns null on success and an Error otherwise.
		/// </summary>
		public async Task<Error> Remind()
		{
			var error = ValidateFields();
			if (error != null)
				return error;

			var remindResult = await UserProfile.ForgotPassword(Email);
			if (!remindResult.success)
			{
				return SignError.Create(remindResult.errorMessage);
			}

			return null;
		}

		public void UpdateFieldsStatus()
		{
			// An empty email shows Focus, a valid one Correct, and any other Wrong. This gives
			// feedback while typing without returning an error.
			CurrentTextFieldState = string.IsNullOrEmpty(Email) ?
				FloatingTextFieldState.Focus(new TextFieldIconName.SingUp().Email) :
				(Validator.IsEmailValid(Email) ?
					FloatingTextFieldState.Correct(new TextFieldIconName.SingUp().Email) :
					FloatingTextFieldState.Wrong(new TextFieldIconName.SingUp().Email));
		}
		public string GetEmailSupport() => Preferences.Factory.CreateSupportEmail();
		Error ValidateFields()
		{
			// The emptiness check runs first, so an empty email reports EmptyEmail rather than
			// InvalidEmail.
			if (!Email.IsValid())
			{
				CurrentTextFieldState = FloatingTextFieldState.Wrong(new TextFieldIconName.SingUp().Email);
				return SignError.User.EmptyEmail;
			}
			if (!Validator.IsEmailValid(Email))
			{
				CurrentTextFieldState = FloatingTextFieldState.Wrong(new TextFieldIconName.SingUp().Email);
				return SignError.User.InvalidEmail;
			}

			return null;
		}
	}
}
