/*
 * Drives the purchase screen for one Unlockable. Its list holds the features that the unlockable's
 * SKU unlocks, while ProductIds, DurationById and the plan methods read the SKU's in-app
 * purchases. FetchPrice and FetchPrices turn prices from a caller-supplied provider into button
 * text and sorted SubscriptionPlan entries. The two InAppPurchaseService methods turn purchase
 * outcomes into PurchaseResultReceived events, and the label properties give localized screen
 * text.
 */
using System;
using Mobile.Core.Model;
using SolvoVia.Common;
using System.Collections.Generic;
using System.Linq;
using static Mobile.Tools.Localized;
using static SolvoVia.Configuration.PublisherBrandingConfiguration.Freemium;
using MobileBackend.UserData;
using System.Threading.Tasks;
using Mobile.Core.ViewModel.Dictionary;
using Mobile.Core.ViewModel;
using Mobile.Model;
using Mobile.Core.Tools.Extentions;
using Mobile.Core.Tools;

namespace Mobile.Core.ViewModel.Dictionary
{
	public class FeaturesViewModel : ListViewModel<Unlockable, FeatureViewModel>
	{
        /// <summary>
        /// Raised with a failed result carrying the error message, or with a successful one.
        /// </summary>
        public event GEventHandler<FeaturesViewModel, EventArgs<PurchaseResult>> PurchaseResultReceived;

        private readonly Unlockable unlockable;

        private SolvoVia.Configuration.PublisherBrandingConfiguration.Freemium Freemium
        {
			get { return UserProfile.publisherBranding.config.freemium; }
		}

		#region Constructors

		public FeaturesViewModel(Unlockable unlockable) : base()
		{
            this.unlockable = unlockable;
        }

        protected override Task<List<Unlockable>> FetchModels()
        {
            return Task.Factory.StartNew(() =>
            {
                // Runs the SKU lookup on a background task and returns its unlocking features as
                // the models.
                return unlockable.GetSku().GetUnlockingFeatures();
            });
        }

        public void InAppPurchaseServiceFailed(string errorMessage)
        {
            this.PurchaseResultReceived?.Invoke(this, new EventArgs<PurchaseResult>(PurchaseResult.Create(false, errorMessage)));
        }

        public void InAppPurchaseServicePurchased()
        {
            this.PurchaseResultReceived?.Invoke(this, new EventArgs<PurchaseResult>(PurchaseResult.Create(true, "Debug: Success message!")));
        }

        public bool IsFeatureAvailable()
        {
			return unlockable.IsAvailable();
        }

        #endregion

        public bool IsOldTrial => UserProfile.freemium.isOldTrial;

        public int TrialDaysLeft => UserProfile.Retrieve().trialDaysLeft;

        public List<String> ProductIds
        {
            get
            {
                return unlockable.GetSku().allInAppPurchases.Select(purchase => purchase.purchaseId).ToList();
            }
        }

        public int DurationById(string productId)
        {
            // The as cast gives null for purchases that are not subscription periods.
            var purch = unlockable.GetSku().allInAppPurchases.FirstOrDefault(purchase => purchase.purchaseId == productId) as InAppSubscriptionPeriod;
            
            if (purch != null)
            {
                return purch.subscriptionDurationMonths;
            }

			// Returns 0 when the id matches no purchase or the purchase is not a subscription
			// period.
			return 0;
        }

        #region Labels

        public String HeaderTitle => Localization.Translate("FULL VERSION");

        public String DiscountLabel => Localization.Translate("");

        public String FeaturesListHeader => Localization.Translate("Full version features:");

        public String BuyInfoLabel => Localization.Translate("After tapping the 'Buy' button you will be directed to...");

        public String RestoreLabel => $"{Localization.Translate("Made a purchase before?")} {RestoreLabelColorfulComponent}";

