/*
 * Shows a details and purchase screen for a book or dictionary, built from a view model that
 * travels as JSON in the fragment arguments. getInstance serializes the model, OnCreate restores
 * it, and OnCreateView fills covers, title, level, word count and language rows, then starts an
 * async price fetch that sets up the buy button. The trial banner appears only when bookViewModel
 * is set and the buy button is gone, and it is rechecked on view creation, on resume and after the
 * price fetch. Between OnStart and OnStop the fragment listens for purchase-status notifications
 * and pops itself on a successful purchase.
 */
using System;
using System.Threading.Tasks;
using Android.Animation;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Support.V7.App;
using Android.Util;
using Android.Views;
using Android.Widget;
using Plugin.InAppBilling;
using Java.Lang;
using Mobile.Core.ViewModel.Home;
using Mobile.Core.ViewModel;
using Mobile.Tools;
using Android.Core.Sources.Screens.Home;
using Android.Core.Sources.Utils;
using Android.Core.Sources.Widgets;
using Android.Support.V4.App;
using Android.Text;
using SolvoVia.Common;
using View = Android.Views.View;
using MobileBackend.UserData;
using Android.Graphics;
using Mobile.Banners;
using Mobile.Core.Model;

namespace Android.Core.Sources.Screens.Dictionary
{
    public class DictDetailsFrg : Android.Core.Sources.Base.FragmentDisp
    {
        /// <summary>
        /// Restored from the arguments in OnCreate; OnCreateView reads it without a null check, so
        /// the fragment must be created with arguments from getInstance.
        /// </summary>
        protected BookPurchaseViewModel ViewModel;
        /// <summary>
        /// Book used by practice, banner and purchase-screen logic; BannerNeeded treats null as "no
        /// banner".
        /// </summary>
        protected BookViewModel bookViewModel;
        /// <summary>
        /// Read only in OnCreateView, so it must be set before the view is created to affect the
        /// practice button.
        /// </summary>
        protected bool showPractice = false;
        private TrialBannerView mBanner;
        private Button buyButton;
        /// <summary>
        /// Stores the model as JSON under the type's simple name, the same key OnCreate reads, so
        /// the model is rebuilt when Android re-creates the fragment from its arguments.
        /// </summary>
        public static DictDetailsFrg getInstance(BookPurchaseViewModel viewModel)
        {
            var ret = new DictDetailsFrg();
            var bundle = new Bundle();
            bundle.PutString(typeof(BookPurchaseViewModel).Name, SolvoVia.Common.Json.SerializeSimple(viewModel));
            ret.Arguments = bundle;
            return ret;
        }



        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            if (Arguments != null)
            {
                ViewModel = Utils.BundleJsonHelper.ExtractObjectOrHandleNull<BookPurchaseViewModel>(Arguments, typeof(BookPurchaseViewModel).Name, this);
            }
        }

