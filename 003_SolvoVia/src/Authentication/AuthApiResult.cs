/*
 * Holds the outcome of an authentication call as a success flag plus an optional message for the
 * user. Static factories pair each failure case with one of the message strings, and Success
 * carries a null message. The server result types derive from it and reuse these messages.
 */
using SolvoVia.Common;
using JetBrains.Annotations;
using Newtonsoft.Json;
using SolvoVia.Synchronization;
using SolvoVia.UserData;

namespace SolvoVia.Authentication
{
    public class AuthApiResult : ReflectionEquatable<AuthApiResult>
	{
	    /// <summary>
	    /// Each message is passed through Localization.Translate once, when the type is
	    /// initialized, so the field keeps whatever translation was returned at that moment.
	    /// </summary>
	    public static readonly string loginFailMessage = Localization.Translate("Please enter the correct password to log in or tap ‘Forgot password?’");

        public static readonly string generalRegistrationFailMessage = Localization.Translate("Failed to create user account.");

        public static readonly string userAlreadyExistsRegistrationFailMessage = Localization.Translate("A user account with this email address already exists. Please log in or register with a different email address.");

        public static readonly string purchaseRegistrationFailMessage = Localization.Translate("Failed to register purchase(s).");

        public static readonly string restorePurchaseFailMessage = Localization.Translate("Failed to restore purchase(s).");

	    public static readonly string forgotPasswordUserNotFoundByEmailFailMessage = Localization.Translate("We couldn't find an account with that email address.");

	    public static readonly string forgotPasswordGeneralFailMessage = Localization.Translate("Sorry, we couldn't process your request. Please try again later or contact customer support.");

	    public static readonly string forgotPasswordContactAdministrator = Localization.Translate("Please get in touch with your point of contact for the Jallatia app to request a new password. / Bitte wenden Sie sich an Ihre Ansprechperson für die Jallatia App, um ein neues Passwort anzufordern.");

	    public static readonly string redeemVoucherFailMessage = Localization.Translate("Failed to redeem code(s).");

        public readonly bool success;

        /// <summary>
        /// Null for Success; failure factories fill it from the strings above, or from the caller
        /// in Error.
        /// </summary>
        [CanBeNull] public readonly string errorMessage;

        /// <summary>
        /// Leaves success false and errorMessage null.
        /// </summary>
        protected AuthApiResult() {}

        public AuthApiResult(bool success, [CanBeNull] string errorMessage)
        {
            this.success = success;
            this.errorMessage = errorMessage;
        }

        public static AuthApiResult ForgotPasswordUserNotFoundByEmail()
        {
            return new AuthApiResult(false, forgotPasswordUserNotFoundByEmailFailMessage);
        }

        public static AuthApiResult ForgotPasswordGeneralFail()
        {
            return new AuthApiResult(false, forgotPasswordGeneralFailMessage);
        }

        public static AuthApiResult ForgotPasswordContactAdministrator()
        {
            return new AuthApiResult(false, forgotPasswordContactAdministrator);
        }

        public static AuthApiResult LoginFail()
        {
            return new AuthApiResult(false, loginFailMessage);
        }

        public static AuthApiResult Success()
        {
            return new AuthApiResult(true, null);
        }

        /// <summary>
        /// Passes the caller's text through unchanged, with no translation.
        /// </summary>
        public static AuthApiResult Error(string errorMessage)
        {
            return new AuthApiResult(false, errorMessage);
        }

        public static AuthApiResult GeneralRegistrationFail()
        {
            return new AuthApiResult(false, generalRegistrationFailMessage);
        }

        public static AuthApiResult UserAlreadyRegisteredRegistrationFail()
        {
            return new AuthApiResult(false, userAlreadyExistsRegistrationFailMessage);
        }
	}
}