        /// <summary>
        /// A running old trial shows the days left, with DAY for 1 and DAYS for 3. Otherwise, no
        /// primary subscription expiration with the whole app locked gives TRIAL EXPIRED, and any
        /// other case gives SUBSCRIPTION EXPIRED.
        /// </summary>
        public String TrialLabelText => UserProfile.Retrieve().isOldTrialProceeding ? Localization.Translate("TRIAL EXPIRES IN {0} {1}", TrialDaysLeft,
                                            TrialDaysLeft > 1 ? "DAYS" : "DAY") :
                                        UserProfile.Retrieve().GetPrimarySubscriptionExpiration() == null
                                                && UserProfile.Retrieve().isWholeApplicationLocked ? Localization.Translate("TRIAL EXPIRED")

                                        : Localization.Translate("SUBSCRIPTION EXPIRED");

        public String RestoreLabelColorfulComponent => Localization.Translate("Restore purchases");
        #endregion

        private string GetPeriodTitle()
        {
            // Uses only the first purchase; empty when there is none or it is not a subscription
            // period.
            var purch = unlockable.GetSku().allInAppPurchases.FirstOrDefault() as InAppSubscriptionPeriod;

            if (purch != null)
            {
                return SubscriptionPeriodHelper.GetPeriodTitle(purch.subscriptionDurationMonths);
            }

			return String.Empty;
        }

		/// <summary>
		/// True when the SKU has more than one product id.
		/// </summary>
		public bool MultipleProductMode => ProductIds.Count > 1;

		public class SubscriptionPlan
		{
			public readonly int PeriodNum;
			readonly string Period;
			readonly string Price;
			public readonly string ProductId;
			public readonly string Value;

            public bool Prefferable;

            public SubscriptionPlan(int period, string price, string productId)
			{
				Period = SubscriptionPeriodHelper.GetPeriodTitle(period);
				PeriodNum = period;
				Price = price;
                ProductId = productId;

                // Value is the localized buy text with the price and the period title, so a
                // 12-month plan reads with the Year title.
                Value = string.Format(Mobile.Tools.Localized.Purchase.BuyFor, price, Period);
			}
		}

        public List<SubscriptionPlan> SubscriptionPlansInfo = new List<SubscriptionPlan>();


		public string Price { get; set; }
		public string BuyButtonText { get; set; }

		/// <summary>
		/// Price is null when no provider is given. The button text uses the first purchase's
		/// period title.
		/// </summary>
		public async Task FetchPrice(Func<string> priceProvider)
		{
            await Task.Factory.StartNew(() =>{
                Price = priceProvider?.Invoke();
                BuyButtonText = string.Format(Mobile.Tools.Localized.Purchase.BuyFor, Price, GetPeriodTitle());
            });
		}

        /// <summary>
        /// Lists the plans afresh: the screen calls this each time its view is built.
        /// </summary>
        public async Task FetchPrices(Func<string, string> priceProvider)
        {
            SubscriptionPlansInfo.Clear();
            // Each call has no await inside, so it runs to completion as WhenAll enumerates the
            // ids, and plans are added one at a time.
            var tasks = ProductIds.Select(id => AddSubscriptionPlanInfoItem(priceProvider, id));
            await Task.WhenAll(tasks);
        }

        async Task AddSubscriptionPlanInfoItem(Func<string, string> priceProvider, string id)
        {
            // Single throws if the id matches no purchase or more than one. Purchases that are not
            // subscription periods are skipped.
            var purchase = unlockable.GetSku().allInAppPurchases.Single(purch => purch.purchaseId.Equals(id)) as InAppSubscriptionPeriod;
            if (purchase != null)
            {
                var price = priceProvider?.Invoke(id);
                var rawPeriod = purchase.subscriptionDurationMonths;
                SubscriptionPlansInfo.Add(new SubscriptionPlan(rawPeriod, price, id));
            }

            // Sorting by months puts the longest plan last. For plans of 12, 1 and 6 months, the
            // order is 1, 6, 12 and the 12-month plan is marked Prefferable.
            SubscriptionPlansInfo.Sort((a, b) => a.PeriodNum.CompareTo(b.PeriodNum));

            if (SubscriptionPlansInfo.Count > 0)
				SubscriptionPlansInfo.Last().Prefferable = true;
        }
	}
}
