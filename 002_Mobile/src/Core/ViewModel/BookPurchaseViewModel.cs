/*
 * Turns one book description, either a dictionary or a coursebook, into the strings, asset paths
 * and flags a purchase screen shows. The mode properties test the runtime type of Model, and the
 * dictionary- or coursebook-specific properties cast Model to that type based on them. FetchPrice
 * runs a caller-supplied price provider on a background task and stores the offer text, which
 * joins the price with the period suffix from BuyStringSuffix. Purchase outcomes reported by the
 * in-app purchase service are passed on to subscribers through PurchaseResultReceived.
 */
using Mobile.Core.Model;
using Mobile.Core.Tools;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using Mobile.Tools;
using SolvoVia.Common;
using static SolvoVia.Configuration.PublisherBrandingConfiguration;
using static SolvoVia.Configuration.PublisherBrandingConfiguration.Freemium;
using System;
using MobileBackend.UserData;
using System.Diagnostics;
using Mobile.Model;
using Mobile.Core.Tools.Extentions;

namespace Mobile.Core.ViewModel
{
	/// <summary>
	/// A view model object for book purchase.
	/// </summary>
	public class BookPurchaseViewModel : IndexedViewModel<BookDescription>
	{

		/// <summary>
		/// Raised by both in-app purchase callbacks with a PurchaseResult holding a success flag
		/// and a message; the invoke uses ?. so a result with no subscribers is dropped.
		/// </summary>
		public event GEventHandler<BookPurchaseViewModel, EventArgs<PurchaseResult>> PurchaseResultReceived;
		public BookPurchaseViewModel (BookDescription model, IndexPath path) : base (model, path)
		{
		}




		/// <summary>
		/// True when Model's runtime type is DictionaryDescription or derives from it; the
		/// dictionary-only properties check this before casting Model.
		/// </summary>
		public bool IsDictionaryMode {
			get {
				return Model is DictionaryDescription;
			}
		}
		/// <summary>
		/// Read only by IsSubjectPurchaseDisabled; WordsCountDescription and LevelsDescription
		/// treat any non-dictionary model as a coursebook instead.
		/// </summary>
		public bool IsSubjectMode {
			get {
				return Model is CoursebookDescription;
			}
		}

		/// <summary>
		/// Gets the cover image URL.
		/// </summary>
		public string CoverBackgroundImage {
			get { return "Images/Covers/" + Model.CoverImageName; }
		}

		public string CoverImage {
			// Same folder as the background image with a "-wizard" suffix, e.g. a cover name "abc"
			// gives "Images/Covers/abc-wizard".
			get { return "Images/Covers/" + Model.CoverImageName + "-wizard"; }
		}

		public virtual Task<File> CoverImageFile ()
		{
			return Model.CoverImageFile ();
		}

		public virtual Task<File> BackgroundImageFile ()
		{
			return Model.BackgroundImageFile ();
		}

		/// <summary>
		/// Gets the title.
		/// </summary>
		public string Title {
			get { return Model.Name; }
		}


		public List<Language> Languages {
			get {
				// Coursebooks get null rather than an empty list, so callers must check for null.
				if (!IsDictionaryMode) {
					return null;
				}
				return ((DictionaryDescription)Model).Languages;
			}
		}


		public string WordsCountDescription {
			get {

				// A dictionary with 5000 words gives "5000 words"; otherwise a coursebook with 12
				// units and 300 cards gives "12 units, 300 words", each noun passed through
				// Localization.
				if (IsDictionaryMode) {
					var count = ((DictionaryDescription)Model).WordsCount;
					return count + " " + Localization.Translate ("words");
				}
				var countUnits = ((CoursebookDescription)Model).UnitCount;
				var countWords = ((CoursebookDescription)Model).CardCount;
				return countUnits + " " + Localization.Translate ("units") + ", " + countWords + " " + Localization.Translate ("words");		
			}
		}

		public bool IsAvailable {
			get { return Model.IsAvailable; }
		}

		public bool IsMultiple {
			get { return Model.IsMultipleFeature; }
		}

