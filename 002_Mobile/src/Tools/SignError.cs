/*
 * Builds the sign-in and registration errors, each pairing a fixed numeric code with a localized
 * message. Create tags any free-text description with 1000; the nested User class holds codes 1001
 * to 1009, one per failure.
 */
namespace Mobile.Tools
{
    public static class SignError
    {
        /// <summary>
        /// Every description passed here shares code 1000, so the code alone won't tell these
        /// errors apart.
        /// </summary>
        public static Error Create(string description) => Error.Create(1000, description);

        public static class User
        {
            public const int INVALID_EMAIL_ERROR_CODE       = 1001;
            /// <summary>
            /// Expression-bodied, so each read calls Error.Create again rather than returning one
            /// stored instance; the public constants let callers match codes without building an
            /// Error.
            /// </summary>
            public static Error InvalidEmail                => Error.Create(INVALID_EMAIL_ERROR_CODE, Localized.Autorization.Error.WrongEmail);

            public static Error NotExist                    => Error.Create(1002, Localized.Autorization.Error.AccountDoesNotExist);

            public static Error InvalidPassword             => Error.Create(1003, Localized.Autorization.Error.PasswordContainsSpecialChars);

            public const int EMPTY_EMAIL_ERROR_CODE         = 1004;
            public static Error EmptyEmail                  => Error.Create(EMPTY_EMAIL_ERROR_CODE, Localized.Autorization.ForgotPassword.EnterEmail);

            public const int EMPTY_PASSWORD_ERROR_CODE      = 1005;
            public static Error EmptyPassword               => Error.Create(EMPTY_PASSWORD_ERROR_CODE, Localized.Autorization.ForgotPassword.EnterPassword);

            public static Error LoginFailed                 => Error.Create(1006, Localized.Autorization.Error.CheckCredentials);

            public static Error LoginCanceled               => Error.Create(1007, Localized.Autorization.Error.LoginCancelled);

            public static Error LoginIsNotGranted           => Error.Create(1008, Localized.Autorization.Error.LoginDenied);

            public static Error RegistrationFailed          => Error.Create(1009, Localized.Autorization.Error.RegistrationFailed);
        }
    }
}
