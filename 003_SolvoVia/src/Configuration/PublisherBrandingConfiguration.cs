/*
 * Holds a publisher's branded app setup as a tree of read-only fields filled from JSON by
 * Newtonsoft.Json, where any field marked Required.Always must be present in the input or
 * deserialization fails. The root groups registration, freemium purchase rules, practice timing,
 * mobile UI settings and server settings. Most of the logic sits in Freemium. It merges one-time
 * and subscription SKUs into one list, picks a primary subscription, gathers every unlockable
 * feature by reflection over its own fields plus the dictionaries and coursebooks, and decides
 * whether a store purchase unlocks a SKU. Store ids for each SKU are filtered by platform each
 * time they are read, so one configuration yields different purchase lists on mobile and
 * elsewhere.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SolvoVia.Common;
using SolvoVia.Content;
using SolvoVia.Dictionary;
using SolvoVia.ExerciseContent;
using SolvoVia.TeacherSupportApi;
using SolvoVia.UserData;
using static SolvoVia.Dictionaries;
using static SolvoVia.Dictionaries.Oxford;
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace SolvoVia.Configuration
{
    /// <summary>
    /// Root configuration object. Every section except server is marked Required.Always, so a JSON
    /// document that lacks any of them is rejected during deserialization.
    /// </summary>
    public class PublisherBrandingConfiguration : ReflectionEquatable<PublisherBrandingConfiguration>
    {
        [JsonProperty(Required = Required.Always)]
        public readonly Registration registration;
        [JsonProperty(Required = Required.Always), JsonConfigurationElementDescription(" --> settings for New Architecture / Freemium model")]
        public readonly Freemium freemium;
        [JsonProperty(Required = Required.Always)]
        public readonly PracticeWorkflow practiceWorkflow;
        /// <summary>
        /// With the default comparer, membership checks are case-sensitive, and duplicate entries
        /// in the JSON collapse into one.
        /// </summary>
        [JsonProperty(Required = Required.Always), JsonConfigurationElementDescription(" --> Central Asia Middle East and North Africa countries")]
        public readonly HashSet<String> camenaCountries;
        [JsonProperty(Required = Required.Always)]
        public readonly MobileConfiguration mobile;
        /// <summary>
        /// Carries no JsonProperty attribute, so unlike the other sections it may be missing from
        /// the JSON, in which case it stays null.
        /// </summary>
        public readonly ServerConfiguration server;

        /// <summary>
        /// Both fields are optional, so an absent block or absent key reads as false and NORMAL,
        /// the first enum value.
        /// </summary>
        public class Registration : ReflectionEquatable<Registration>
        {
            public readonly bool isRegistrationNeeded;

            public readonly RegistrationType registrationType;

            public enum RegistrationType
            {
                NORMAL,
                PHASE6,
                VOUCHER_MODE,
            }
        }
        /// <summary>
        /// Freemium purchase model. It maps SKUs, which are the store products, to Unlockable
        /// features, which are what a purchase grants, and derives lookups across them on every
        /// access rather than caching them.
        /// </summary>
        public class Freemium
        {
            [CanBeNull, ItemNotNull]
            public readonly InAppLegacyPurchase[] legacyPurchase;
            [NotNull, ItemNotNull]
            readonly SkuSubscription[] skuSubscription;
            [NotNull, ItemNotNull]
            readonly SkuOnetime[] skuOnetime;

            public readonly String subscriptionAppleDescription;
            [CanBeNull, JsonConfigurationElementDescription("Configure this field to enable Old Trial mode")]
            public readonly WholeApplicationOldTrial wholeApplication;
            /// <summary>
            /// Writable and optional. allUnlockables skips it when it is null, but dictionaryNames,
            /// GetFeatureId and GetFeature enumerate it directly and therefore expect it to be set.
            /// </summary>
            public Dictionary[] dictionaries;
            [JsonProperty(Required = Required.Always), NotNull]
            public readonly EssentialAddToPractice essentialAddToPractice;
            [CanBeNull]
            public readonly MultilingualDictionary multilingualDictionary;
            [CanBeNull]
            public readonly GapExercise gapExercise;
            [JsonProperty(Required = Required.Always)]
            public readonly AllCoursebooks allCoursebooks;
            public UnlockBanners unlockBanners;

            /// <summary>
            /// Keeps the configured order and any duplicates, and builds a new array on each call.
            /// </summary>
            public DictionaryName[] dictionaryNames => dictionaries.Select(d => d.dictionaryName).ToArray();

            /// <summary>
            /// Returns null when no dictionary has the given name. When several share a name, the
            /// first one in configuration order wins.
            /// </summary>
            public FeatureId GetFeatureId(DictionaryName dictionaryName) => dictionaries.FirstOrDefault(d => d.dictionaryName == dictionaryName)?.id;

            public Dictionary GetFeature(DictionaryName dictionaryName) => dictionaries.FirstOrDefault(d => d.dictionaryName == dictionaryName);

            public class AllCoursebooks : Unlockable
            {
                /// <summary>
                /// Internal and marked obsolete so that other code reads coursebooks through
                /// allSubjects instead.
                /// </summary>
                [JsonProperty(Required = Required.Always), NotNull, ItemNotNull, ObsoleteAttribute("to be used in Freemium.allSubjects only")]
                internal Coursebook[] coursebook;
            }

            /// <summary>
            /// Builds a fresh list on each call, so adding to or removing from it does not change
            /// the configuration.
            /// </summary>
            public List<Coursebook> allSubjects => allCoursebooks.coursebook.ToList();

            /// <summary>
            /// One-time SKUs come first, then subscriptions. Each call allocates a new list.
            /// </summary>
            public List<SkuAbstract> allSkus
            {
                get
                {
                    var all = new List<SkuAbstract>();
                    all.AddRange(skuOnetime);
                    all.AddRange(skuSubscription);
                    return all;
                }
            }

            /// <summary>
            /// Depends only on whether the wholeApplication block exists, not on its freeTrialDays
            /// value.
            /// </summary>
            public Boolean isOldTrial => wholeApplication != null;

            /// <summary>
            /// Null when old trial mode is off.
            /// </summary>
            public Int32? freeOldTrialDays => wholeApplication?.freeTrialDays;

            /// <summary>
            /// Picks the subscription to present as the main offer. If wholeApplication names a SKU
            /// that resolves to a subscription, that SKU wins. Otherwise the result is the only
            /// subscription SKU, or null when there are zero or several. Example: with one-time A
            /// and subscriptions B and C, a wholeApplication SKU of B returns B. A SKU of A fails
            /// the cast and falls through, and because there are two subscriptions the result is
            /// null.
            /// </summary>
            public SkuSubscription primarySubscription
            {
                get
                {
                    var wholeApplicationSku = wholeApplication?.sku;
                    if (wholeApplicationSku != null)
                    {
                        // A match that is a one-time SKU yields null from the cast, which sends
                        // control to the count rule below.
                        var subscription = allSkus.VerifySingleOrDefault(a => a.id == wholeApplicationSku) as SkuSubscription;
                        if (subscription != null)
                            return subscription;
                    }

                    // Fallback rule: a subscription counts as primary only when it is the single
                    // subscription SKU configured.
                    var subscriptions = allSkus.Where(a => a is SkuSubscription).ToList();
                    if (subscriptions.Count != 1)
                        return null;
                    return (SkuSubscription)subscriptions.First();
                }
            }

            public Boolean hasPrimarySubscription => primarySubscription != null;

            /// <summary>
            /// Store purchases match when the purchase's native product id equals the matching
            /// store id of any of this SKU's in-app entries. Those entries are already filtered for
            /// the current platform. A web store purchase matches when every feature whose sku is
            /// this SKU's id appears among the features the purchase unlocked. If no feature
            /// references the SKU, that set is empty and the web check returns true. Any other
            /// purchase source returns false.
            /// </summary>
            public Boolean DoesPurchaseUnlockSku(Purchase purchase, SkuAbstract sku)
            {
                // Evaluated lazily and only consumed in the web store branch. Each evaluation
                // reruns the reflection inside allUnlockables.
                var featureIds = allUnlockables.Where(a => a.sku == sku.id).Select(a => a.id);

                if (purchase.source == Purchase.Source.GooglePlay && sku.allInAppPurchases.Any(a => a.androidPurchaseId == purchase.nativeProductStoreId))
                    return true;

                if (purchase.source == Purchase.Source.AppStore && sku.allInAppPurchases.Any(a => a.iosPurchaseId == purchase.nativeProductStoreId))
                    return true;

                return purchase.source == Purchase.Source.WebStore && featureIds.ToHashSet().IsSubsetOf(purchase.GetUnlockedFeatures());
            }

            /// <summary>
            /// Collects every feature that a SKU can unlock. A field typed as a strict subclass of
            /// Unlockable is picked up by reflection with no further code. That covers
            /// essentialAddToPractice, wholeApplication, multilingualDictionary, gapExercise and
            /// allCoursebooks. Fields that are null are dropped. The dictionaries array is added
            /// explicitly, because its field type is an array and not an Unlockable subclass. Each
            /// coursebook is added as well, alongside the AllCoursebooks entry itself.
            /// </summary>
            public IList<Unlockable> allUnlockables
            {
                get
                {
                    var all = new List<Unlockable>();
                    // GetType() uses the runtime type, and GetRuntimeFields includes non-public
                    // fields. IsSubclassOf rejects a field declared as plain Unlockable, so only
                    // fields declared with a concrete or derived feature type match.
                    var fieldUnlockables = GetType().GetRuntimeFields()
                        .Where(a => a.FieldType.GetTypeInfo().IsSubclassOf(typeof(Unlockable)))
                        .Select(field => field.GetValue(this) as Unlockable)
                        .Where(a => a != null);
                    all.AddRange(fieldUnlockables);
                    if (dictionaries != null)
                        all.AddRange(dictionaries);
                    all.AddRange(allSubjects);
                    return all;
                }
            }

            /// <summary>
            /// Flattens the platform-filtered store entries of every SKU, with one-time SKUs first.
            /// </summary>
            public List<InAppAbstractPurchase> GetAllInAppPurchases() => allSkus.SelectMany(sku => sku.allInAppPurchases).ToList();

            public class UnlockBanners
            {
                public readonly UnlockBanner lockedLanguageSelection;
                public readonly UnlockBanner lockedTranslation;
                public readonly UnlockBanner wordsLimitExceeded;
                public readonly UnlockBanner lightVersionDictionary;
                public readonly UnlockBanner lockedDictionary;
                public readonly UnlockBanner lockedCourseBook;
            }

            public class FeatureId : StringHungarianBase<FeatureId>
            {
                public FeatureId(String id) : base(id)
                {
                }
            }

            public class SkuId : StringHungarianBase<SkuId>
            {
                public SkuId(String id) : base(id)
                {
                }
            }

            [JsonConfigurationElementDescription("Purchasable product")]
            public abstract class SkuAbstract
            {
                [JsonConfigurationElementDescription("This is internal code to identify a purchasable product that should contain single unlockable feature or several ones. This code should be configured in each feature that is purchased in this product")]
                public readonly SkuId id;
                [JsonConfigurationElementDescription("This text appears on multi-feature purchase screen as a TITLE of a list of unlocked features.")]
                public readonly String productTitle;
                [JsonConfigurationElementDescription("This text appears on multi-feature purchase screen as a SUB-TITLE of a list of unlocked features.")]
                public readonly String productDescription;

                /// <summary>
                /// Belongs to each SKU and is separate from Freemium.legacyPurchase. Only this
                /// field feeds FilterInAppPurchases.
                /// </summary>
                protected readonly InAppLegacyPurchase[] legacyPurchase;

                public abstract IEnumerable<InAppAbstractPurchase> allInAppPurchases { get; }

                /// <summary>
                /// On mobile, keeps only the entries that have a store id for the current platform
                /// and leaves out legacy purchases. Elsewhere, keeps every entry and appends this
                /// SKU's legacy purchases. purchaseId is read only in the mobile branch, because it
                /// throws when the platform is neither iOS nor Android.
                /// </summary>
                protected IEnumerable<InAppAbstractPurchase> FilterInAppPurchases(IEnumerable<InAppAbstractPurchase> inAppPurchase)
                {
                    List<InAppAbstractPurchase> all = new List<InAppAbstractPurchase>();

                    if (Platform.isMobile)
                        all.AddRange(inAppPurchase.Where(a => !String.IsNullOrEmpty(a.purchaseId)));
                    else
                    {
                        all.AddRange(inAppPurchase);
                        if (legacyPurchase != null)
                            all.AddRange(legacyPurchase);
                    }

                    return all;
                }
            }

            public class SkuOnetime : SkuAbstract
            {
                readonly InAppOnetimePurchase onetimeInAppPurchase;

                /// <summary>
                /// Wraps the single one-time store entry so that it passes through the same
                /// platform filter as subscriptions.
                /// </summary>
                public override IEnumerable<InAppAbstractPurchase> allInAppPurchases => FilterInAppPurchases(onetimeInAppPurchase.ToEnumerable());
            }

            public class SkuSubscription : SkuAbstract
            {
                readonly InAppSubscriptionPeriod[] subscriptionInAppPurchase;
                [CanBeNull]
                readonly InAppSubscriptionDiscount[] discountSubscriptionInAppPurchases;

                public override IEnumerable<InAppAbstractPurchase> allInAppPurchases => FilterInAppPurchases(GetAllSubscriptionInAppPurchase());

                /// <summary>
                /// Three cases. On mobile without a discount mode, the result is the regular
                /// periods. On mobile with a discount mode, each regular period is replaced by a
                /// discount of the same duration whose discountId matches the mode, ignoring case,
                /// and kept as it is when no such discount exists. Off mobile, the result is every
                /// regular period followed by every discount. Example: periods of 1 and 12 months,
                /// discount X of 12 months, mode "x": the result is the regular 1-month entry and
                /// discount X.
                /// </summary>
                IEnumerable<InAppSubscriptionPeriod> GetAllSubscriptionInAppPurchase()
                {
                    if (Platform.isMobile && Platform.freemiumDiscountMode.IsNullOrEmpty())
                        return subscriptionInAppPurchase;

                    if (Platform.isMobile && !Platform.freemiumDiscountMode.IsNullOrEmpty())
                    {
                        var modifiedSubscriptions = new List<InAppSubscriptionPeriod>();
                        foreach (var inAppSubscriptionPeriod in subscriptionInAppPurchase)
                        {
                            // Uses the first match when several discounts share an id and
                            // duration. When no discounts are configured, the null-conditional
                            // operator yields null and the regular period is kept.
                            var selectedSubscription = discountSubscriptionInAppPurchases?.FirstOrDefault(s =>
                                String.Compare(s.discountId, Platform.freemiumDiscountMode, StringComparison.OrdinalIgnoreCase) == 0 &&
                                s.subscriptionDurationMonths == inAppSubscriptionPeriod.subscriptionDurationMonths);

                            if (selectedSubscription != null)
                                modifiedSubscriptions.Add(selectedSubscription);
                            else
                                modifiedSubscriptions.Add(inAppSubscriptionPeriod);
                        }

                        return modifiedSubscriptions;
                    }

                    var all = new List<InAppSubscriptionPeriod>();
                    all.AddRange(subscriptionInAppPurchase);
                    if (discountSubscriptionInAppPurchases != null)
                        all.AddRange(discountSubscriptionInAppPurchases);
                    return all;
                }
            }

            /// <summary>
            /// Common shape of a store product entry, holding one id per mobile store.
            /// </summary>
            public abstract class InAppAbstractPurchase
            {
                [JsonConfigurationElementDescription("Purchase ID in Play Market"), Obsolete("This can only be called privately inside Freemium or externally from JallatiaPlatform.AuthenticationServer, or internally in GooglePlayPurchase")]
                public readonly String androidPurchaseId;
                [JsonConfigurationElementDescription("Purchase ID in App Store"), Obsolete("This can only be called privately inside Freemium or externally from JallatiaPlatform.AuthenticationServer, or internally in AppStorePurchase")]
                public readonly String iosPurchaseId;

                /// <summary>
                /// Resolves to the id for the running mobile store and throws NotSupportedException
                /// on any other platform.
                /// </summary>
                public String purchaseId => Platform.isIos ? iosPurchaseId : (Platform.isAndroid ? androidPurchaseId : throw new NotSupportedException("Purchase Id supported on mobile platforms only"));
            }

            [JsonConfigurationElementDescription("for making legacy purchase valid")]
            public class InAppLegacyPurchase : InAppAbstractPurchase
            {
            }

            public class InAppOnetimePurchase : InAppAbstractPurchase
            {
            }

            /// <summary>
            /// Inherits subscriptionDurationMonths, which is what lets a discount replace a regular
            /// period of equal length on mobile.
            /// </summary>
            public class InAppSubscriptionDiscount : InAppSubscriptionPeriod
            {
                public readonly String discountId;
            }

            public class InAppSubscriptionPeriod : InAppAbstractPurchase
            {
                public readonly Int32 subscriptionDurationMonths;
            }

            /// <summary>
            /// A feature that a SKU can unlock. A null sku means the feature is free.
            /// </summary>
            public abstract class Unlockable
            {
                [JsonConfigurationElementDescription("SKU that unlocks the feature. Not Configured means that the feature is available for free.")]
                public readonly SkuId sku;
                public readonly Int32 trialDays;
                public readonly Boolean availableIfAnyDictionaryIsPurchased;
                public readonly Boolean availableOnlyIfPurchased;
                public readonly Boolean availableIfPurchasedOrFreemium;

                [JsonConfigurationElementDescription("Appears in UI on multi-feature purchase screen in the list of features as BOLD font text.")]
                public readonly String purchaseScreenSummary;
                [JsonConfigurationElementDescription("Appears in UI on multi-feature purchase screen in the list of features as NORMAL font text.")]
                public readonly String purchaseScreenDescription;

                [JsonConfigurationElementDescription("This is a title for the detailed UI individual description of the feature. Can appear on single-feature screens")]
                public readonly String title;
                public readonly String shortTitle;
                [JsonConfigurationElementDescription("This is detailed UI individual description of the feature. Can appear on single-feature screens. Use \n symbol as a paragraph delimiter.")]
                public readonly String description;

                /// <summary>
                /// By default the id is the runtime class name with a "feature:" prefix, so a
                /// GapExercise yields "feature:GapExercise". Two instances of the same subclass
                /// that do not override this property therefore share one id.
                /// </summary>
                public virtual FeatureId id => new FeatureId("feature:" + GetType().Name);

                public enum State
                {
                    NEEDS_TO_BE_PURCHASED,
                    AVAILABLE,
                }
            }

            public class Dictionary : Unlockable
            {
                public readonly DictionaryName dictionaryName;

                /// <summary>
                /// Built from dictionaryName's string form, giving one id per dictionary in the
                /// form "feature:&lt;name&gt;Dictionary".
                /// </summary>
                public override FeatureId id => new FeatureId($"feature:{dictionaryName}Dictionary");
            }

            public class WholeApplicationOldTrial : Unlockable
            {
                /// <summary>
                /// Its presence alone switches on old trial mode, and this value is surfaced
                /// through freeOldTrialDays.
                /// </summary>
                public readonly Int32 freeTrialDays;
            }

            public class EssentialAddToPractice : Unlockable
            {
                [JsonProperty(Required = Required.Always), JsonConfigurationElementDescription("The number of elements that can be added to practice in free trial period before reset")]
                public readonly Int32 freeAddToPracticeItems;
                [JsonProperty(Required = Required.Always)]
                public readonly Int32 freeAddToResetDurationDays;
                /// <summary>
                /// Null means adding items to practice has no time limit.
                /// </summary>
                public readonly Int32? limitedNumberOfMonthsForAddToPractice;

                /// <summary>
                /// False when no limit is configured. Otherwise true once the current time is
                /// strictly later than the profile creation time plus the configured months. A
                /// limit of 0 is exceeded right after creation. AddMonths clamps the day to the end
                /// of a shorter target month.
                /// </summary>
                public Boolean LimitedNumberOfMonthsExceededFrom(DateTime userProfileCreationTime) => limitedNumberOfMonthsForAddToPractice.HasValue && SystemDate.now > userProfileCreationTime.AddMonths(limitedNumberOfMonthsForAddToPractice.Value);
            }

            public class MultilingualDictionary : Unlockable
            {
            }

            public class Coursebook : Unlockable
            {
                public readonly SubjectId coursebookContentId;

                /// <summary>
                /// Uses the raw content id with no "feature:" prefix, so coursebook ids live in a
                /// different id space from the other features.
                /// </summary>
                public override FeatureId id => new FeatureId(coursebookContentId.value);
            }

            public class GapExercise : Unlockable
            {
            }

            public class UnlockBanner
            {
                public readonly String titleText;
                public readonly String explanationText;
                public readonly String offerText;
                public readonly String activateButtonTitle;

                /// <summary>
                /// Private, so only reflection-based creation such as deserialization can build an
                /// UnlockBanner.
                /// </summary>
                [UsedImplicitly]
                UnlockBanner()
                {
                }
            }
        }

        /// <summary>
        /// Spaced-practice settings, with phases read in order.
        /// </summary>
        public class PracticeWorkflow
        {
            [JsonProperty(Required = Required.Always)]
            public readonly Boolean isUnitSpecificPracticeAvailable;
            [JsonProperty(Required = Required.Always)]
            public readonly Boolean showEyeGiveUpHintInGapExercise;
            [JsonProperty(Required = Required.Always)]
            public readonly Int32 defaultMaximumCardsInPracticeSession;
            [JsonProperty(Required = Required.Always)]
            public readonly Boolean activateFirstUnitByDefault;
            [JsonProperty(Required = Required.Always)]
            public readonly Int32 exerciseTypeBatchSize;
            [JsonProperty(Required = Required.Always)]
            public readonly Boolean specialFirstPracticeSession;
            [JsonProperty(Required = Required.Always)]
            public readonly PhaseConfiguration[] phases;
            [JsonProperty(Required = Required.Always)]
            public readonly Int32 activationPhaseCount;
            [JsonProperty(Required = Required.Always)]
            public readonly Int32 learningPhaseCount;
            [JsonProperty(Required = Required.Always)]
            public readonly Int32 addToPersonalDictionaryStartPhase;

            /// <summary>
            /// Take clamps, so a count larger than phases.Length returns every phase and a count of
            /// zero or less returns none.
            /// </summary>
            public IEnumerable<PhaseConfiguration> activationPhases => phases.Take(activationPhaseCount);
            /// <summary>
            /// Position of the first phase whose exercise type is GAP_EXERCISE in the configured
            /// order.
            /// </summary>
            public Int32 firstGapExercisePhase => phases.IndexOf(p => p.exerciseType == UiExerciseType.GAP_EXERCISE);

            public class PhaseConfiguration
            {
                public readonly Int32 durationDays;
                public readonly UiExerciseType exerciseType;
            }
        }

        /// <summary>
        /// Settings for the mobile client UI. Required.Always keys must be present and non-null.
        /// Required.Default keys may be missing and then read as null, false or 0.
        /// </summary>
        public class MobileConfiguration
        {
            public readonly ShareFeatureConfiguration shareFeature;
            [JsonProperty(Required = Required.Always)]
            public readonly string wizzardGoalTitle;
            [JsonProperty(Required = Required.Always)]
            public readonly Boolean wizzardButtonBorderEnabled;
            [JsonProperty(Required = Required.Always)]
            public readonly Boolean defaultAutoPlayAudioOnCorrectAnswer;
            [JsonProperty(Required = Required.Always)]
            public readonly HockeyApp hockeyApp;
            [JsonProperty(Required = Required.Always)]
            public readonly Boolean learningObjectiveWizardEnabled;
            [JsonProperty(Required = Required.Always)]
            public readonly Boolean wizardCourseBooksOnly;
            [JsonProperty(Required = Required.Always)]
            public readonly Boolean showPersonalDictionaryOnTheFirstPage;
            [JsonProperty(Required = Required.Always)]
            public readonly String dashboardName;
            [JsonProperty(Required = Required.Always)]
            public readonly String fullName;
            [JsonProperty(Required = Required.Always)]
            public readonly String supportEmail;
            public readonly String supportUrl;
            [JsonProperty(Required = Required.Always)]
            public readonly String surveyUrl;

            [JsonProperty(Required = Required.Always)]
            public readonly String privacyPolicyUrl;
            [JsonProperty(Required = Required.Always)]
            public readonly String termsAndConditionsUrl;
            [JsonProperty(Required = Required.Default)]
            public readonly String privacyPolicyDescription;

            [JsonProperty(Required = Required.Always)]
            public readonly Color badgeColor;
            [JsonProperty(Required = Required.Always)]
            public readonly String badgeTitle;

            [JsonProperty(Required = Required.Always)]
            public readonly RegistrationConfiguration registration;

            /// <summary>
            /// AllowNull means the key must appear in the JSON, but its value may be null.
            /// </summary>
            [JsonProperty(Required = Required.AllowNull)]
            public readonly String tutorialButtonText;
            [JsonProperty(Required = Required.Default)]
            public readonly Boolean showDictionaryTopics;
            [JsonProperty(Required = Required.Default)]
            public readonly Boolean showDictionarySearchBox;
            [JsonProperty(Required = Required.Default)]
            public readonly Boolean showWikipediaUrl;
            /// <summary>
            /// Not readonly, so this value can be reassigned after loading, unlike most fields
            /// here.
            /// </summary>
            [JsonProperty(Required = Required.Always)]
            public AudioGeoInfo audioProfileLanguage;

            [JsonProperty(Required = Required.Always)]
            public readonly Boolean optimizedOnboardingEnabled;

            /// <summary>
            /// Has no JsonProperty attribute, so it is optional and defaults to false.
            /// </summary>
            public readonly Boolean oldOnboardingEnabled;

            [JsonProperty(Required = Required.Always)]
            public readonly Boolean tapAWordEnabled;
            [JsonProperty(Required = Required.Always)]
            public readonly Boolean joinClassEnabled;

            [JsonProperty(Required = Required.Always)]
            public readonly Boolean showThisWordAppearsInSection;

            [JsonProperty(Required = Required.Always)]
            public readonly Boolean skipExerciseButtonEnabled;

            [JsonProperty(Required = Required.Default)]
            public readonly Boolean sortPosByNumberOfSenses;
            [JsonProperty(Required = Required.Default)]
            public readonly Boolean requestWordEnabled;

            [JsonProperty(Required = Required.Always)]
            public readonly DictionaryName[] dictionaryOriginsPriority;

            [JsonProperty(Required = Required.Always)]
            public readonly DictionaryName[] dictionarySensesSortingPriority;

            [JsonProperty(Required = Required.Always)]
            public readonly Language[] availableLanguages;

            [JsonProperty(Required = Required.Always)]
            public readonly Dictionary<TranslationsServiceName, Language[]> availableTranslationsServiceLanguages;

            [JsonProperty(Required = Required.Default)]
            public readonly Boolean googleTranslateSearchEnabled;

            [JsonProperty(Required = Required.Default)]
            public readonly Boolean enableAmericanDictionary;

            [JsonProperty(Required = Required.Default)]
            public readonly Boolean learningItemsTestViewsEnabled;

            [JsonProperty(Required = Required.Default)]
            public readonly Int32 learningItemsExamModeDurationInSeconds;

            [JsonProperty(Required = Required.Default)]
            public readonly ChatFeatureConfiguration chatFeature;

            [JsonProperty(Required = Required.Default)]
            public readonly UserData.Gamification.ExperiencePoints[] reviewPromptXpPoints;

            [JsonProperty(Required = Required.Default)]
            public readonly UserMigrationConfiguration userMigration;

            /// <summary>
            /// The share button appears only when a shareFeature block is configured.
            /// </summary>
            public Boolean showShareFeatureButton => shareFeature != null;
            /// <summary>
            /// The support link appears only for a non-null, non-empty supportUrl.
            /// </summary>
            public Boolean showSupportUrlButton => !supportUrl.IsNullOrEmpty();

            public class RegistrationConfiguration
            {
                [JsonProperty(Required = Required.Always)]
                public readonly Boolean agbEnabled;
                [JsonProperty(Required = Required.Always)]
                public readonly Boolean newsletterEnabled;
                [JsonProperty(Required = Required.Always)]
                public readonly Boolean privacyPolicyEnabled;
                [JsonProperty(Required = Required.Always)]
                public readonly Boolean requiresConfirmation;
                [JsonProperty(Required = Required.Always)]
                public readonly Boolean requiresCharacterNumber;
                [JsonProperty(Required = Required.Always)]
                public readonly String passwordHint;
                [JsonProperty(Required = Required.Always)]
                public readonly Boolean oneStepSignupProcess;
                [JsonProperty(Required = Required.Always)]
                public readonly Boolean passwordResetSimpleDialog;
                [JsonProperty(Required = Required.Always)]
                public readonly Boolean facebookRegistration;
            }

            public class ShareFeatureConfiguration
            {
                [JsonProperty(Required = Required.Always)]
                public readonly String prefilledEmailSubject;
                [JsonProperty(Required = Required.Always)]
                public readonly String prefilledEmailBody;
            }

            public class ChatFeatureConfiguration
            {
                [JsonProperty(Required = Required.Always)]
                public readonly Int32 telegramApiId;
                [JsonProperty(Required = Required.Always)]
                public readonly String telegramApiHash;
                [JsonProperty(Required = Required.Always)]
                public readonly List<CountryInfo> supportedCountries;
                [JsonProperty(Required = Required.Always)]
                public readonly Dictionary<ChatTopic, String> chatBotUsernames;
                [JsonProperty(Required = Required.Always)]
                public readonly Dictionary<CountryInfo.IsoAlpha3Code, MobilePhoneNumber> callPhones;
                [JsonProperty(Required = Required.Always)]
                public readonly Dictionary<ChatTopic, MobilePhoneNumber> chatPhones;
                [JsonProperty(Required = Required.Always)]
                public readonly Dictionary<ChatTopic, String> forumUrls;
                [JsonProperty(Required = Required.Always)]
                public readonly Dictionary<ChatTopic, String> shopUrls;
                [JsonProperty(Required = Required.Always)]
                public readonly Int32 defaultChatHistoryLimit;

                /// <summary>
                /// Topics come only from the keys of chatPhones. The other per-topic maps are not
                /// consulted to build this list.
                /// </summary>
                public IEnumerable<ChatTopic> chatTopics => chatPhones.Keys;
            }

            public class UserMigrationConfiguration
            {
                public class LocalizedStrings
                {
                    [JsonProperty(Required = Required.Always)]
                    public readonly Language language;
                    [JsonProperty(Required = Required.Always)]
                    public readonly String title;
                    [JsonProperty(Required = Required.Always)]
                    public readonly String description;
                    [JsonProperty(Required = Required.Always)]
                    public readonly String cancelButtonText;
                    [JsonProperty(Required = Required.Always)]
                    public readonly String migrationButtonText;
                }

                [JsonProperty(Required = Required.Always)]
                public readonly Boolean enableMigrationScreen;
                [JsonProperty(Required = Required.Always)]
                public readonly Boolean showCancelButton;
                [JsonProperty(Required = Required.Always)]
                public readonly String migrationButtonUrl;
                [JsonProperty(Required = Required.Always)]
                public readonly Boolean disablePractice;
                [JsonProperty(Required = Required.Always)]
                public readonly LocalizedStrings[] localizedStrings;
                [JsonProperty(Required = Required.Always)]
                public readonly Boolean hideCoursebookPurchaseButton;
            }

            /// <summary>
            /// Holds a color as comma-separated integers, for example "255, 128, 0" or "255, 128,
            /// 0, 64".
            /// </summary>
            public class Color : StringHungarianBase<Color>
            {
                [UsedImplicitly]
                Color(String v) : base(v)
                {
                }

                /// <summary>
                /// Splits on exactly a comma followed by one space, and re-splits on every property
                /// access.
                /// </summary>
                String[] valueComponents => value.Split(new[] { ", " }, StringSplitOptions.None);
                public Int32 red => valueComponents[0].ToInt();
                public Int32 green => valueComponents[1].ToInt();
                public Int32 blue => valueComponents[2].ToInt();

                /// <summary>
                /// Defaults to fully opaque. Any component count other than four returns 255, so
                /// "255, 128, 0" has alpha 255, while "255, 128, 0, 64" has alpha 64.
                /// </summary>
                public Int32 alpha
                {
                    get
                    {
                        if (valueComponents.Length != 4)
                            return 255;
                        return valueComponents[3].ToInt();
                    }
                }
            }

        }

        /// <summary>
        /// Server-side settings. Most of these keys are optional, and the working-time properties
        /// derive UTC times from them.
        /// </summary>
        public class ServerConfiguration
        {
            [CanBeNull, JsonProperty(Required = Required.Default)]
            public readonly EmailCredentials accountConfirmationEmail;
            [CanBeNull, JsonProperty(Required = Required.Default)]
            public readonly EmailCredentials forgotPasswordEmail;
            [CanBeNull, JsonProperty(Required = Required.Default)]
            public readonly String forgotPasswordUrl;
            [JsonProperty(Required = Required.Default)]
            public readonly String phase6AppName;
            [JsonProperty(Required = Required.Always)]
            public readonly bool useCdbUnitOrder;
            [JsonProperty(Required = Required.Always)]
            public readonly bool addNonSenseSpecificExercises;
            /// <summary>
            /// Not readonly, so the list of sources can be replaced after loading.
            /// </summary>
            [JsonProperty(Required = Required.Always)]
            public SourceType[] exerciseSources;
            [CanBeNull, JsonProperty(Required = Required.Default)]
            public readonly Dictionary<ChatTopic, String> chatBotTokens;
            [CanBeNull, JsonProperty(Required = Required.Default)]
            public readonly Dictionary<Int32, TeacherSupportFeature> teacherSupportFeatures;
            [CanBeNull, JsonProperty(Required = Required.Default)]
            public readonly String chatOutOfHoursAlertMessage;
            /// <summary>
            /// Days on which chat is staffed. Duplicate days in the JSON collapse into one entry.
            /// </summary>
            [CanBeNull, JsonProperty(Required = Required.Default)]
            public readonly HashSet<DayOfWeek> chatWorkingDays;
            [CanBeNull, JsonProperty(Required = Required.Default)]
            public readonly String chatWorkingTimeStart;
            [CanBeNull, JsonProperty(Required = Required.Default)]
            public readonly String chatWorkingTimeEnd;
            [CanBeNull, JsonProperty(Required = Required.Default)]
            public readonly String chatWelcomeMessage;
            [JsonProperty(Required = Required.Default)]
            public readonly Boolean enableTeacherDashboardPersonalDictionary;
            [JsonProperty(Required = Required.Default)]
            public readonly Boolean activateCoursebookFromTeacherDashboard;
            [JsonProperty(Required = Required.Default)]
            public readonly Purchases purchases;

            /// <summary>
            /// Parses a time with its offset, such as "9:00 +02:00", and converts it to UTC, giving
            /// 07:00. An input of "23:30 -01:00" becomes 00:30, because only the time of day is
            /// kept and the date rollover is dropped. ParseExact throws when the field is null or
            /// does not match the format, so callers need the value configured before reading this
            /// property.
            /// </summary>
            public TimeSpan chatWorkingTimeStartUtc => DateTime.ParseExact(chatWorkingTimeStart, "H:mm zzz", null, System.Globalization.DateTimeStyles.AdjustToUniversal).TimeOfDay;
            /// <summary>
            /// Same conversion as the start time. An end time that wraps past midnight in UTC can
            /// come out earlier than the start time.
            /// </summary>
            public TimeSpan chatWorkingTimeEndUtc => DateTime.ParseExact(chatWorkingTimeEnd, "H:mm zzz", null, System.Globalization.DateTimeStyles.AdjustToUniversal).TimeOfDay;

            public class Purchases
            {
                [CanBeNull, JsonProperty(Required = Required.Always)]
                public readonly String iosSharedSecret;
                [CanBeNull, JsonProperty(Required = Required.Always)]
                public readonly String androidSharedSecret;
                [CanBeNull, JsonProperty(Required = Required.Always)]
                public readonly String androidClientEmail;
            }
        }
    }
}
