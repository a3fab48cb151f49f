/*
 * Shows the full-version purchase screen. The features view model arrives as JSON in the fragment
 * arguments, and OnCreateView builds the header, restore link, feature list and buy button from
 * it, plus a list of subscription plans in multiple-product mode. Prices, feature rows and plans
 * are filled in by async void methods started from OnCreateView; they keep running after the view
 * is returned and update it when their awaits complete. Purchases and restores are handed to the
 * hosting MainActivity by SKU. A purchase-status notification, observed from OnCreate until
 * OnStop, closes the screen once a purchase succeeds.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Color = Android.Graphics.Color;
using Android.OS;
using Android.Text;
using Android.Text.Method;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using Android.Core.Sources.Base;
using Android.Core.Sources.Utils;
using Android.Core.Sources.Widgets;
using SolvoVia.Common;
using static SolvoVia.CoreFeedbackApi.Exercise;
using Mobile.Core.ViewModel.Dictionary;
using Mobile.Tools;
using static Android.Core.Sources.Utils.Utils;
using static Android.Core.Sources.Utils.BundleJsonHelper;
using Notification = Mobile.Tools.Notification;
using Trace = Android.Util.Log;
using Log = Android.Util.Log;
using static Android.Core.Sources.Utils.ColorExtensions;
using Application = Mobile.Tools.Application;

namespace Android.Core.Sources.Screens.Dictionary
{
    /// <summary>
    /// Full Version Subscription fragment.
    /// </summary>
    public class FullVersionFrg : FragmentDisp
    {

        public static int ContainerId = Resource.Id.full_features_container;

        public const String CourseBookTag = "CourseBookTag";

        private FeaturesViewModel mFeaturesModel;

        private ViewGroup mFeaturesList;

        private Button mBuyButton;

        private FeatureViewModel mParticularFeatureModel;

        private ProgressBar progress;

        private CustomFontTextView mHeaderTitle;

        private LayoutInflater mInflater;

        /// <summary>
        /// Stores the view model as JSON under its type name in the arguments bundle. OnCreate
        /// reads it back with the same key, so the two must stay in sync.
        /// </summary>
        public static FullVersionFrg getInstance(FeaturesViewModel viewModel)
        {
            var frg = new FullVersionFrg();
            var args = new Bundle();
            args.PutString(typeof(FeaturesViewModel).Name, Json.SerializeSimple(viewModel));
            frg.Arguments = args;
            return frg;

        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Subscribes to purchase-status changes until OnStop unsubscribes;
            // PurchaseStatusChanged then pops this screen.
            NotificationCenter.Default.AddObserver(PurchaseStatusChanged, Mobile.Tools.Notification.PurchaseStatusChanged);
            if (base.Arguments != null)
            {
                // OnCreateView reads mFeaturesModel without a check, so the fragment has to be
                // created through getInstance with a model in its arguments.
                mFeaturesModel = BundleJsonHelper.ExtractObjectOrHandleNull<FeaturesViewModel>(base.Arguments, typeof(FeaturesViewModel).Name,
                    this, false);
            }
        }

        public override void OnResume()
        {
            base.OnResume();
            Android.Core.Sources.Utils.Utils.HideKeyboard(mFeaturesList, false);
        }

        public override void DidAppearFromBackStack()
        {
            base.DidAppearFromBackStack();
            Android.Core.Sources.Utils.Utils.HideKeyboard(mFeaturesList, false);
        }

        public override void OnStop()
        {
            base.OnStop();
            NotificationCenter.Default.RemoveObserver(PurchaseStatusChanged, Mobile.Tools.Notification.PurchaseStatusChanged);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            SetNavigationBarTitle(string.Empty);
            SetNavigationBarHidden(false);

            var root = inflater.Inflate(Resource.Layout.full_version_purchase_frg, container, false);

            // Kept for CreateFeatureItemView and AddSubscriptionPlanItem, which inflate rows later
            // from async continuations. It must be assigned before LoadAndInit and
            // InitSubscriptionPlans are started below.
            mInflater = inflater;

            root.ConsumeAllClicks();

            mBuyButton = root.FindViewById<Button>(Resource.Id.full_buy_button);

            // InitPrice is async void: it runs until its first await and then returns, so
            // mBuyButton must already be set. The button text and handler are applied later, when
            // the price arrives.
            InitPrice(root);

            mHeaderTitle = root.FindViewById<CustomFontTextView>(Resource.Id.full_gopro_label);

            if (mFeaturesModel.IsOldTrial)
            {
                var daysLeft = mFeaturesModel.TrialDaysLeft.ToString();
                // Finds the day count inside the trial label so that only the number is
                // highlighted. For TrialDaysLeft 5 and a label "5 days left", the index is 0 and
                // the range is built from start 0 and length 1. If the number is not found (index
                // -1), the label is shown without a highlight.
                var daysLeftIndex = mFeaturesModel.TrialLabelText.IndexOf(daysLeft);
                mHeaderTitle.Text = mFeaturesModel.TrialLabelText;
                if (daysLeftIndex >= 0)
                {
                    TextViewUtil.HighlightTextRangeWithAnimation(daysLeft, mHeaderTitle,
                        new Range(daysLeftIndex, daysLeft.Length),
                        HighlightingColor.Green, null);
                }
            }
            else
            {
                mHeaderTitle.Visibility = ViewStates.Gone;
            }

            progress = root.FindViewById<ProgressBar>(Resource.Id.full_progress);

            var featuresLabel = root.FindViewById<CustomFontTextView>(Resource.Id.full_features_label);
            featuresLabel.Text = Localized.Profile.Subscription.Benefit.FullVersionFeatures.ToUpper();
            featuresLabel.SetTextColor(Application.Current.Colors.PrimaryCorporate.ToAndroidColor());

            var restoreText = mFeaturesModel.RestoreLabel;
            // The clickable and colour spans both run from the first ordinal match of
            // RestoreLabelColorfulComponent to the end of the label, so that component is expected
            // to be the label's tail.
            var start = restoreText.IndexOf(mFeaturesModel.RestoreLabelColorfulComponent, StringComparison.Ordinal);
            var restoreLabelString = new SpannableString(restoreText);
            var clickable = new RestoreClickableSpan();
            clickable.Click += (v) => RestorePurchases();
            restoreLabelString.SetSpan(clickable, start, restoreLabelString.Length(),
                SpanTypes.ExclusiveExclusive);
            restoreLabelString.SetSpan(new ForegroundColorSpan(Resources.GetColor(Resource.Color.download_primary_color)), start,
                restoreLabelString.Length(), SpanTypes.InclusiveInclusive);
            var restoreText1 = root.FindViewById<CustomFontTextView>(Resource.Id.full_restore_label);
            FontsUtil.applyCustomFont(restoreText1, FontsUtil.BaufraMedium);
            restoreText1.TextFormatted = restoreLabelString;
            // A ClickableSpan only receives taps when the TextView has a LinkMovementMethod. The
            // transparent highlight colour hides the flash shown while the span is pressed.
            restoreText1.MovementMethod = new LinkMovementMethod();
            restoreText1.SetHighlightColor(Color.Transparent);

            mFeaturesList = root.FindViewById<ViewGroup>(Resource.Id.full_features_list);

            LoadAndInit();

            // In multiple-product mode the single buy button is replaced by per-plan rows built in
            // InitSubscriptionPlans.
            if (mFeaturesModel.MultipleProductMode)
            {
                InitSubscriptionPlans(root);
            }

            return root;
        }


        /// <summary>
        /// The progress bar covers the restore call. When the host is not a MainActivity, the call
        /// yields null and the bar is shown and hidden at once.
        /// </summary>
        private async void RestorePurchases()
        {
            progress.Visibility = ViewStates.Visible;
            var result = (Activity as MainActivity)?.RestorePurchases(false, true, true);
            if (result != null)
                await result;
            progress.Visibility = ViewStates.Gone;
        }

        private async void InitSubscriptionPlans(View root)
        {
            (mBuyButton.Parent as View).Visibility = ViewStates.Gone;
            // A failed price fetch is logged and reported with a toast, but the plan rows are
            // still built from whatever SubscriptionPlansInfo holds.
            try
            {
                // The hosting MainActivity resolves each SKU to a price. The null-conditional
                // yields null for the lookup when the fragment is not attached to one.
                await mFeaturesModel.FetchPrices(s => (Activity as MainActivity)?.GetProductPriceBySku(s));
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e);
                Toast.MakeText(Activity, Localized.Common.Error.SomethingWrong, ToastLength.Short).Show();
            }
            var subscKindsContainer = root.FindViewById<LinearLayout>(Resource.Id.old_trial_subscriptions_container);
            subscKindsContainer.Visibility = ViewStates.Visible;

            for (var i = 0; i < mFeaturesModel.SubscriptionPlansInfo.Count; i++)
            {
                var plan = mFeaturesModel.SubscriptionPlansInfo[i];
                AddSubscriptionPlanItem(plan, subscKindsContainer);
            }
        }

        private void AddSubscriptionPlanItem(FeaturesViewModel.SubscriptionPlan info, ViewGroup container)
        {
            var view = mInflater.Inflate(Resource.Layout.subscription_plan_item, null, false);
            var title = view.FindViewById<CustomFontTextView>(Resource.Id.plan_name);
            title.Text = info.Value;
            // Preferred plans are drawn as white text on a green shape so they stand out from the
            // other rows.
            if (info.Prefferable)
            {
                title.SetTextColor(Color.White);
                title.SetBackgroundResource(Resource.Drawable.green_shape_no_inset);
            }
            // The row captures its own plan, so tapping it buys that plan's ProductId.
            view.Click += (sender, args) =>
            {
                var sku = info.ProductId;
                BuyPlan(sku);
            };
            FontsUtil.applyCustomFont(title, FontsUtil.BaufraDemibold);
            container.AddView(view);
        }

        private void BuyPlan(string sku)
        {
            (Activity as MainActivity)?.BuyProductBySku(sku);
        }

        private async void InitPrice(View root)
        {
            // Starts empty so that a failed or empty price fetch leaves the buy button invisible
            // instead of showing a button with no price.
            var price = "";
            try
            {
                // In single-product mode only the first product id is priced and bought. If
                // ProductIds is empty, FirstOrDefault passes null to the price lookup.
                await mFeaturesModel.FetchPrice(() => (Activity as MainActivity)?.GetProductPriceBySku(mFeaturesModel.ProductIds.FirstOrDefault()));
                price = mFeaturesModel.Price;
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e);
                Toast.MakeText(Activity, Localized.Common.Error.SomethingWrong, ToastLength.Short).Show();
            }
            if (price.IsNullOrEmpty())
            {
                mBuyButton.Visibility = ViewStates.Invisible;
            }
            else
            {
                // Clearing the transformation method turns off the button's default text
                // transformation, such as all-caps, so BuyButtonText shows exactly as given.
                mBuyButton.TransformationMethod = null;
                mBuyButton.Text = mFeaturesModel.BuyButtonText;
                FontsUtil.applyCustomFont(mBuyButton, FontsUtil.BaufraDemibold);
                // The handler buys the same first product id that was priced above.
                mBuyButton.Click += (a, b) =>
                {
                    BuyPlan(mFeaturesModel.ProductIds.FirstOrDefault());
                };
                mBuyButton.Visibility = ViewStates.Visible;
            }
        }

        private async void LoadAndInit()
        {
            // Feature rows are added only after FetchAsync completes.
            await mFeaturesModel.FetchAsync();
            AddFeaturesToList(mFeaturesList);
        }

        private void AddFeaturesToList(ViewGroup list)
        {
            // Row creation is moved onto the UI thread, which view changes require. If the
            // fragment is detached and Activity is null, no rows are added.
            Activity?.RunOnUiThread(() =>
            {
                foreach (var featureViewModel in mFeaturesModel.ViewModels)
                {
                    list.AddView(CreateFeatureItemView(featureViewModel));
                }
            });
        }

        private View CreateFeatureItemView(FeatureViewModel model)
        {
            var view = mInflater.Inflate(Resource.Layout.full_version_feature_label_item, null);
            var label = view.FindViewById<CustomFontTextView>(Resource.Id.full_feature_name);
            var desc = view.FindViewById<CustomFontTextView>(Resource.Id.full_feature_desc);

            label.Text = model.Summary;
            desc.Text = model.Description;
            return view;
        }


        private void PurchaseStatusChanged(Mobile.Tools.Notification notification)
        {
            // InfoObject is read as a success flag. Convert.ToBoolean gives false for null, so
            // only a notification carrying true closes the screen.
            if (Convert.ToBoolean(notification?.InfoObject))
            {
                NavigationActivity?.Pop();
            }
        }


        private class RestoreClickableSpan : ClickableSpan
        {
            public Action<View> Click;

            public override void OnClick(View widget)
            {
                Click?.Invoke(widget);
            }

            /// <summary>
            /// Not calling the base keeps the default link colour and underline off. The span then
            /// shows only the ForegroundColorSpan colour set in OnCreateView, with no underline.
            /// </summary>
            public override void UpdateDrawState(TextPaint ds)
            {
                ds.UnderlineText = false;
            }
        }
    }
}
