/*
 * Maps a purchase description to the screen that presents it and pushes that screen onto the given
 * navigation activity. OpenPurchaseScreen checks voucher mode first and then picks one of two
 * private factories. OpenSingleFeatureScreen uses only the book factory. Each factory builds a
 * view model and wraps it in a fragment through that fragment's getInstance.
 */
using Mobile.Core.Model;
using Mobile.Core.ViewModel;
using Mobile.Core.Tools;
using Mobile.Core.ViewModel.Dictionary;

namespace Android.Core.Sources.Screens.Dictionary
{
    public static class FeatureScreenProvider
    {
        /// <summary>
        /// A single book purchase opens the dictionary details screen, and a multiple feature opens
        /// the full version screen; anything else opens nothing. In voucher mode an access code
        /// unlocks the app, not the store, so the access-code screen opens instead.
        /// </summary>
        public static void OpenPurchaseScreen(PurchaseDescription purchaseDescription, NavigationActivity navigationActivity)
        {
            if (Mobile.Tools.Preferences.IsVoucherMode())
            {
                navigationActivity.PushFragment(PromoCodeFragment.getInstance());
                return;
            }

            NavigationFragment pushFragment = null;

            var bookDescription = purchaseDescription as BookDescription;
            // The IsMultipleFeature flag wins over the type: a BookDescription marked as multiple
            // still goes to the full version screen. A single feature that is not a
            // BookDescription leaves pushFragment null, so nothing is pushed.
            if (!purchaseDescription.IsMultipleFeature && bookDescription != null)
                pushFragment = GetBookFeatureFragment(bookDescription);
            else if (purchaseDescription.IsMultipleFeature)
                pushFragment = GetMultipleFeatureFragment(purchaseDescription);

            if (pushFragment != null)
                navigationActivity.PushFragment(pushFragment);
        }

        /// <summary>
        /// Unlike OpenPurchaseScreen, this skips the voucher-mode check and ignores
        /// IsMultipleFeature, so any BookDescription opens the details screen and any other
        /// description opens nothing.
        /// </summary>
        public static void OpenSingleFeatureScreen(PurchaseDescription purchaseDescription, NavigationActivity navigationActivity)
        {
            NavigationFragment pushFragment = null;

            var bookDescription = purchaseDescription as BookDescription;
            if (bookDescription != null)
                pushFragment = GetBookFeatureFragment(bookDescription);

            if (pushFragment != null)
                navigationActivity.PushFragment(pushFragment);
        }

        private static NavigationFragment GetBookFeatureFragment(BookDescription purchaseDescription)
        {
            BookPurchaseViewModel mViewModel = new BookPurchaseViewModel(purchaseDescription, IndexPath.Zero);
            return DictDetailsFrg.getInstance(mViewModel);
        }

        private static NavigationFragment GetMultipleFeatureFragment(PurchaseDescription purchaseDescription)
        {
            // The full version screen is built from the description's CurrentUnlockable, not from
            // the description itself.
            var viewModel = new FeaturesViewModel(purchaseDescription.CurrentUnlockable);
            return FullVersionFrg.getInstance(viewModel);
        }
    }
}