        public override void OnStart()
        {
            base.OnStart();
            // Registration is paired with removal in OnStop, so purchase notifications are handled
            // only while the fragment is started.
            NotificationCenter.Default.AddObserver(PurchaseStatusChanged, Mobile.Tools.Notification.PurchaseStatusChanged);
        }
        public override void OnStop()
        {
            base.OnStop();
            NotificationCenter.Default.RemoveObserver(PurchaseStatusChanged, Mobile.Tools.Notification.PurchaseStatusChanged);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            SetNavigationBarTitle(ViewModel.Title);
            SetNavigationBarHidden(false);

            var root = inflater.Inflate(Resource.Layout.dictionary_details, container, false);
            Utils.Utils.ConsumeAllClicks(root);

            buyButton = root.FindViewById<Button>(Resource.Id.dict_details_buy);

            // Both banner areas open the purchase screen. Because FetchPrice is async, this first
            // UpdateBanner sees the buy button's layout visibility, not the value set after the
            // price arrives.
            mBanner = root.FindViewById<TrialBannerView>(Resource.Id.banner);
            mBanner.onBodyClick = OnBannerClick;
            mBanner.onButtonClick = OnBannerClick;
            UpdateBanner();

            // When the buy button is hidden, FetchPrice never runs, so the banner is rechecked
            // only by OnResume.
            if (!ViewModel.HidePurchaseButton)
            {
                FetchPrice(root);
            }
            else
            {
                root.FindViewById<Button>(Resource.Id.dict_details_buy).Visibility = ViewStates.Gone;
            }


            // Adjust images for title
            var coversLayout = root.FindViewById<ImageView>(Resource.Id.dict_details_cover_background);
            var coverForegroundView = root.FindViewById<ImageView>(Resource.Id.dict_details_cover_foreground);

            // Dictionary mode maps one image path to two bundled drawables, the plain one for the
            // background and the mask variant (true) for the foreground; other modes load files
            // asynchronously.
            if (ViewModel.IsDictionaryMode)
            {
                var imagePathOriginal = ViewModel.CoverBackgroundImage;
                var resIdOriginal = Utils.Utils.BookCoverImagePathToDrawableId(inflater.Context,
                    imagePathOriginal, false);
                var maskResId = Utils.Utils.BookCoverImagePathToDrawableId(inflater.Context,
                    imagePathOriginal, true);

                ImageUtils.SetAdjustedBitmapFromResourcesOrFromCache(coversLayout, resIdOriginal, false);
                ImageUtils.SetAdjustedBitmapFromResourcesOrFromCache(coverForegroundView, maskResId, false);
            }
            else
            {
                try
                {
                    // Continuations are scheduled on the current synchronization context so the
                    // ImageViews are updated on the UI thread.
                    ViewModel.CoverImageFile().ContinueWith(t =>
                    {
                        ImageUtils.SetAdjustedBitmap(coverForegroundView, t.Result.Path, false);
                    },
                        TaskScheduler.FromCurrentSynchronizationContext());
                    ViewModel.BackgroundImageFile().ContinueWith(t =>
                            {
                        ImageUtils.SetAdjustedBitmap(coversLayout, t.Result.Path, false);
                    },
                        TaskScheduler.FromCurrentSynchronizationContext());
                }
                catch
                {
                }
            }

            var title = root.FindViewById<TextView>(Resource.Id.dict_details_title);
            Android.Core.Sources.Utils.FontsUtil.applyCustomFont(title, FontsUtil.BaufraDemibold);
            title.Text = ViewModel.Title;

            var level = root.FindViewById<TextView>(Resource.Id.dict_details_level);
            var levelDesc = ViewModel.LevelsDescription;
            // An empty level description hides the whole parent row, not just the text view.
            if (levelDesc.IsNullOrEmpty())
            {
                ((View)level.Parent).Visibility = ViewStates.Gone;
            }
            else
            {
                Android.Core.Sources.Utils.FontsUtil.applyCustomFont(level, FontsUtil.BaufraRegular);
                level.Text = levelDesc;
            }

            var englishWords = root.FindViewById<TextView>(Resource.Id.dict_details_words_count);
            Android.Core.Sources.Utils.FontsUtil.applyCustomFont(englishWords, FontsUtil.BaufraRegular);
            englishWords.Text = ViewModel.WordsCountDescription;

            // The description container is hidden in every case, even though its text is filled
            // below.
            root.FindViewById(Resource.Id.description_container).Visibility = ViewStates.Gone;
            var description = root.FindViewById<TextView>(Resource.Id.dict_details_description);
            FontsUtil.applyCustomFont(description, FontsUtil.BaufraRegular);
            description.Text = ViewModel.Description;

            var supportedLangs = root.FindViewById<TextView>(Resource.Id.dict_details_lang_list_label);
            Android.Core.Sources.Utils.FontsUtil.applyCustomFont(supportedLangs, FontsUtil.BaufraDemibold);
            supportedLangs.Text = Mobile.Tools.Localized.Dictionary.SupportedLanguages;
            var langListView = root.FindViewById<LinearLayout>(Resource.Id.dict_details_lang_list);
            // A null list hides the label, the list and the bottom divider; an empty but non-null
            // list keeps the label visible with no rows.
            if (ViewModel.Languages != null)
            {
                foreach (var item in ViewModel.Languages)
                {
                    langListView.AddView(CreateLangView(item));
                }
            }
            else
            {

                supportedLangs.Visibility = ViewStates.Gone;
                langListView.Visibility = ViewStates.Gone;
                var bottomDivider = root.FindViewById<View>(Resource.Id.bottom_descr_divider);
                bottomDivider.Visibility = ViewStates.Gone;
            }



            var practice = root.FindViewById<Button>(Resource.Id.dict_details_practice);
            practice.Text = Localized.Practice.StartPractice;
            // Each tap refetches the book first. If practice is allowed it starts at once;
            // otherwise ProceedAutoActivation chooses between opening the unit list and asking to
            // activate a unit.
            practice.Click += async (sender, e) =>
            {
                await bookViewModel.FetchAsync();

                if (bookViewModel.CanPractice)
                {
                    StartPractice();
                    return;
                }
                await bookViewModel.ProceedAutoActivation(PresentUnitList, (unit) =>
                {
                    ShowUnitActivationDialog(unit, bookViewModel.Model.title);
                });
            };
            practice.Visibility = showPractice ? ViewStates.Visible : ViewStates.Gone;
            Android.Core.Sources.Utils.FontsUtil.applyCustomFont(practice, FontsUtil.BaufraDemibold);

            return root;
        }

