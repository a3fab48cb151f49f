/*
 * Declares the asynchronous operations the authentication backend offers: registration, login by
 * password, token or Facebook, store and voucher purchases, password reset and change, email
 * confirmation and promo grants. Each returns one of the result types from the contracts, and
 * SubscriptionType lists the subscription lengths a promo can grant.
 */
using System.Threading.Tasks;
using SolvoVia.Authentication.Server.Contracts;
using SolvoVia.Synchronization;
using SolvoVia.UserData;

namespace SolvoVia.Authentication.Server
{
    public interface IAuthenticationService
    {
        Task<bool> IsRegistrationNeeded(UserProfileData ignored);

        Task<AuthApiResult> RegisterUser(UserProfileData.RegistrationData registrationData, UserProfileData ignored);

        Task<LoginResult> Login(string email, Password password, UserProfileData ignored);

        Task<LoginResult> TokenLogin(string token, UserProfileData ignored);

        Task<LoginResult> FacebookLogin(string accessToken, UserProfileData ignored);

        Task<AuthApiResult> UpdateRegistrationData(UserProfileData.RegistrationData registrationData, UserProfileData ignored);

        Task<SubscriptionUpdateResult> RegisterAppStorePurchase(UserId userId, string receipt, UserProfileData ignored);

        Task<SubscriptionUpdateResult> RegisterGooglePlayPurchase(UserId userId, GooglePlayPurchase.StoreData purchaseData, UserProfileData ignored);

        Task<VoucherRedemptionResult> RedeemVoucherCode(UserId userId, VoucherCode voucherCode, UserProfileData ignored);

        Task<SubscriptionUpdateResult> RestorePurchases(UserId userId, UserProfileData ignored);

        Task<bool> CheckEmailIsFree(string email);

        Task<AuthApiResult> ForgotPassword(string email);

        Task<AuthApiResult> ChangePassword(UserId userId, Password password, Password newPassword);

        /// <summary>
        /// Returns a ready HTTP response carrying an HTML page, not a plain result object.
        /// </summary>
        Task<EmailConfirmationHttpResponse> ConfirmEmail(UserId id);

        /// <summary>
        /// Takes admin credentials and the assignee's email, not a UserId.
        /// </summary>
        Task<SubscriptionUpdateResult> RegisterPromoPurchase(string adminUserName, string password, string assigneeEmail, SubscriptionType subscriptionType);
    }

    /// <summary>
    /// Values are given explicitly, so reordering the members does not change their numbers.
    /// </summary>
    public enum SubscriptionType
    {
        Annual = 0,
        SixMonths = 1,
        ThreeMonths = 2,
        OneMonth = 3
    }
}
