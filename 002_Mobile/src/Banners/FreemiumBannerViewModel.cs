/*
 * Decides which freemium upsell banner, if any, belongs at a given screen position, and supplies
 * that banner's texts and the action its button starts. Every availability check reads the
 * freemium configuration from the user profile's publisher branding when it is evaluated, so
 * nothing is cached between calls. Callers test a position with BannerNeeded and then build a view
 * model with Create. Both go through GetBannerType, which returns Banner.None when no banner is
 * needed. The text properties look up the unlock-banner strings for the chosen Banner value, and
 * two helpers list purchase ids for one-time products and for subscriptions.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using SolvoVia.Content;
using SolvoVia.Dictionary;
using static SolvoVia.Configuration.PublisherBrandingConfiguration;
using MobileBackend.UserData;
using Mobile.Core.Model;
using Mobile.Tools;

namespace Mobile.Banners
{
	public class FreemiumBannerViewModel
	{
		/// <summary>
		/// Read again on every access, so a change to the profile's branding configuration shows up
		/// in the next check.
		/// </summary>
		private static Freemium freemium { get { return UserProfile.publisherBranding.config.freemium; } }
		private static Freemium.EssentialAddToPractice essentialAddToPractice { get { return freemium.essentialAddToPractice; } }

		public Banner BannerType	{ get; }
		public string ExplanationParameter {get; }
		public string ProposeParameter {get; private set;}
		public static bool isPracticeAvailable { get { return essentialAddToPractice.IsAvailable(); } }
		public static bool FreeWordLimitExceeded { get { return UserProfile.IsAddToPracticeLimitExceeded(); } }
		public static bool MultilingualDictionaryAvailable { get { return freemium.multilingualDictionary.IsAvailable(); } }
		private static bool AdvancedDictionaryAvailable { get { return freemium.GetFeature (DictionaryName.Oald).IsAvailable();} }
		private static bool BusinessDictionaryAvailable { get { return freemium.GetFeature(DictionaryName.Business).IsAvailable();} }
		/// <summary>
		/// Reads the same feature as isPracticeAvailable, the essential add-to-practice entry, not
		/// a dictionary entry.
		/// </summary>
		private static bool EssentialDictionaryAvailable {get {  return freemium.essentialAddToPractice.IsAvailable(); } }

		private static bool IsCoursebookAvailable(string subjectId) 
		{ 
			return MobileBackend.UserData.FreemiumMobileExtensions.IsAvailable(new SolvoVia.Content.SubjectId(subjectId));
		}

		/// <summary>
		/// Keeps only one-time purchases, selected by runtime type, and returns their purchase ids
		/// in configuration order.
		/// </summary>
		public static IList<string> GetAllSkuForProducts() {
			return freemium.GetAllInAppPurchases ()
				.FindAll (a => a is SolvoVia.Configuration.PublisherBrandingConfiguration.Freemium.InAppOnetimePurchase)
				.Select (item => item.purchaseId)
				.ToList ();
		}

		/// <summary>
		/// Same projection as GetAllSkuForProducts, but keeps only subscription periods.
		/// </summary>
		public static IList<string> GetAllSkuForSubscriptions() {
			return freemium.GetAllInAppPurchases ()
				.FindAll (a => a is Freemium.InAppSubscriptionPeriod)
				.Select (item => item.purchaseId)
				.ToList ();
		}

		public PurchaseDescription PurchaseDescription;

		/// <summary>
		/// Private, so instances come only from Create, which works out the banner type first.
		/// </summary>
		private FreemiumBannerViewModel (Banner type, PurchaseDescription purchaseDescription, string explanationValue = "", string proposeValue = "") {
			BannerType = type;
			ExplanationParameter = explanationValue;
			ProposeParameter = proposeValue;
			PurchaseDescription = purchaseDescription;
		}

		/// <summary>
		/// Checks the feature that each position is about and maps an unavailable feature to a
		/// banner; an available feature or an unlisted position gives Banner.None. Example at
		/// SensesScreen_Bottom with practice unavailable: if the limit is exceeded, the result is
		/// WordsLimitExceeded; if it is not exceeded and multilingual is missing, the result is
		/// LightVersionDictionary; if multilingual is available, the result is None.
		/// </summary>
		private static Banner GetBannerType(BannerPosition position, PurchaseDescription purchaseDescription)
		{
			switch (position) {
			case (BannerPosition.LanguagesScreen):
				if (!MultilingualDictionaryAvailable)
					return Banner.LockedLanguageSelection;
				break;
			case (BannerPosition.SensesScreen_Bottom):
				if (!EssentialDictionaryAvailable) {
					if (FreeWordLimitExceeded && !EssentialDictionaryAvailable)
						return Banner.WordsLimitExceeded;
					if (!MultilingualDictionaryAvailable)
						return Banner.LightVersionDictionary;
				}
				break;
			case (BannerPosition.SenseScreen_Translation):
				if (!MultilingualDictionaryAvailable)
					return Banner.LockedTranslation;
				break;
			// Unlike SensesScreen_Bottom, this position always shows a banner when practice is
			// unavailable, choosing between the two by whether the free word limit is used up.
			case (BannerPosition.SenseScreen_Bottom):
				if (!FreemiumBannerViewModel.isPracticeAvailable) {
					if (!FreeWordLimitExceeded)
						return Banner.LightVersionDictionary;
					return Banner.WordsLimitExceeded;
				}
				break;
			case BannerPosition.SensesScreen_LockedDictionary:
				// Only the Oald and Business dictionaries are checked, so any other dictionary
				// type, or a description that is not a dictionary, gives no banner.
				if (purchaseDescription != null && purchaseDescription is DictionaryDescription) {
					DictionaryDescription value = (DictionaryDescription)purchaseDescription;
					if (value.Type == DictionaryName.Oald && !AdvancedDictionaryAvailable)
						return Banner.LockedDictionary;
					if (value.Type == DictionaryName.Business && !BusinessDictionaryAvailable)
						return Banner.LockedDictionary;
				}
				break;
			case BannerPosition.UnitsScreen_Bottom:
				// The coursebook id string is wrapped as a SubjectId before the availability
				// check.
				if (purchaseDescription != null && purchaseDescription is CoursebookDescription) {
					if (!IsCoursebookAvailable(((CoursebookDescription)purchaseDescription).Id))
						return Banner.LockedCourseBook;
				}
				break;
			}

			return Banner.None;
		}

		public static bool BannerNeeded (BannerPosition position, PurchaseDescription purchaseDescription)
		{
			// A freemium status request is posted on every call, before the check and whether or
			// not a banner results.
			NotificationCenter.Default.PostNotification (Notification.FromName (Notification.FreemiumStatusRequested));
			return GetBannerType (position, purchaseDescription) != Banner.None;
		}

		public static FreemiumBannerViewModel Create (BannerPosition position, PurchaseDescription purchaseDescription, string explanation = "", string propose = "")
		{
			return new FreemiumBannerViewModel (GetBannerType (position, purchaseDescription), purchaseDescription, explanation, propose);
		}

		public string Title 				{ get { return this.BannerType.GetUnlockBanner ().titleText; } }
		/// <summary>
		/// The explanation text is used as a format string with ExplanationParameter as {0}. With
		/// the default "" parameter, a placeholder is replaced by nothing. With a null parameter,
		/// the raw text is returned.
		/// </summary>
		public string Description 			{ get { string descriptionString = this.BannerType.GetUnlockBanner ().explanationText; if (ExplanationParameter != null && descriptionString != null) return string.Format (descriptionString, ExplanationParameter); return descriptionString; } }
		/// <summary>
		/// A non-empty caller-supplied propose text overrides the configured offer text.
		/// </summary>
		public string Propose 				{ get { if (!string.IsNullOrEmpty(ProposeParameter)) return ProposeParameter; return this.BannerType.GetUnlockBanner ().offerText; } }
		public string ButtonTitle		 	{ get { return this.BannerType.GetUnlockBanner ().activateButtonTitle; } }

		public Tuple<ActionType, PurchaseDescription> BannerAction
		{  get {
				// PurchaseDescription is dereferenced first, so it must be set. A multi-feature
				// purchase always opens the feature list. A locked dictionary or coursebook opens
				// its own details, and every other banner opens the Essential dictionary's
				// details.
				if (PurchaseDescription.IsMultipleFeature) {
					return new Tuple<ActionType, PurchaseDescription> (ActionType.ShowFeatureList, PurchaseDescription);
				}
				switch (BannerType) {
				case (Banner.LockedDictionary):
				case (Banner.LockedCourseBook):
					return new Tuple<ActionType, PurchaseDescription>(ActionType.ShowBookDetails, PurchaseDescription);
				}
				return new Tuple<ActionType, PurchaseDescription>(ActionType.ShowBookDetails, new DictionaryDescription(DictionaryName.Essential));
			} }
	}
}
