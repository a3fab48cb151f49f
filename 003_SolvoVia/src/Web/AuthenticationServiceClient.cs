/*
 * Implements IAuthenticationService on the client by forwarding each call to a server through
 * RpcClient. Every method passes its name as a string and its arguments in parameter order. It
 * awaits the reply without resuming on the captured context, then casts the returned object to the
 * declared result type. The static _instance holds one service per thread, reached through
 * instance, and must be set before instance is read. The name strings must match the remote
 * methods, because nothing checks them at compile time.
 */
using SolvoVia.Authentication;
using SolvoVia.Authentication.Server;
using SolvoVia.Authentication.Server.Contracts;
using SolvoVia.Common;
using SolvoVia.Synchronization;
using SolvoVia.UserData;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SolvoVia.Web
{
    public class AuthenticationServiceClient : IAuthenticationService
    {
        /// <summary>
        /// Each thread sees only the value assigned for it; a thread that never assigned one reads
        /// null or the ThreadLocal's default.
        /// </summary>
        public static ThreadLocal<IAuthenticationService> _instance;

        public static IAuthenticationService instance => _instance.Value;

        /// <summary>
        /// One RpcClient per client object, shared by every call made through it.
        /// </summary>
        private readonly RpcClient rpcClient;

        /// <summary>
        /// The interface type is handed to RpcClient together with the address, so it knows which
        /// contract the string method names refer to.
        /// </summary>
        public AuthenticationServiceClient(string serverAddress)
        {
            rpcClient = new RpcClient(serverAddress, typeof(IAuthenticationService));
        }

        public async Task<bool> IsRegistrationNeeded(UserProfileData ignored)
        {
            // The (bool) unboxes the reply, so a null reply throws NullReferenceException instead
            // of giving false.
            return (bool)await rpcClient.Invoke("IsRegistrationNeeded", ignored).ConfigureAwait(false);
        }

        public async Task<AuthApiResult> RegisterUser(UserProfileData.RegistrationData registrationData, UserProfileData ignored)
        {
            // A reply of another type makes the cast throw InvalidCastException; a null reply
            // passes through as null.
            return (AuthApiResult)await rpcClient.Invoke("RegisterUser", registrationData, ignored).ConfigureAwait(false);
        }

        public async Task<LoginResult> Login(string email, Password password, UserProfileData ignored)
        {
            return (LoginResult)await rpcClient.Invoke("Login", email, password, ignored).ConfigureAwait(false);
        }

        public async Task<LoginResult> TokenLogin(string token, UserProfileData ignored)
        {
            return (LoginResult)await rpcClient.Invoke("TokenLogin", token, ignored).ConfigureAwait(false);
        }

        public async Task<LoginResult> FacebookLogin(string accessToken, UserProfileData ignored)
        {
            return (LoginResult)await rpcClient.Invoke("FacebookLogin", accessToken, ignored).ConfigureAwait(false);
        }

        public async Task<AuthApiResult> UpdateRegistrationData(UserProfileData.RegistrationData registrationData, UserProfileData ignored)
        {
            return (AuthApiResult)await rpcClient.Invoke("UpdateRegistrationData", registrationData, ignored).ConfigureAwait(false);
        }

        public async Task<SubscriptionUpdateResult> RegisterAppStorePurchase(UserId userId, string receipt, UserProfileData ignored)
        {
            return (SubscriptionUpdateResult)await rpcClient.Invoke("RegisterAppStorePurchase", userId, receipt, ignored).ConfigureAwait(false);
        }

        public async Task<SubscriptionUpdateResult> RegisterGooglePlayPurchase(UserId userId, GooglePlayPurchase.StoreData purchaseData, UserProfileData ignored)
        {
            return (SubscriptionUpdateResult)await rpcClient.Invoke("RegisterGooglePlayPurchase", userId, purchaseData, ignored).ConfigureAwait(false);
        }

        public async Task<VoucherRedemptionResult> RedeemVoucherCode(UserId userId, VoucherCode voucherCode, UserProfileData ignored)
        {
            return (VoucherRedemptionResult)await rpcClient.Invoke("RedeemVoucherCode", userId, voucherCode, ignored).ConfigureAwait(false);
        }

        public async Task<SubscriptionUpdateResult> RestorePurchases(UserId userId, UserProfileData ignored)
        {
            return (SubscriptionUpdateResult)await rpcClient.Invoke("RestorePurchases", userId, ignored).ConfigureAwait(false);
        }

        /// <summary>
        /// This call and the ones after it send no UserProfileData, so their remote argument lists
        /// are shorter than the ones above.
        /// </summary>
        public async Task<bool> CheckEmailIsFree(string email)
        {
            return (bool)await rpcClient.Invoke("CheckEmailIsFree", email).ConfigureAwait(false);
        }

        public async Task<AuthApiResult> ForgotPassword(string email)
        {
            return (AuthApiResult)await rpcClient.Invoke("ForgotPassword", email).ConfigureAwait(false);
        }

        public async Task<AuthApiResult> ChangePassword(UserId userId, Password password, Password newPassword)
        {
            return (AuthApiResult)await rpcClient.Invoke("ChangePassword", userId, password, newPassword).ConfigureAwait(false);
        }

        public async Task<EmailConfirmationHttpResponse> ConfirmEmail(UserId id)
        {
            return (EmailConfirmationHttpResponse)await rpcClient.Invoke("ConfirmEmail", id).ConfigureAwait(false);
        }

        public async Task<SubscriptionUpdateResult> RegisterPromoPurchase(string adminUserName, string password,
            string assigneeEmail, SubscriptionType subscriptionType)
        {
            // The subscription type is sent as an argument like the others, after the admin name,
            // password and assignee email, in that order.
            return (SubscriptionUpdateResult)await rpcClient.Invoke("RegisterPromoPurchase", adminUserName, password, assigneeEmail, subscriptionType).ConfigureAwait(false);
        }
    }
}
