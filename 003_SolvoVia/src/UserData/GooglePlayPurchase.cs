/*
 * The extension maps the generic purchase type to the Android type value, and rejects unknown
 * kinds. GooglePlayPurchase is built from a Google Play receipt. It hands the product id, the
 * GooglePlay source and a sandbox flag to the base Purchase. It counts as valid only when the
 * store state is purchased and the product is one of the branding's valid Android in-app
 * purchases. The expiration time is applied only to valid purchases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolvoVia.Common;
using SolvoVia.Common.Utils;
using SolvoVia.Configuration;
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace SolvoVia.UserData
{
    public static class IAPTypeExtensions
    {
        public static GooglePlayPurchase.AndroidIAPType AndroidIAPType(this Purchase.IAPType iapType)
        {
            switch (iapType)
            {
                case Purchase.IAPType.Subscription:
                    return GooglePlayPurchase.AndroidIAPType.SUBSCRIPTION;
                case Purchase.IAPType.OneTimePurchase:
                    return GooglePlayPurchase.AndroidIAPType.ONE_TIME_PURCHASE;
                default:
                    // Any enum value with no Android counterpart throws, with the value's name as
                    // the message.
                    throw new KeyNotFoundException(iapType.ToString());
            }
        }
    }

    public class GooglePlayPurchase : Purchase
    {
        private readonly StoreData storeData;
        [UsedImplicitly]
        readonly String rawVerificationResponse;

        [Transient]
        public readonly Boolean isValid;


        public class AndroidIAPType : StringHungarianBase<AndroidIAPType>
        {
            private AndroidIAPType(String x) : base(x)
            {
            }

            public static readonly AndroidIAPType SUBSCRIPTION = new AndroidIAPType("subscription");
            public static readonly AndroidIAPType ONE_TIME_PURCHASE = new AndroidIAPType("managedUser");
        }

        public class StoreData
        {
            public string packageName;
            public string orderId;
            public string productId;
            public string developerPayload;
            public long purchaseTime;
            public int purchaseState;
            public string purchaseToken;

            public String signature;

            /// <summary>
            /// A missing or empty order id marks a test purchase, and the base constructor receives
            /// that as isFromSandbox.
            /// </summary>
            public Boolean isTestPurchase
            {
                get
                {
                    return string.IsNullOrEmpty(orderId);
                }
            }

            public Boolean isStateValid
            {
                get
                {
                    // https://developer.android.com/google/play/billing/billing_reference.html
                    return purchaseState == 0; // purchased
                }
            }

            [UsedImplicitly]
            public StoreData()
            {
            }

            public StoreData(string packageName, string orderId, string productId, string developerPayload, long purchaseTime, int purchaseState, string purchaseToken, string signature)
            {
                this.packageName = packageName;
                this.orderId = orderId;
                this.productId = productId;
                this.developerPayload = developerPayload;
                this.purchaseTime = purchaseTime;
                this.purchaseState = purchaseState;
                this.purchaseToken = purchaseToken;
                this.signature = signature;
            }
        }

        //===============================================================================


        [UsedImplicitly]
        private GooglePlayPurchase()
        {
        }

        /// <summary>
        /// Builds an instance that carries only the validity flag, with no store data or raw
        /// response.
        /// </summary>
        public GooglePlayPurchase(Boolean isValid)
        {
            this.isValid = isValid;
        }

        /// <summary>
        /// Without an explicit expiry, the base class's one-time-purchase expiration constant is
        /// used.
        /// </summary>
        public GooglePlayPurchase(PublisherBranding publisherBranding, StoreData storeData, String rawVerificationResponse)
            : this(publisherBranding, storeData, ONE_TIME_PURCHASE_EXPIRATION_TIME, rawVerificationResponse)
        {}

        /// <summary>
        /// The expiry arrives as a Unix timestamp in milliseconds; for example, 0 becomes the Unix
        /// epoch.
        /// </summary>
        public GooglePlayPurchase(PublisherBranding publisherBranding, StoreData storeData, double expirationDateTimeMs, String rawVerificationResponse)
            : this(publisherBranding, storeData, Common.Utils.Convert.FromUnixTimestamp(expirationDateTimeMs, Common.Utils.Convert.UnitType.Milliseconds), rawVerificationResponse)
        { }

        private GooglePlayPurchase(PublisherBranding publisherBranding, StoreData storeData, DateTime expirationDateTime, String rawVerificationResponse)
            : base(storeData.productId, source:Source.GooglePlay, isFromSandbox:storeData.isTestPurchase)
        {
            this.storeData = storeData;
            this.rawVerificationResponse = rawVerificationResponse;

            // Both conditions must hold: purchaseState is 0, and some valid in-app purchase has an
            // androidPurchaseId equal to nativeProductStoreId.
            isValid = storeData.isStateValid && GetValidInAppPurchases(publisherBranding).Any(a => a.androidPurchaseId == nativeProductStoreId);

            // Invalid purchases keep whatever utcExpirationTime the base class set.
            if(isValid) utcExpirationTime = expirationDateTime;
        }

        public override string ToString()
        {
            // Appends the raw Google purchase state to the base description.
            return string.Format("{0}, PurchaseState: {1}",
                base.ToString(),
                storeData.purchaseState);
        }
    }
}