        public override void OnResume()
        {
            base.OnResume();
            UpdateBanner();
        }

        /// <summary>
        /// Yes is wired to the negative button and No to the positive one. Yes activates the unit
        /// and starts practice, No does nothing, and the dialog is skipped if the activity is
        /// finishing or destroyed.
        /// </summary>
        void ShowUnitActivationDialog(Unit unit, string bookName)
        {
            var dialog = new CustomFontDialog(Activity);
            dialog.SetDialogTitle(Mobile.Tools.Localized.Unit.UnitActivation);
            dialog.SetDialogMessage(string.Format(Mobile.Tools.Localized.Unit.DoYouWantToActivate, unit.title, bookName));

            var activateUnit = new EventHandler((a, b) => ActivateUnitAndStartPractice(unit));
            dialog.SetNegativeButton(Localized.Common.Button.Yes.ToUpper(), activateUnit);
            var notActivateUnit = new EventHandler((a, b) => { });
            dialog.SetPositiveButton(Localized.Common.Button.No.ToUpper(), notActivateUnit);
            if (!Activity.IsFinishing && !Activity.IsDestroyed)
                dialog.Show();
        }

        protected virtual void PresentUnitList()
        {
            var frg = UnitsOverviewFrg.GetInstance(bookViewModel);
            this.NavigationActivity.PushFragment(frg);
        }

        /// <summary>
        /// Practice starts only after the unit's activation has completed.
        /// </summary>
        private async void ActivateUnitAndStartPractice(Unit unit)
        {
            await unit.Activate();
            StartPractice();
        }

        /// <summary>
        /// Hands the book to the app via PendingPracticeBook before launching the practice
        /// activity; outside MainActivity nothing happens.
        /// </summary>
        private void StartPractice()
        {
            var mainActivity = Activity as MainActivity;
            if (mainActivity != null)
            {
                mainActivity.mainApp.PendingPracticeBook = bookViewModel;
                mainActivity?.StartPracticeActivity();
            }
        }

        /// <summary>
        /// This method only ever hides the banner; it never sets it back to Visible itself.
        /// </summary>
        void UpdateBanner()
        {
            if (BannerNeeded())
            {
                var viewModel = FreemiumBannerViewModel.Create(BannerPosition.UnitsScreen_Bottom, new CoursebookDescription(bookViewModel.Model));
                mBanner.SetFreemiumBannerModel(viewModel);
            }
            else
            {
                mBanner.Visibility = ViewStates.Gone;
            }
        }

        bool BannerNeeded()
        {
            // The null check runs first so bookViewModel.Model is never read when it is null;
            // buyButton must already be found, so this works only after OnCreateView has run.
            return bookViewModel != null && buyButton.Visibility == ViewStates.Gone && FreemiumBannerViewModel.BannerNeeded(BannerPosition.UnitsScreen_Bottom, new CoursebookDescription(bookViewModel.Model));
        }

