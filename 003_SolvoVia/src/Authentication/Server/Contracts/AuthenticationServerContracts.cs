/*
 * Defines the result payloads the authentication server returns. Most extend AuthApiResult, adding
 * a voucher code, purchase lists, a company, a user id or a session id. The list results extend
 * AbstractListResult instead, and their public constructors always report success with an empty
 * message. SubscriptionUpdateResult rebuilds every Purchase it receives, and
 * VoucherRedemptionResult adds a company on top of it.
 */
using SolvoVia.Authentication;
using SolvoVia.UserData;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using SolvoVia.Common;
using SolvoVia.Configuration;
using SolvoVia.Synchronization;
using SolvoVia.Web;

namespace SolvoVia.Authentication.Server.Contracts
{
    /// <summary>
    /// A separate base for list payloads with the same two fields as AuthApiResult; it is not an
    /// AuthApiResult.
    /// </summary>
    public abstract class AbstractListResult : ReflectionEquatable<AbstractListResult>
    {
        public readonly bool success;

        [CanBeNull]
        public readonly string errorMessage;

        protected AbstractListResult() {}

        protected AbstractListResult(bool success, [CanBeNull] string errorMessage) {
            this.success = success;
            this.errorMessage = errorMessage;
        }
    }

    /// <summary>
    /// Adds the created code to the success flag and message.
    /// </summary>
    public class VoucherCreationResult : AuthApiResult{
        public readonly string voucherCode;

        public VoucherCreationResult (bool success, [CanBeNull] string errorMessage, string voucherCode) : base(success, errorMessage){
            this.voucherCode = voucherCode;
        }

        public static VoucherCreationResult Success(string voucherCode){
            // Success sets errorMessage to an empty string, not null as AuthApiResult.Success
            // does.
            return new VoucherCreationResult(true, "", voucherCode);
        }

        public static VoucherCreationResult Failed(string errorMessage){
            // On failure voucherCode is the empty string.
            return new VoucherCreationResult(false, errorMessage, "");
        }
    }

    public class VoucherRedemptionResult : SubscriptionUpdateResult
    {
        /// <summary>
        /// Null whenever Failed built the result.
        /// </summary>
        [CanBeNull] public readonly Company company;

        public VoucherRedemptionResult(bool success, [CanBeNull] string errorMessage, [CanBeNull] Company company, 
		[CanBeNull] IEnumerable<Purchase> activePurchases, [CanBeNull] IEnumerable<Purchase> allRegisteredPurchases)
			: base(success, errorMessage, activePurchases, allRegisteredPurchases)
        {
            this.company = company;
        }

        public static VoucherRedemptionResult Failed(string message = "")
        {
			// Puts the generic redeem text, a newline and the detail together, so
			// Failed("expired") gives the translated "Failed to redeem code(s).\nexpired". The
			// default "" leaves a trailing newline.
			return new VoucherRedemptionResult(false, redeemVoucherFailMessage + "\n" + message, null, null, null);
        }

        public static VoucherRedemptionResult FromSubscriptionUpdateResult(SubscriptionUpdateResult result, Company company_)
        {
            // The constructor builds each purchase again, so the lists are rebuilt from result's
            // lists, not shared.
            return new VoucherRedemptionResult(result.success, result.errorMessage, company_, result.activePurchases, result.allRegisteredPurchases);
        }
    }

    public class CompaniesListResult : AbstractListResult
    {
        public readonly List<Company> companies;

        [UsedImplicitly]
        private CompaniesListResult() {}

        public CompaniesListResult(List<Company> companies) : base(true, String.Empty)
        {
            this.companies = companies;
        }
    }

    public class PublisherBrandingListResult : AbstractListResult
    {
        public readonly List<BrandingDescription> brandings;

        [UsedImplicitly]
        private PublisherBrandingListResult() {}

        public PublisherBrandingListResult(List<BrandingDescription> brandings) : base(true, String.Empty)
        {
            this.brandings = brandings;
        }

        public class BrandingDescription
        {
            /// <summary>
            /// Keeps the branding privately; only title is public.
            /// </summary>
            private PublisherBranding id;
            public readonly string title;

            [UsedImplicitly]
            private BrandingDescription() {}

            public BrandingDescription(PublisherBranding p)
            {
                id = p;
                // Throws NullReferenceException if p, p.config or p.config.mobile is null.
                title = p.config.mobile.fullName;
            }

            /// <summary>
            /// Does the same as the constructor but can be passed as a method group, for example to
            /// Select.
            /// </summary>
            public static BrandingDescription GetNewBrandingDescription(PublisherBranding p)
            {
                return new BrandingDescription(p);
            }

        }
    }

    public partial class UnlockableFeatureListResult : AbstractListResult
    {
        public readonly List<FeatureDescription> allUnlockableFeatures;

        [UsedImplicitly]
        private UnlockableFeatureListResult() {}

        public UnlockableFeatureListResult(List<FeatureDescription> allUnlockableFeatures) : base(true, String.Empty)
        {
            this.allUnlockableFeatures = allUnlockableFeatures;
        }

        public partial class FeatureDescription
        {
            public readonly PublisherBrandingConfiguration.Freemium.FeatureId id;
            public readonly string title;

            [UsedImplicitly]
            private FeatureDescription() {}

