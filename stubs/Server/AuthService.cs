// The local replacement for the app's servers: the authentication service (IAuthenticationService).
using SolvoVia.Authentication;
using SolvoVia.Authentication.Server.Contracts;
using SolvoVia.Synchronization;
using SolvoVia.UserData;
using static SolvoVia.UserData.UserProfileData;

namespace Server
{
    /// <summary>
    /// Accounts by user id, e-mail, token or the Facebook test account. Store purchases and
    /// vouchers can't be verified here, so they are refused.
    /// </summary>
    public class AuthService
    {
        private readonly ServerData data;
        private readonly string facebookTestAccount;

        public AuthService(ServerData data, string facebookTestAccount)
        {
            this.data = data;
            this.facebookTestAccount = facebookTestAccount;
        }

        /// <summary>
        /// Creates the account of the app's user id, anonymous or with an e-mail that no other
        /// account has; an anonymous account registered again takes the new registration.
        /// </summary>
        public AuthApiResult RegisterUser(RegistrationData registrationData, UserProfileData ignored)
        {
            var user = data.FindUser(registrationData.userId);
            if (user != null && !user.registrationData.isAnonymous)
                return AuthApiResult.UserAlreadyRegisteredRegistrationFail();
            return UpdateRegistrationData(registrationData, ignored);
        }

        /// <summary>
        /// Replaces the account's registration, e.g. when an anonymous user signs up; a
        /// registration without a password keeps the stored one.
        /// </summary>
        public AuthApiResult UpdateRegistrationData(RegistrationData registrationData, UserProfileData ignored)
        {
            var user = data.FindUser(registrationData.userId);
            if (user == null)
                return Store(registrationData);
            if (!IsEmailFree(registrationData.email, user.userId))
                return AuthApiResult.UserAlreadyRegisteredRegistrationFail();
            user.registrationData = registrationData.hasPassword ? registrationData : registrationData.SetPassword(user.registrationData.password);
            data.SaveUsers();
            return AuthApiResult.Success();
        }

        public bool CheckEmailIsFree(string email)
        {
            return IsEmailFree(email, null);
        }

        /// <summary>
        /// Checks the password hash the app made from the password and the e-mail.
        /// </summary>
        public LoginResult Login(string email, Password password, UserProfileData ignored)
        {
            var user = data.FindByEmail(email);
            var stored = user?.registrationData.password;
            if (stored == null || stored.isEmpty || password == null || password.isEmpty || !stored.VerifyPassword(password))
                return LoginResult.LoginFail();
            return LoginResult.Success(user.userId);
        }

        public LoginResult TokenLogin(string token, UserProfileData ignored)
        {
            var user = data.users.Find(u => u.token == token);
            return user == null ? LoginResult.LoginFail() : LoginResult.Success(user.userId);
        }

        /// <summary>
        /// Only the Facebook test account signs in, created on its first sign-in from the app's
        /// profile.
        /// </summary>
        public LoginResult FacebookLogin(string accessToken, UserProfileData ignored)
        {
            if (string.IsNullOrEmpty(accessToken) || accessToken != facebookTestAccount)
                return LoginResult.LoginFail();
            var user = data.users.Find(u => u.registrationData.facebookId == facebookTestAccount)
                       ?? data.CreateUser(new RegistrationData(UserId.GenerateNew(), ignored.registrationData.publisherBranding, ignored.registrationData.origin).SetFacebookId(facebookTestAccount));
            return LoginResult.Success(user.userId);
        }

        /// <summary>
        /// Without a mail server, the mail goes to the server's log.
        /// </summary>
        public AuthApiResult ForgotPassword(string email)
        {
            var user = data.FindByEmail(email);
            if (user == null)
                return AuthApiResult.ForgotPasswordUserNotFoundByEmail();
            data.Log($"Mail to {user.email}: to choose a new password, sign in with the link parameter user={user.token}");
            return AuthApiResult.Success();
        }

        public SubscriptionUpdateResult RegisterGooglePlayPurchase(UserId userId, GooglePlayPurchase.StoreData purchaseData, UserProfileData ignored)
        {
            return SubscriptionUpdateResult.PurchaseRegistrationFail("This server cannot verify store purchases.");
        }

        public VoucherRedemptionResult RedeemVoucherCode(UserId userId, VoucherCode voucherCode, UserProfileData ignored)
        {
            data.Log($"Voucher {voucherCode.value} of {userId} refused");
            return VoucherRedemptionResult.Failed("This server cannot verify vouchers.");
        }

        /// <summary>
        /// No purchase is ever registered here, so there is none to restore.
        /// </summary>
        public SubscriptionUpdateResult RestorePurchases(UserId userId, UserProfileData ignored)
        {
            return SubscriptionUpdateResult.Success(null, null);
        }

        private AuthApiResult Store(RegistrationData registrationData)
        {
            if (!IsEmailFree(registrationData.email, null))
                return AuthApiResult.UserAlreadyRegisteredRegistrationFail();
            data.CreateUser(registrationData);
            return AuthApiResult.Success();
        }

        private bool IsEmailFree(string email, UserId owner)
        {
            var user = string.IsNullOrEmpty(email) ? null : data.FindByEmail(email);
            return user == null || user.userId == owner;
        }
    }
}