        void OnBannerClick()
        {
            // Logs the tap, then opens the purchase screen for the current book.
            FirebaseEventLogger.LogEvent(FirebaseEventsLoggingHelper.FirebaseEvent.BannerDictionaryViewTapped);
            FeatureScreenProvider.OpenPurchaseScreen(new CoursebookDescription(bookViewModel.Model), NavigationActivity);
        }

        void PurchaseStatusChanged(Mobile.Tools.Notification notification)
        {
            // Convert.ToBoolean returns false for a null info object, so only an explicit true
            // success pops the screen.
            var IsPurchaseSuccess = Convert.ToBoolean(notification?.InfoObject);
            if (IsPurchaseSuccess)
            {
                NavigationActivity.Pop();
            }
        }

        async void FetchPrice(View rootView)
        {
            // The price lookup delegate asks MainActivity for the SKU's price; outside
            // MainActivity it yields null.
            await ViewModel.FetchPrice(() => (Activity as MainActivity)?.GetProductPriceBySku(ViewModel.PurchaseId));
            
            buyButton.TransformationMethod = null;
            Android.Core.Sources.Utils.FontsUtil.applyCustomFont(buyButton, FontsUtil.BaufraDemibold);
            buyButton.Text = ViewModel.BuyOfferString;
            // A product that is already available hides the buy button, which can turn the banner
            // on in the following UpdateBanner.
            buyButton.Visibility = ViewModel.IsAvailable ? ViewStates.Gone : ViewStates.Visible;
            UpdateBanner();
            // The handler is attached only after the price loads, so taps before then do nothing.
            // Buy starts the purchase flow, then Finish removes this screen.
            buyButton.Click += (a, b) =>
            {
                Buy();
                Finish();
            };

        }

        /// <summary>
        /// Does nothing for a null or empty SKU or when the host is not MainActivity.
        /// </summary>
        protected void Buy()
        {
            var sku = ViewModel.PurchaseId;

            if (!string.IsNullOrEmpty(sku))
            {
                (Activity as MainActivity)?.BuyProductBySku(sku);
            }
        }

        /// <summary>
        /// Removes this fragment through the target fragment's manager. On the first entry that is
        /// null or has this fragment's type, it commits the removal allowing state loss and pops
        /// the back stack, ignoring IllegalStateException. The target is cleared on every path.
        /// </summary>
        void Finish()
        {
            // Null if there is no target fragment or no manager; then only the target reference is
            // cleared.
            var fragments = TargetFragment?.FragmentManager?.Fragments;
            if (fragments == null)
            {
                ClearTargetFrg();
                return;
            }
            foreach (var item in fragments)
            {
                // dirty hack
                if (item?.GetType() == GetType() || item == null)
                {
                    TargetFragment.FragmentManager.BeginTransaction().Remove(this).CommitAllowingStateLoss();

                    try
                    {
                        TargetFragment.FragmentManager.PopBackStack();
                    }
                    catch (IllegalStateException)
                    {

                    }
                    break;
                }
            }
            ClearTargetFrg();
        }

        void ClearTargetFrg()
        {
            if (TargetFragment != null)
            {
                // Passing null with request code -1 drops the reference to the target fragment.
                SetTargetFragment(null, -1);
            }
        }

        View CreateLangView(Mobile.Core.Model.Language lang)
        {

            // Inflated without a parent; the caller adds the row to the language list.
            var root = View.Inflate(Context, Resource.Layout.dict_details_lang_row, null);
            // The flag drawable is looked up from the language's image name.
            var drawable = Android.Core.Sources.Utils.ImageUtils.GetFlagDrawableByFilePathName(lang.ImageName, root.Context);
            var flag = root.FindViewById<ImageView>(Resource.Id.dict_details_lang_flag);
            flag.SetImageDrawable(drawable);
            var langName = root.FindViewById<TextView>(Resource.Id.dict_details_lang_title);
            Android.Core.Sources.Utils.FontsUtil.applyCustomFont(langName, FontsUtil.BaufraRegular);
            langName.Text = lang.Name;
            return root;
        }
    }
}