            /// <summary>
            /// Private, so outside code creates instances only through GetNewFeatureDescription.
            /// </summary>
            private FeatureDescription (PublisherBrandingConfiguration.Freemium.FeatureId id, string title)
            {
                this.id = id;
                this.title = title;
            }

            public static FeatureDescription GetNewFeatureDescription(PublisherBrandingConfiguration.Freemium.Unlockable u)
            {
                return new FeatureDescription(u.id, u.title);
            }
        }
    }

    public class SubscriptionUpdateResult : AuthApiResult
    {
        /// <summary>
        /// Set at declaration, so both lists are empty rather than null when the constructor
        /// receives null.
        /// </summary>
        [NotNull] [ItemNotNull]
        public readonly List<Purchase> activePurchases   = new List<Purchase>();

        [NotNull] [ItemNotNull]
        public readonly List<Purchase> allRegisteredPurchases = new List<Purchase>();

        public SubscriptionUpdateResult(bool success, [CanBeNull] string errorMessage, [CanBeNull] [ItemNotNull] IEnumerable<Purchase> activePurchases, [CanBeNull] [ItemNotNull] IEnumerable<Purchase> allRegisteredPurchases) : base(success, errorMessage)
        {
            if (activePurchases != null)
            {
                // Each element becomes a new Purchase built from the caller's item, so the list
                // holds new instances rather than the caller's objects.
                this.activePurchases.AddRange(activePurchases.Select(p => new Purchase(p)));
            }
            if (allRegisteredPurchases != null)
            {
                this.allRegisteredPurchases.AddRange(allRegisteredPurchases.Select(p => new Purchase(p)));
            }
        }

        public static SubscriptionUpdateResult Success(IEnumerable<Purchase> activePurchases, IEnumerable<Purchase> allRegisteredPurchases)
        {
            return new SubscriptionUpdateResult(true, null, activePurchases, allRegisteredPurchases);
        }

        public static SubscriptionUpdateResult PurchaseRegistrationFail(string message = "")
        {
			// Same message format as VoucherRedemptionResult.Failed: the fixed text, a newline,
			// then the optional detail.
			return new SubscriptionUpdateResult(false, purchaseRegistrationFailMessage + "\n" + message, null, null);
        }

        public static SubscriptionUpdateResult RestorePurchaseFail()
        {
            // Unlike PurchaseRegistrationFail, it adds no detail text.
            return new SubscriptionUpdateResult(false, restorePurchaseFailMessage, null, null);
        }
    }

    public class LoginResultForWebService : AuthApiResult
    {
        /// <summary>
        /// Holds a second copy of the user id inside a nested object; no shown code reads it.
        /// </summary>
        [UsedImplicitly]
        private readonly RegistrationData registrationData;

        [CanBeNull] public readonly UserId userId;

        /// <summary>
        /// JsonConstructor tells Newtonsoft.Json to use this private constructor when
        /// deserializing.
        /// </summary>
        [JsonConstructor]
        private LoginResultForWebService(bool success, [CanBeNull] string errorMessage, [CanBeNull] UserId userId) : base(success, errorMessage)
        {
            this.userId = userId;
            // Built even when userId is null.
            registrationData = new RegistrationData(userId);
        }

        public static LoginResultForWebService Create(LoginResult loginResult)
        {
            // Carries over only success, message and user id from the LoginResult.
            return new LoginResultForWebService(loginResult.success, loginResult.errorMessage, loginResult.userId);
        }

        private class RegistrationData
        {
            [UsedImplicitly] [CanBeNull] private readonly UserId userId;

            public RegistrationData(UserId userId)
            {
                this.userId = userId;
            }
        }
    }

    public class LoginResult : AuthApiResult
    {
        [CanBeNull] public readonly UserId userId;
        [JsonConstructor]
        public LoginResult(bool success, [CanBeNull] string errorMessage, [CanBeNull] UserId userId) : base(success, errorMessage)
        {
            this.userId = userId;
        }

        public static LoginResult FromAuthApiResult(AuthApiResult authApiResult, UserId userId)
        {
            // On failure the message is kept and userId is dropped; on success the message is
            // dropped and the given userId is used.
            if (!authApiResult.success)
            {
                return Fail(authApiResult.errorMessage);
            }
            return Success(userId);
        }

        public static LoginResult Success([NotNull] UserId userId)
        {
            return new LoginResult(true, null, userId);
        }

        public static LoginResult LoginFail()
        {
            return new LoginResult(false, loginFailMessage, null);
        }

        /// <summary>
        /// Reuses the general registration message.
        /// </summary>
        public static LoginResult FacebookUserRegistrationFail()
        {
            return new LoginResult(false, generalRegistrationFailMessage, null);
        }

        public static LoginResult Fail(string errorMessage)
        {
            return new LoginResult(false, errorMessage, null);
        }
    }

    public class LoginSessionResult : AuthApiResult
    {
        [CanBeNull] public readonly string sessionId;

        [JsonConstructor]
        public LoginSessionResult(bool success, [CanBeNull] string errorMessage, [CanBeNull] string sessionId) : base(success, errorMessage)
        {
            this.sessionId = sessionId;
        }

        /// <summary>
        /// The token argument is stored as sessionId.
        /// </summary>
        public static LoginSessionResult Success(string token)
        {
            return new LoginSessionResult(true, null, token);
        }

        public static LoginSessionResult Fail(string errorMessage)
        {
            return new LoginSessionResult(false, errorMessage, null);
        }
    }
}
