/*
 * Answers freemium questions through extension methods: whether features, coursebooks and
 * dictionary senses are available or purchased, which in-app purchase ID unlocks them, and how
 * many features share a SKU. It reads the branding's freemium configuration through the
 * UserProfile, and availability and purchase checks for unlockables are delegated to the profile.
 * A coursebook missing from the configuration is reported as both available and purchased. A
 * verification accompanies that case and passes only under unit tests. The screen-choice helpers
 * build on GetSku and GetUnlockingFeatures.
 */
using System.Collections.Generic;
using System.Linq;
using SolvoVia.Common;
using SolvoVia.Configuration;
using SolvoVia.Content;
using SolvoVia.Dictionary;
using MobileBackend.ExerciseContent;
using UiPattern = MobileBackend.DictionaryApi.UiPattern;

namespace MobileBackend.UserData {

  public static class FreemiumMobileExtensions {

    /// <summary>
    /// Re-reads the branding configuration on every access instead of caching it.
    /// </summary>
    static PublisherBrandingConfiguration.Freemium freemium {
      get {
        return UserProfile.publisherBranding.config.freemium;
      }
    }

    public static bool IsAvailable(this PublisherBrandingConfiguration.Freemium.Unlockable feature)
    {
      return UserProfile.Retrieve().IsAvailable(feature);
    }

    /// <summary>
    /// Looks up the one coursebook entry for this subject, with null as the fallback. If no entry
    /// is found, the subject counts as available.
    /// </summary>
    public static bool IsAvailable(this SubjectId subjectId) {
      var coursebook = freemium.allSubjects.VerifySingleOrDefault(a => a.coursebookContentId == subjectId, null);
      if (coursebook == null) {
        AlpDebug.Verify(Platform.isUnitTest, "Coursebook '" + subjectId.value + "' not found in Freemium Config for branding [" + UserProfile.publisherBranding.value + "]");
        return true;
      }
      return coursebook.IsAvailable();
    }

    /// <summary>
    /// A sense is available if its own dictionary has been unlocked. An Oald sense also counts as
    /// available when any of its equal senses comes from an unlocked dictionary.
    /// </summary>
    public static bool IsAvailable(this UiPattern.UiSense sense) {
      var mobileSense = sense.sense;
      var origins = UserProfile.GetUnlockedDictionaryOrigins();
      return
        origins.Contains(mobileSense.id.dictionary) ||
        (mobileSense.id.dictionary == DictionaryName.Oald && mobileSense.equalSenseIds.Any(id => origins.Contains(id.dictionary)));
    }

    public static bool IsPurchased(this PublisherBrandingConfiguration.Freemium.Unlockable feature) {
      return UserProfile.Retrieve().IsPurchased(feature);
    }

    /// <summary>
    /// Same lookup as IsAvailable, but it asks the profile whether the coursebook entry itself was
    /// purchased.
    /// </summary>
    public static bool IsPurchased(this SubjectId subjectId) {
      var coursebook = freemium.allSubjects.VerifySingleOrDefault(a => a.coursebookContentId == subjectId, null);
      if (coursebook == null) {
        AlpDebug.Verify(Platform.isUnitTest, "Coursebook '" + subjectId.value + "' not found in Freemium Config for branding [" + UserProfile.publisherBranding.value + "]");
        return true;
      }
      return UserProfile.Retrieve().IsPurchased(coursebook);
    }

    /// <summary>
    /// Finds the single SKU whose id matches the feature's sku, expects that SKU to have exactly
    /// one in-app purchase, and returns the ID of the first one.
    /// </summary>
    static string GetFeaturePurchaseId(PublisherBrandingConfiguration.Freemium.Unlockable feature) {
      AlpDebug.Verify(feature != null);
      var sku = freemium.allSkus.VerifySingle(n => n.id == feature.sku);
      AlpDebug.Verify(sku.allInAppPurchases.Count() == 1);
      return sku.allInAppPurchases.First().purchaseId;
    }

    public static string GetSinglePurchaseId(this Subject subject) {
      return GetFeaturePurchaseId(subject.GetSingleUnlockable());
    }