		public bool IsEssential {
			get {
				if (!IsDictionaryMode) {
					return false;
				}
				return ((DictionaryDescription)Model).IsEssential;
			}
		}

		public async Task FetchPrice (Func<string> priceProvider)
		{
			// The provider runs on a thread-pool task so a slow lookup does not hold up the
			// caller; BuyOfferString is set from that task, so read it after awaiting. E.g. price
			// "4.99" with a 12-month subscription gives the translated "Buy for {0}{1}" filled
			// with "4.99" and "/year".
			await Task.Factory.StartNew (() => {
				var price = priceProvider ();
				BuyOfferString = Localization.Translate ("Buy for {0}{1}", price, BuyStringSuffix);
			});

		}

		public string BuyStringSuffix {
			get {
				// Only the first in-app purchase of the current unlockable's SKU counts; if there
				// is none or it is not an InAppSubscriptionPeriod, the suffix is empty. 12 months
				// gives "/year", 1 gives "/month", any other count gives "/months" without the
				// number.
				var subscription = Model.CurrentUnlockable.GetSku ().allInAppPurchases.FirstOrDefault () as InAppSubscriptionPeriod;
				if (subscription != null) {
					if (subscription.subscriptionDurationMonths == 12) {
						return Localization.Translate ("/year");
					} else if (subscription.subscriptionDurationMonths == 1) {
						return Localization.Translate ("/month");
					} else {
						return Localization.Translate ("/months");
					}
				}

				return "";
			}
		}

		public string BuyOfferString {
			get;
			set;
		}


		/// <summary>
		/// Return description of levels.
		/// </summary>
		/// <value>The levels description.</value>
		public string LevelsDescription {
			get {
				if (IsDictionaryMode) {
					var categoryTitle = "";
					foreach (DifficultyLevel category in Model.Levels) {
						// Joins levels with ", ": two levels whose ToString gives "A" and "B"
						// produce "A, B" plus the translated "level"; no levels produce the
						// translated "No levels".
						categoryTitle += categoryTitle.Length > 0 ? ", " + category.ToString () : category.ToString ();
					}
					return categoryTitle.Length > 0 ? categoryTitle + " " + Localization.Translate ("level") : Localization.Translate ("No levels");
				} else {
					return ((CoursebookDescription)Model).LevelDescription;
				}
			}
		}

		/// <summary>
		/// Return description.
		/// </summary>
		/// <value>The description.</value>
		public string Description {
			get { return Model.Description; }
		}


		/// <summary>
		/// Return purchase id.
		/// </summary>
		/// <value>The purchase id.</value>
		public string PurchaseId {
			get { return Model.PurchaseId; }
		}

		public bool IsSubjectPurchaseDisabled {
			get {
				if (!IsSubjectMode)
					return false;

				// Disabled only for coursebooks, and only when a migration config exists, its
				// migration screen is enabled and hideCoursebookPurchaseButton is set.
				var userMigration = UserProfile.publisherBranding.config.mobile.userMigration;

				if (userMigration == null || userMigration.enableMigrationScreen == false)
					return false;

				return  userMigration.hideCoursebookPurchaseButton;
			}
		}

		public bool HidePurchaseButton {
			// The button hides if any one holds: the book is already available, the user is on an
			// old trial, the model is a multiple feature, or coursebook purchase is disabled.
			get { return IsAvailable || UserProfile.freemium.isOldTrial || IsMultiple || IsSubjectPurchaseDisabled; }
		}

		public List<Unlockable> AllFeatures {
			get { return Model.AllFeatures; }
		}

		public void InAppPurchaseServiceFailed (string errorMessage)
		{
			PurchaseResultReceived?.Invoke (this, new EventArgs<PurchaseResult> (PurchaseResult.Create (false, errorMessage)));

		}

		public void InAppPurchaseServicePurchased ()
		{
			// Always reports success with a fixed message, while the failure path above carries
			// the caller's error message.
			PurchaseResultReceived?.Invoke (this, new EventArgs<PurchaseResult> (PurchaseResult.Create (true, "Debug: Success message!")));

		}
	}	
}
