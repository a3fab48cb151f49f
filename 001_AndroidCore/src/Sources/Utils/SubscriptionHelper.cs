/*
 * Decides whether the user may use subscription content, from the stored user profile and the
 * activity's trial mode. When the activity is not in the old trial mode, validation depends only
 * on an active in-app purchase; otherwise the profile flags choose a state.
 */
using SolvoVia.Authentication.Server.Contracts;
using SolvoVia.Common;
using SolvoVia.Configuration;
using Mobile.Tools;
using Mobile.Core.Tools;
using System.Linq;
using MobileBackend.UserData;

namespace Android.Core.Sources.Utils
{
	public class SubscriptionHelper
	{
		public bool ValidationPending { get; set; }
		public bool FirstValidationComplete { get; set; }
		readonly MainActivity mActivity;

		public SubscriptionHelper(MainActivity activity)
		{
			this.mActivity = activity;
		}

		/// <summary>
		/// A locked application takes priority over a running trial; a profile with neither flag
		/// counts as Purchased.
		/// </summary>
		public static SubscriptionState CurrentState
		{
			get
			{
				var profile = UserProfile.Retrieve();
				if(profile.isWholeApplicationLocked)
				{
					return SubscriptionState.Locked;
				}
				else if(profile.isOldTrialProceeding)
				{
					return SubscriptionState.Trial;
				}
				else
					return SubscriptionState.Purchased;
			}
		}

		public enum SubscriptionState
		{
			Locked = 0,
			Trial = 1,
			Purchased = 2
		}

		private bool ValidateSubscriptionForNonOldTrialMode()
		{
			var purchasedProduct = ((SolvoVia.UserData.UserProfileData)UserProfile.Retrieve()).GetActiveInAppPurchases().FirstOrDefault();
			if (purchasedProduct != null)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Clears ValidationPending on entry and sets FirstValidationComplete in finally, so it is
		/// set even when validation throws.
		/// </summary>
		public bool ValidateSubscription()
		{
			ValidationPending = false;
			try
			{
				if (!mActivity.IsOldTrial)
				{
					return ValidateSubscriptionForNonOldTrialMode();
				}
				switch(CurrentState)
				{
					case SubscriptionState.Locked:
						// The locked state also opens the subscriptions dialog before reporting
						// false.
						mActivity.ShowSubscriptionsDialog();
						return false;
					case SubscriptionState.Trial:
						return false;
					case SubscriptionState.Purchased:
						return true;
				}
				return true;
			}
			finally
			{
				FirstValidationComplete = true;
			}
		}
	}
}