    public static string GetSinglePurchaseId(this DictionaryName dictionaryOrigin) {
      return GetFeaturePurchaseId(dictionaryOrigin.GetSingleUnlockable());
    }

    /// <summary>
    /// The Essential dictionary maps to the add-to-practice unlockable. Any other dictionary maps
    /// to the first matching dictionary entry, or to null if there is none.
    /// </summary>
    public static PublisherBrandingConfiguration.Freemium.Unlockable GetSingleUnlockable(this DictionaryName dictionaryOrigin) {
      if (dictionaryOrigin == DictionaryName.Essential) {
        return freemium.essentialAddToPractice;
      }
      return freemium.dictionaries.FirstOrDefault(d => d.dictionaryName == dictionaryOrigin);
    }

    public static PublisherBrandingConfiguration.Freemium.Coursebook GetSingleUnlockable(this Subject subject) {
      return freemium.allSubjects.FirstOrDefault(n => n.coursebookContentId == subject.subjectId);
    }

    /// <summary>
    /// The freemium parameter hides the static property of the same name. Translation is available
    /// when the multilingual dictionary is unlocked, or when the Essential unlockable is available
    /// and the sense is marked essential.
    /// </summary>
    public static bool IsTranslationAvailable(this PublisherBrandingConfiguration.Freemium freemium, MobileSense sense) {
      var essentialDictionaryActive = freemium.essentialAddToPractice.IsAvailable();
      return
        freemium.multilingualDictionary.IsAvailable() ||
        (essentialDictionaryActive && sense.isEssential);
    }

    /// <summary>
    /// Lists the features shown on a SKU's purchase screen. Only features with a non-empty summary
    /// are included. The whole-application SKU also covers features that have no SKU. For example,
    /// if the app SKU is "A", features X (no SKU), Y ("A") and Z ("B") give X and Y.
    /// </summary>
    public static List<PublisherBrandingConfiguration.Freemium.Unlockable> GetUnlockingFeatures(this PublisherBrandingConfiguration.Freemium.SkuAbstract sku) {
      if (freemium.wholeApplication != null && freemium.wholeApplication.sku == sku.id) {
        return freemium.allUnlockables.Where(a => (a.sku == null || a.sku == sku.id) && !string.IsNullOrEmpty(a.purchaseScreenSummary)).ToList();
      } else {
        return freemium.allUnlockables.Where(a => a.sku == sku.id && !string.IsNullOrEmpty(a.purchaseScreenSummary)).ToList();
      }
    }

    public static PublisherBrandingConfiguration.Freemium.SkuAbstract GetSku(this PublisherBrandingConfiguration.Freemium.Unlockable u) {
      return freemium.allSkus.VerifySingleOrDefault(a => a.id == u.sku, null);
    }

    /// <summary>
    /// Returns null when the unlockable's SKU is not among the configured SKUs.
    /// </summary>
    public static List<PublisherBrandingConfiguration.Freemium.Unlockable> GetUnlockingFeaturesBySku(this PublisherBrandingConfiguration.Freemium.Unlockable unlockable) {
      var sku = unlockable.GetSku();
      if (sku == null) {
        return null;
      }
      return GetUnlockingFeatures(sku);
    }

    /// <summary>
    /// True for zero or one feature on the SKU's screen. False when there is no SKU.
    /// </summary>
    public static bool IsIndividualInlockingScreen(this PublisherBrandingConfiguration.Freemium.Unlockable unlockable) {
      var unlockingFeatures = unlockable.GetUnlockingFeaturesBySku();
      if (unlockingFeatures == null) {
        return false;
      }
      return unlockingFeatures.Count() < 2;
    }

    /// <summary>
    /// True only when the SKU's screen lists at least two features. Together with the method above,
    /// exactly one of the two holds whenever a SKU exists.
    /// </summary>
    public static bool IsMultipleInlockingScreen(this PublisherBrandingConfiguration.Freemium.Unlockable unlockable) {
      var unlockingFeatures = unlockable.GetUnlockingFeaturesBySku();
      if (unlockingFeatures == null) {
        return false;
      }
      return unlockingFeatures.Count() > 1;
    }

  }
}
