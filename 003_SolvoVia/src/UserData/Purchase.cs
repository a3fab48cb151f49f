/*
 * Represents a store or voucher purchase together with the feature ids it unlocks. The unlocked
 * list may be null after deserialization or MakeUnlockNothing. Every accessor except
 * MakeUnlockNothing replaces null with an empty list before using it. The id combines source,
 * store product id, optional extension and expiration time, and expiry is checked against
 * SystemDate.now. Protected helpers gather the in-app purchase definitions from one branding, or
 * from all brandings when none is given.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SolvoVia.Common;
using SolvoVia.Configuration;
using static SolvoVia.Configuration.PublisherBrandingConfiguration.Freemium;
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace SolvoVia.UserData
{
    public class Purchase : ReflectionEquatable<Purchase>
    {
        public enum IAPType
        {
            Subscription,
            OneTimePurchase
        }
        
        public enum Source
        {
            AppStore,
            GooglePlay,
            WebStore,
            Voucher
        }

        public readonly Source source;
        public readonly bool isFromSandbox;
        public readonly string nativeProductStoreId;

        /// <summary>
        /// Serialized under the name "unlockedFeatures"; it may be null when absent from the data.
        /// </summary>
        [JetBrains.Annotations.UsedImplicitly]
        [JsonProperty("unlockedFeatures")]
        List<FeatureId> _unlockedFeatures;

        [NotNull]
        public IReadOnlyCollection<FeatureId> GetUnlockedFeatures()
        {
            // A read also initializes the field. The returned wrapper is a view over the live
            // list, so features added later show up in it.
            _unlockedFeatures = _unlockedFeatures ?? new List<FeatureId>();
            return new ReadOnlyCollection<FeatureId>(_unlockedFeatures);
        }

        public void AddUnlockedFeatures(IEnumerable<FeatureId> features)
        {
            foreach (var featureId in features)
            {
                AddUnlockedFeature(featureId);
            }
        }

        public void AddUnlockedFeature(FeatureId featureId)
        {
            _unlockedFeatures = _unlockedFeatures ?? new List<FeatureId>();
            // Skips ids already present, so adding the same feature twice keeps one entry.
            if (!_unlockedFeatures.Contains(featureId))
            {
                _unlockedFeatures.Add(featureId);
            }
        }

        public void MakeUnlockNothing()
        {
            // Sets the field to null instead of clearing it; the next accessor call recreates an
            // empty list.
            _unlockedFeatures = null;
        }

        public void MakeUnlockEverything(PublisherBranding publisherBranding)
        {
            _unlockedFeatures = _unlockedFeatures ?? new List<FeatureId>();
            // Adds every unlockable id from the branding's freemium config without the duplicate
            // check that AddUnlockedFeature performs.
            _unlockedFeatures.AddRange(publisherBranding.config.freemium.allUnlockables.Select(a => a.id));
        }

        public System.DateTime utcExpirationTime;
        /// <summary>
        /// Strictly greater, so the purchase still counts as valid at the exact expiration instant.
        /// </summary>
        public bool isExpired => SystemDate.now > utcExpirationTime;

        protected string idExtension; //!! IMPORTANT: If any of the upper-lined registered ids are modified, add extension here to properly identify purchased items

        /// <summary>
        /// Formatted as source_storeId[_extension]_expiration, with the time in invariant culture.
        /// For example, source AppStore and store id "pro" give "AppStore_pro_" followed by the
        /// time, and an extension "x" gives "AppStore_pro_x_" followed by the time.
        /// </summary>
        [JetBrains.Annotations.UsedImplicitly][Newtonsoft.Json.JsonProperty]
        public string id =>  string.Format("{0}_{1}{2}_{3}", 
            source, 
            nativeProductStoreId, 
            idExtension.IsNullOrEmpty() ? "" : "_" + idExtension,
            this.utcExpirationTime.ToString(System.Globalization.CultureInfo.InvariantCulture));

        /// <summary>
        /// Lies one second below DateTime.MaxValue, so isExpired stays false for any realistic
        /// current time.
        /// </summary>
        public static readonly DateTime ONE_TIME_PURCHASE_EXPIRATION_TIME = DateTime.MaxValue.AddSeconds(-1);
        
        [UsedImplicitly]
        protected Purchase()
        {
        }

        /// <summary>
        /// A null argument leaves every field at its default. Otherwise the feature ids are copied
        /// into a new list, so the two purchases never share it.
        /// </summary>
        public Purchase(Purchase other)
        {
            if(other != null)
            {
                source = other.source;
                utcExpirationTime = other.utcExpirationTime;
                isFromSandbox = other.isFromSandbox;
                nativeProductStoreId = other.nativeProductStoreId;
                _unlockedFeatures = other.GetUnlockedFeatures().ToList();
                idExtension = other.idExtension;
            }
        }
        
        public Purchase(string productStoreId, Source source, DateTime utcExpirationTime, bool isFromSandbox)
            : this(productStoreId, source, isFromSandbox)
        {
            // SpecifyKind only relabels the value as UTC; the clock value itself is not converted.
            this.utcExpirationTime = DateTime.SpecifyKind(utcExpirationTime, DateTimeKind.Utc);
        }

        protected Purchase(string nativeProductStoreId, Source source, bool isFromSandbox)
        {
            this.nativeProductStoreId = nativeProductStoreId;
            this.source = source;
            this.isFromSandbox = isFromSandbox;
        }
        
        public override string ToString()
        {
            var expirationDateFormatted = utcExpirationTime.ToString(System.Globalization.CultureInfo.InvariantCulture);
            return string.Format("{0} Product id: {1}, Expires: {2}, Source: {3}", 
                isFromSandbox ? "[SANDBOX]" : "", 
                nativeProductStoreId,
                expirationDateFormatted, source);
        }
        
        /// <summary>
        /// Configured SKU purchases come first and legacy purchases are appended after them.
        /// </summary>
        protected List<InAppAbstractPurchase> GetValidInAppPurchases([CanBeNull] PublisherBranding branding)
        {
            var configuredInAppPurchases = GetFreemiumConfiguredInAppPurchases(branding);
            configuredInAppPurchases.AddRange(GetLegacyInAppPurchases(branding));
            return configuredInAppPurchases;
        }
        
        private List<InAppAbstractPurchase> GetLegacyInAppPurchases([CanBeNull] PublisherBranding branding)
        {
            var validPurchases = new List<InAppAbstractPurchase>();
            // A null branding means all brandings known to Platform are searched.
            var brandings = branding == null ? Platform.GetAllBrandings() : new[] {branding};

            foreach (var b in brandings.Select(a => a.config.freemium.legacyPurchase))
            {
                // Brandings with no legacy purchase list are skipped.
                if (b != null)
                {
                    validPurchases.AddRange(b);
                }
            }
            
            return validPurchases;
        }

        private List<InAppAbstractPurchase> GetFreemiumConfiguredInAppPurchases([CanBeNull] PublisherBranding branding)
        {
            var validPurchases = new List<InAppAbstractPurchase>();
            var brandings = branding == null ? Platform.GetAllBrandings() : new[] {branding};
            foreach (var b in brandings.SelectMany(a => a.config.freemium.allSkus))
            {
                validPurchases.AddRange(b.allInAppPurchases);
            }
            return validPurchases;
        }
    }
}
