/*
 * Hosts the main tabbed screen: a TabLayout and a pager whose adapter builds and caches one
 * fragment per entry of Tab.mTabs, with tab taps moving the pager and pager swipes moving the tab
 * selection. Startup runs in a fixed order: the subscription helper, then the billing controller
 * with a purchase restore and product request, then pager and tab setup and a profile load, then
 * either the Firebase screen or loading activated books and an optional welcome dialog.
 * Subscription validation waits for the product list: until products arrive the helper is only
 * flagged as pending, and the product callback runs the deferred check. The activity also shows
 * the subscription plans fragment over the main container, handles purchase and billing-error
 * callbacks, and schedules notifications on create and on stop.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Core.Sources.Practice;
using Android.Core.Sources.Screens;
using Android.Core.Sources.Screens.Chat;
using Android.Core.Sources.Screens.Dictionary;
using Android.Core.Sources.Screens.Registration;
using Android.Core.Sources.Utils;
using Android.Core.Sources.Utils.Extension;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;
using Android.Core.Sources.Widgets;
using Mobile.Core.ViewModel;
using Mobile.Core.ViewModel.Home;
using Mobile.Core.ViewModel.Intro;
using System;
using MobileBackend.UserData;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MobileBackend;
using System.Diagnostics;
using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;
using static Mobile.Tools.Localized;
using static Mobile.Core.Tools.CommonResources;
using SolvoVia.Common;
using SolvoVia.Authentication.Server.Contracts;
using Android.Core.Sources.Models;
using Android.Core.Sources.Notification;
using Action = System.Action;
using Fragment = Android.Support.V4.App.Fragment;
using FragmentManager = Android.Support.V4.App.FragmentManager;

namespace Android.Core.Sources
{
    /// <summary>
    /// SingleTask reuses an existing instance instead of stacking a new one. AdjustNothing is only
    /// the starting soft-input mode, because SetCorrectSoftInputMethod changes it on each tab
    /// selection.
    /// </summary>
    [Activity(Theme = "@style/MainActTheme", MainLauncher = false, ScreenOrientation = ScreenOrientation.Portrait, LaunchMode = LaunchMode.SingleTask, WindowSoftInputMode = SoftInput.AdjustNothing)]
    public class MainActivity : InitializerActivity
    {
        /// <summary>
        /// Null until OnCreateRoutine runs, which is why CurrentFragment reads it with a
        /// null-conditional.
        /// </summary>
        protected MainActivity.PagerAdapter mPagerAdapter;
        /// <summary>
        /// Loaded lazily by RetrieveUserProfileIfNull and not refreshed once set. If Retrieve
        /// yields null, notification scheduling is skipped.
        /// </summary>
        protected UserProfile userProfile;
        /// <summary>
        /// Created first in OnCreateRoutineCommon, before the billing controller, because the
        /// billing callbacks read it.
        /// </summary>
        protected SubscriptionHelper mSubscriptionHelper;
        TabLayout mTabLayout;
        CustomViewPager ViewPager;
        BooksViewModel mBooksViewModel;
        NotificationHelper notificationHelper;
        /// <summary>
        /// Null means no product list has arrived yet, which CheckSubscription and BuyProductBySku
        /// treat as not ready. A set is used so lists from repeated callbacks accumulate.
        /// </summary>
        HashSet<InAppBillingProduct> mProducts;

        string mSavedActionbarTitle;
        bool isRestorePurchasesExecuted = false;

        protected TextView mActionbarTitleTv;
        /// <summary>
        /// When set, it replaces the default back handling in OnBackPressed. Reselecting a tab
        /// clears it.
        /// </summary>
        public Action OnNativeBackPressed { get; set; }
        public EventHandler OnUpdateUserProfile { get; set; }
        public bool IsOldTrial => UserProfile.freemium.isOldTrial;
        protected TextView mTrialStripView;
        /// <summary>
        /// False while the helper has not been created.
        /// </summary>
        public bool IsFirstValidationComplete => mSubscriptionHelper != null && mSubscriptionHelper.FirstValidationComplete;
        protected FullVersionFrg mSubscriptionPlansFrg;
        /// <summary>
        /// Null before InitBillingController and after OnDestroy, so several callers reach it
        /// through a null-conditional.
        /// </summary>
        private InAppBillingController BillingController { get; set; }

        /// <summary>
        /// Because this is async void, the method returns to Android at its first await, so OnStart
        /// can run before the rest of startup has finished.
        /// </summary>
        protected override async void OnCreate(Bundle savedInstanceState)
        {
            // Discarding the bundle makes the base activity and the startup routine behave as a
            // fresh start and not restore earlier fragment state.
            savedInstanceState = null;

            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.navigation_activity);
            // Awaited first, because later steps read Main.Instance, for example
            // ShowWelcomeScreen.
            await Main.InitializeIfNeeded();
            BreadcrumbsCollector.GetInstance().LeaveBreadcrumb(BreadcrumbsCollector.BreadcrumbAction.Activity_Created, "MainActivity");
            await OnCreateRoutineCommon(savedInstanceState);
            PrepareNotifications(true);
            // If the product list has not arrived yet, this only marks validation as pending.
            CheckSubscription();
            // The pictures directory is created only when some app can handle an image-capture
            // intent.
            if (IsThereAnAppToTakePictures())
            {
                CreateDirectoryForPictures();
            }
        }

        /// <summary>
        /// Stores the folder in the static ImageCaptureInfo._dir so capture code can use it, and
        /// creates the folder with any missing parents only when it does not exist.
        /// </summary>
        private void CreateDirectoryForPictures()
        {
            ImageCaptureInfo._dir = new Java.IO.File(
                Android.OS.Environment.GetExternalStoragePublicDirectory(
                    Android.OS.Environment.DirectoryPictures), "FenteriaVocabTrainer");
            if (!ImageCaptureInfo._dir.Exists())
            {
                ImageCaptureInfo._dir.Mkdirs();

            }
        }

        private bool IsThereAnAppToTakePictures()
        {
            // MatchDefaultOnly limits the query to activities that accept the default category,
            // which are the ones StartActivity would resolve. A null or empty result counts as no
            // camera app.
            Intent intent = new Intent(MediaStore.ActionImageCapture);
            IList<Android.Content.PM.ResolveInfo> availableActivities =
                PackageManager.QueryIntentActivities(intent, Android.Content.PM.PackageInfoFlags.MatchDefaultOnly);
            return availableActivities != null && availableActivities.Count > 0;
        }

        protected override void OnStart()
        {
            base.OnStart();
            BreadcrumbsCollector.GetInstance().LeaveBreadcrumb(BreadcrumbsCollector.BreadcrumbAction.Activity_Started, "MainActivity");
            // Paired with SendOnHidden in OnStop, so the sync layer sees every start and stop.
            SendOnShown();
        }

        public virtual void HideTabs(bool hide = true)
        {
            // Gone removes the tab bar from the layout entirely, so the pager can take its space.
            mTabLayout.Visibility = hide ? ViewStates.Gone : ViewStates.Visible;
        }

        protected override void OnStop()
        {
            base.OnStop();
            SendOnHidden();
            BreadcrumbsCollector.GetInstance().LeaveBreadcrumb(BreadcrumbsCollector.BreadcrumbAction.Activity_Stopped, "MainActivity");
            // The false argument is the stop-time variant of the scheduling done with true in
            // OnCreate.
            PrepareNotifications(false);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // The controller is released, and the sync callback is cleared so synchronization no
            // longer calls into this destroyed activity.
            BillingController = null;
            UnregisterUiRefreshCallback();
            BreadcrumbsCollector.GetInstance().LeaveBreadcrumb(BreadcrumbsCollector.BreadcrumbAction.Activity_Destroyed, "MainActivity");
        }

        protected override ViewGroup GetRootViewGroup(Fragment currFrg = null)
        {
            // Without an explicit fragment it uses the current pager page. The result is null if
            // there is no fragment or it has no view yet.
            if (currFrg == null)
            {
                currFrg = CurrentFragment;
            }
            return (ViewGroup)currFrg?.View;
        }

        protected override int GetContainerForDictionaryId()
        {
            // Dictionary screens and the subscription plans fragment are placed in
            // main_act_container.
            return Resource.Id.main_act_container;
        }

        protected virtual int GetContentViewId()
        {
            return Resource.Layout.main;
        }

        protected virtual DictWordsListFrg GetDictFrg()
        {
            // Returns the cached dictionary fragment, building it on first use.
            return mPagerAdapter.GetDictFrg();
        }

        public void SetViewPagerPaging(bool enable)
        {
            // Null-safe, so it is a no-op before OnCreateRoutine has found the pager.
            ViewPager?.SetPagingEnabled(enable);
        }

        public void UnregisterUiRefreshCallback()
        {
            // Registering null clears the callback.
            MobileSynchronization.RegisterUiRefreshCallback(null);
        }

        public void RegisterUiRefreshCallback(Action a)
        {
            MobileSynchronization.RegisterUiRefreshCallback(a);
        }

        public virtual void StartPracticeActivity()
        {
            this.StartActivity(new Intent(this, typeof(PracticeActivity)));
        }

        /// <summary>
        /// Validates immediately only when a non-empty product list is present. Otherwise it sets
        /// ValidationPending so that OnAvailableProductsRetreived runs the validation once products
        /// arrive.
        /// </summary>
        private void CheckSubscription()
        {
            if (AvailableProductsExist())
            {
                mSubscriptionHelper.ValidateSubscription();
            }
            else
            if (mSubscriptionHelper != null)
            {
                mSubscriptionHelper.ValidationPending = true;
            }
        }

        private bool AvailableProductsExist()
        {
            // A null set and an empty set both count as no products.
            return mProducts != null && mProducts.Any();
        }

        /// <summary>
        /// When is720 is true, each tab also gets a custom view inflated from custom_tab. Every tab
        /// starts with the deselected tint.
        /// </summary>
        private void SetupTabLayout(bool is720)
        {
            mTabLayout = FindViewById<TabLayout>(Resource.Id.tabs);
            foreach (var t in Android.Core.Sources.Models.Tab.mTabs)
            {
                var newTab = mTabLayout.NewTab();

                if (!is720)
                {
                    newTab.SetIcon(t.IconResId);
                    newTab.Icon.SetColorFilter(Mobile.Tools.Colors.DeselectedHomeIcon.ToAndroidColor(), PorterDuff.Mode.SrcIn);
                }
                else
                {
                    var customTab = (ViewGroup)LayoutInflater.From(this).Inflate(Resource.Layout.custom_tab, null);
                    customTab.FindViewById<ImageView>(Resource.Id.custom_tab_icon).SetImageResource(t.IconResId);
                    // The icon is set on the tab as well as on the custom view, so newTab.Icon
                    // exists for the tint on the next line.
                    newTab.SetIcon(t.IconResId);
                    newTab.Icon.SetColorFilter(Mobile.Tools.Colors.DeselectedHomeIcon.ToAndroidColor(), PorterDuff.Mode.SrcIn);
                    newTab.SetCustomView(customTab);
                }

                mTabLayout.AddTab(newTab);
            }

            // The listener is attached only after all tabs are added. As a result, the automatic
            // selection of the first tab triggers no OnTabSelected, and the next two statements
            // apply the selected tint to tab 0 by hand.
            mTabLayout.SetOnTabSelectedListener(new OnTabSelectedListener(this));

            mTabLayout.GetTabAt(0).SetIcon(Android.Core.Sources.Models.Tab.HOME_SCREEN.IconResId);
            mTabLayout.GetTabAt(0).Icon.SetColorFilter(Mobile.Tools.Application.Current.Colors.PrimaryCorporate.ToAndroidColor(), PorterDuff.Mode.SrcIn);
        }

        protected void SetCorrectSoftInputMethod(Android.Core.Sources.Models.Tab tab)
        {
            // AdjustNothing is used only on the home tab while the dictionary search bar is shown.
            // Every other case uses AdjustResize, so the window shrinks above the keyboard.
            if (HomeViewModel.ShowDictionarySearchBar && tab == Android.Core.Sources.Models.Tab.HOME_SCREEN)
            {
                Window.SetSoftInputMode(SoftInput.AdjustNothing);
            }
            else
            {
                Window.SetSoftInputMode(SoftInput.AdjustResize);
            }
        }

        /// <summary>
        /// The activity may finish or be destroyed during the awaits, hence the IsFinishing and
        /// IsDestroyed check before the welcome dialog. When the Firebase screen is shown, the
        /// method returns early, so books are not loaded and no welcome dialog appears.
        /// </summary>
        private async Task OnCreateRoutineCommon(Bundle savedInstanceState)
        {
            mSubscriptionHelper = new SubscriptionHelper(this);
            await InitBillingController();
            OnCreateRoutine(savedInstanceState);

            RetrieveUserProfileIfNull();
            var vm = new StartUpViewModel();
            if (vm.ShowFirebaseScreen)
            {
                StartFirebaseActivity();
                return;
            }

            await LoadBooks();
            if (Main.Instance.ShowWelcomeScreen && !IsFinishing && !IsDestroyed)
            {
                new ChatWelcomeDialog(this).Show();
            }
        }

        protected virtual void OnCreateRoutine(Bundle savedInstanceState)
        {
            // The home tab's title is set before the tabs are built, and OnTabSelected later reads
            // it for its breadcrumb.
            Android.Core.Sources.Models.Tab.HOME_SCREEN.Title = Mobile.Tools.Preferences.Factory.CreateDashboardName();
            SetupTabLayout(Utils.Utils.IsSw720(this));
            mPagerAdapter = new MainActivity.PagerAdapter(SupportFragmentManager, this);
            ViewPager = FindViewById<CustomViewPager>(Resource.Id.pager);
            ViewPager.Adapter = mPagerAdapter;
            // Clearing first ensures exactly one tab-sync listener is attached, even if this
            // routine runs again.
            ViewPager.ClearOnPageChangeListeners();
            ViewPager.AddOnPageChangeListener(new TabLayout.TabLayoutOnPageChangeListener(mTabLayout));
            // The start page is the chat tab when chat is enabled, and the home tab otherwise.
            ViewPager.CurrentItem = Mobile.Tools.Preferences.IsChatEnabled() ? Android.Core.Sources.Models.Tab.CHAT.Position : Android.Core.Sources.Models.Tab.HOME_SCREEN.Position;
        }

        protected virtual Fragment ConstructItem(Android.Core.Sources.Models.Tab item)
        {
            // The tab's FragmentType must have a public parameterless constructor. Subclasses can
            // override this to build fragments differently.
            return (Fragment)Activator.CreateInstance(item.FragmentType);
        }


        protected void RetrieveUserProfileIfNull()
        {
            if (userProfile == null)
            {
                userProfile = UserProfile.Retrieve();
            }
        }

        public void PrepareNotifications(bool isStatic)
        {
            RetrieveUserProfileIfNull();
            // Nothing is scheduled when no profile exists or the user has turned notifications
            // off.
            if ((userProfile == null) || userProfile.isUserNotificationDisabled)
            {
                return;
            }

            if (notificationHelper == null)
            {
                notificationHelper = new NotificationHelper(this);
            }
            notificationHelper.Schedule(isStatic);
        }

        public void CancelAllNotifications()
        {
            // Unlike PrepareNotifications, this clears notifications regardless of the profile's
            // notification setting, creating the helper if needed.
            if (notificationHelper == null)
            {
                notificationHelper = new NotificationHelper(this);
            }
            notificationHelper.ClearAll();
        }

        /// <summary>
        /// Empty here, for subclasses to override. OnCreateRoutineCommon still returns right after
        /// calling it.
        /// </summary>
        public virtual void StartFirebaseActivity()
        {

        }

        public void StartRegistrationActivity()
        {
            Intent intent = new Intent(this, typeof(RegistrationActivity));
            // Started from here, the registration screen opens on top with StartedFromSettings set
            // to true, and this activity stays alive.
            intent.PutExtra("StartedFromSettings", true);
            this.StartActivity(intent);
        }

        public void StartRegistrationActivityAndFinishCurrentActivity()
        {
            Intent intent = new Intent(this, typeof(RegistrationActivity));
            // ClearTop with NewTask starts registration as the root of the task, and Finish then
            // closes this activity.
            intent.AddFlags(ActivityFlags.ClearTop | ActivityFlags.NewTask);
            this.StartActivity(intent);
            this.Finish();
        }

        public virtual bool IsStatisticFragmentVisible()
        {
            // Compares the pager's current page with the tab's fixed position.
            return ViewPager.CurrentItem == Android.Core.Sources.Models.Tab.STATISTICS.Position;
        }

        public virtual bool IsHomeFragmentVisible() => ViewPager.CurrentItem == Android.Core.Sources.Models.Tab.HOME_SCREEN.Position;
        public virtual bool IsDictionaryVisible() => ViewPager.CurrentItem == Android.Core.Sources.Models.Tab.DICTIONARY.Position;

        public void ShowHomePage()
        {
            ViewPager.SetCurrentItem(Android.Core.Sources.Models.Tab.HOME_SCREEN.Position, true);
        }

        public Task LoadBooks()
        {
            // A new view model is created on each call, and the caller awaits its fetch.
            mBooksViewModel = new BooksViewModel(BooksViewModel.BooksListType.ActivatedOnly);
            return mBooksViewModel.FetchAsync();
        }

        public BooksViewModel GetBooksModel()
        {
            return mBooksViewModel;
        }

        public override void OnBackPressed()
        {
            // When OnNativeBackPressed is set, it fully replaces the default back behaviour.
            if (OnNativeBackPressed != null)
            {
                OnNativeBackPressed.Invoke();
            }
            else OnBaseBackPressed();
        }

        public void OnBaseBackPressed()
        {
            base.OnBackPressed();
        }

        /// <summary>
        /// There are three outcomes. With more than one back-stack entry, the plans fragment is
        /// popped and the method returns true. If the whole app is not locked, the dialog is hidden
        /// and it returns true. Otherwise the activity finishes and it returns false.
        /// </summary>
        private bool TryCloseSubscriptionDialogOnBackPress()
        {
            if (SupportFragmentManager.BackStackEntryCount > 1)
            {
                Fragment mSubscriptionPlansFrg = SupportFragmentManager.FindFragmentById(FullVersionFrg.ContainerId);
                SupportFragmentManager.BeginTransaction().Remove(mSubscriptionPlansFrg);
                SupportFragmentManager.PopBackStackImmediate();
                return true;
            }
            else
                // User could have purchased, but does not have permission to exit app in case of error
                if (!UserProfile.Retrieve().isWholeApplicationLocked)
            {
                HideSubscriptionLockerDialog();
                return true;
            }
            else
            {
                Finish();
                return false;
            }
        }

        /// <summary>
        /// Null until the pager adapter exists.
        /// </summary>
        protected virtual Fragment CurrentFragment => mPagerAdapter?.GetFragment(ViewPager.CurrentItem);

        public virtual void ShowDictionaryViaPager(bool requestFocusOnSearchView = false, string query = "")
        {
            // Switches with animation and then reads the current page. If that page is not a
            // DictWordsListFrg, the cast yields null and both calls are skipped.
            ViewPager.SetCurrentItem(Android.Core.Sources.Models.Tab.DICTIONARY.Position, true);
            DictWordsListFrg dictWordsListFrg = CurrentFragment as DictWordsListFrg;
            if (requestFocusOnSearchView)
            {
                dictWordsListFrg?.FocusOnSearchView();
            }
            dictWordsListFrg?.HandleSearchQueryFromOutside(true, true);
        }


        /// <summary>
        /// Fire-and-forget: the caller continues before the sync call completes.
        /// </summary>
        public async void SendOnHidden()
        {
            await MobileSynchronization.OnHomeScreenHidden();
        }

        public async void SendOnShown()
        {
            await MobileSynchronization.OnHomeScreenShown();
        }


        /// <summary>
        /// Returns false only after a fresh controller was created and the product request
        /// finished. It returns true when a controller already existed or when setup threw.
        /// </summary>
        protected async Task<bool> InitBillingController()
        {
            if (BillingController == null)
            {
                try
                {
                    // Purchases are reported to OnProductPurchased and failures to OnBillingError.
                    BillingController = new InAppBillingController(
                        this,
                        OnProductPurchased,
                        OnBillingError);
                    await RequestAvailableProducts(OnAvailableProductsRetreived, OnBillingError);
                }
                catch (Exception)
                {
                    return true;
                }
                return false;
            }
            return true;
        }

        public void HideSubscriptionLockerDialog()
        {
            // Pops the back stack only while the plans fragment is visible.
            if (IsSubscriptionDialogShown)
            {
                SupportFragmentManager.PopBackStackImmediate();
            }
        }

        /// <summary>
        /// Owned purchases are registered before products are requested. Any exception is swallowed
        /// so startup continues without a product list.
        /// </summary>
        private async Task RequestAvailableProducts(Action<IList<InAppBillingProduct>> onAvailableProductsRetreived, Action<string> onBillingError)
        {
            try
            {
                await RestorePurchases(true);
                await BillingController?.RequestAvailableProducts(new InAppBillingController.ResponseAction<IList<InAppBillingProduct>>(onAvailableProductsRetreived, onBillingError));
            }
            catch (Exception) { }
        }

        private void ShowNoPurchasesToast()
        {
            Toast.MakeText(this, Purchase.NoPurchasesToRestore, ToastLength.Long).Show();
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Forwards the result to the billing plugin so a purchase flow started from this
            // activity can complete.
            InAppBillingImplementation.HandleActivityResult(requestCode, resultCode, data);
        }

        /// <summary>
        /// Returns true only when the restore succeeds and the subscription then validates. With
        /// registerOnly, success means RegisterOwnedPurchases did not throw. Otherwise it is the
        /// success flag returned by RegisterAndRestorePurchases.
        /// </summary>
        public async Task<bool> RestorePurchases(bool registerOnly, bool showMsgOnFail = false, bool showMsgOnSuccess = false)
        {
            if (BillingController == null)
            {
                if (showMsgOnFail)
                {
                    ShowNoPurchasesToast();
                }
                return false;
            }

            bool restoreSucessfull = false;
            await BillingController.RequestOwnedPurchases();
            if (registerOnly)
            {
                try
                {
                    await BillingController.RegisterOwnedPurchases(false);
                    restoreSucessfull = true;
                }
                catch (Exception)
                {
                    restoreSucessfull = false;
                }
            }
            else
            {
                restoreSucessfull = (await BillingController.RegisterAndRestorePurchases()).success;
            }

            if (restoreSucessfull)
            {
                if (mSubscriptionHelper.ValidateSubscription())
                {
                    if (showMsgOnSuccess)
                    {
                        Toast.MakeText(this, Purchase.PurchasesRestored, ToastLength.Short).Show();
                    }
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                if (showMsgOnFail)
                {
                    ShowNoPurchasesToast();
                }
                return false;
            }
        }

        public async void ShowSubscriptionsDialog()
        {
            PrepareSubscriptionLockerDialogAndShow();
            if (!isRestorePurchasesExecuted)
            {
                isRestorePurchasesExecuted = true;
            }
        }

        private bool IsSubscriptionDialogShown
        {
            // Requires the fragment to exist and be visible.
            get => mSubscriptionPlansFrg != null && mSubscriptionPlansFrg.IsVisible;
        }

        private void PrepareSubscriptionLockerDialogAndShow()
        {
            // If the plans fragment is already visible, detaching and re-attaching it rebuilds its
            // view instead of adding a second copy.
            if (IsSubscriptionDialogShown)
            {
                SupportFragmentManager.BeginTransaction().Detach(mSubscriptionPlansFrg).Attach(mSubscriptionPlansFrg).Commit();
                return;
            }
            HideSubscriptionLockerDialog();
            Utils.Utils.UpdateActionbarBackArrowVisibility(this, true);
            // A view-less fragment tagged "work" is added to act as the plans fragment's target,
            // with request code 202.
            LockingTargetFrg lockingTargetFrg = new LockingTargetFrg();
            SupportFragmentManager.BeginTransaction()
               .Add(lockingTargetFrg, "work")
               .Commit();

            mSubscriptionPlansFrg = FullVersionFrg.getInstance(new Mobile.Core.ViewModel.Dictionary.FeaturesViewModel(UserProfile.freemium.wholeApplication));
            mSubscriptionPlansFrg.SetTargetFragment(lockingTargetFrg, 202);
            // Adding the replace transaction to the back stack lets a back-stack pop remove the
            // plans fragment.
            SupportFragmentManager.BeginTransaction().Replace(Resource.Id.main_act_container, mSubscriptionPlansFrg).AddToBackStack(null).Commit();
        }

        /// <summary>
        /// Registers the purchase with the server, refreshes the purchase view model, and
        /// re-validates 200 ms later on the activity's handler. Any exception is swallowed.
        /// </summary>
        async void OnProductPurchased(InAppBillingController.PurchaseResponse purchase)
        {
            try
            {
                SubscriptionUpdateResult serverResult =
                    await UserProfile.RegisterGooglePlayPurchase(
                        Utils.Utils.PurchaseToStoreData(this, purchase.Purchase, purchase.Signature));
                BillingController?.RefreshPurchaseViewModelProvider(true);
                Handler?.PostDelayed(() =>
                {
                    mSubscriptionHelper?.ValidateSubscription();
                }, 200);
            }
            catch (Exception)
            {
            }
        }


        private void OnBillingError(string message)
        {
            // The refresh is posted to the UI thread because this callback may run on another
            // thread.
            RunOnUiThread(() => BillingController?.RefreshPurchaseViewModelProvider(false));
            // Marking the first validation complete makes IsFirstValidationComplete true even
            // after a billing failure.
            mSubscriptionHelper.FirstValidationComplete = true;
            // The error dialog appears only when a message is given.
            if (!string.IsNullOrEmpty(message))
            {
                var errorDlg = new CustomFontDialog(this);
                errorDlg.SetDialogTitle(Billing.Android.Error);
                errorDlg.SetDialogMessage(message);
                errorDlg.SetNegativeButton(ButtonText.Ok, null);
                errorDlg.Show();
            }
        }

        /// <summary>
        /// The first non-null list creates the set and marks validation pending. Later lists are
        /// added into the same set. A null list adds nothing, but a pending validation still runs.
        /// </summary>
        void OnAvailableProductsRetreived(IList<InAppBillingProduct> products)
        {
            try
            {
                if (products != null)
                {
                    if (mProducts == null)
                    {
                        mSubscriptionHelper.ValidationPending = true;
                        mProducts = new HashSet<InAppBillingProduct>();
                    }
                    mProducts.AddRange(products);
                }

                if (mSubscriptionHelper.ValidationPending)
                {
                    mSubscriptionHelper.ValidateSubscription();
                }
            }
            catch (Exception)
            {

            }
        }

        InAppBillingProduct GetProductBySku(string sku)
        {
            // Returns null for a null or empty set. Otherwise it returns the first product whose
            // ProductId equals the sku exactly.
            return
                (mProducts?.Count > 0 ? mProducts : null)?.FirstOrDefault(a => a.ProductId.Equals(sku));
        }

        public async Task BuyProductBySku(string sku)
        {
            // With no product list yet, the purchase view model is refreshed with false and no
            // purchase starts.
            if (mProducts == null)
            {
                BillingController.RefreshPurchaseViewModelProvider(false);
                return;
            }

            var prod = GetProductBySku(sku);
            if (prod != null)
            {
                await BillingController.BuyProduct(prod);
            }
            else
            {
                // A duration of 0 is Snackbar's long length.
                Snackbar.Make(mRoot, Mobile.Tools.Localized.Profile.Subscription.ProductNotAvailable, 0).Show();
            }
        }

        public string GetProductPriceBySku(string sku)
        {
            var prod = GetProductBySku(sku);
            // Returns an empty string when the sku is not among the products.
            return prod == null ? "" : prod.LocalizedPrice;
        }     
        

        /// <summary>
        /// These static members are shared by every instance of the activity.
        /// </summary>
        public static bool ShowHome = false;
        public static string SHOW_DICTIONARY = "ShowDictionary";
        public static string SEARCH_QUERY = "SearchQuery";

        /// <summary>
        /// Serves only as the target fragment of the plans screen. It returns null for the view
        /// model, and its refresh does nothing.
        /// </summary>
        class LockingTargetFrg : Fragment
        {
            public Mobile.Core.ViewModel.BookPurchaseViewModel GetBookPurchaseViewModel() => null;
            public void RefreshPurchaseState(bool success)
            {
            }
        }

        /// <summary>
        /// Keeps one fragment per tab position in registeredFragments, building each one through
        /// MainActivity.ConstructItem on first use.
        /// </summary>
        protected class PagerAdapter : FragmentPagerAdapter
        {
            readonly MainActivity context;
            readonly Fragment[] registeredFragments;
            FragmentManager mManager;

            public PagerAdapter(FragmentManager fm, MainActivity context) : base(fm)
            {
                this.context = context;
                mManager = fm;
                // Sized to the tab count, so positions run from 0 to Count - 1.
                registeredFragments = new Fragment[Android.Core.Sources.Models.Tab.mTabs.Count];
            }

            public HomeFrg GetHomeFrg()
            {
                return (HomeFrg)GetCachedFrg(Android.Core.Sources.Models.Tab.HOME_SCREEN.Position);
            }

            public DictWordsListFrg GetDictFrg()
            {
                return (DictWordsListFrg)GetCachedFrg(Android.Core.Sources.Models.Tab.DICTIONARY.Position);
            }

            public override int Count => Android.Core.Sources.Models.Tab.mTabs.Count;

            public Fragment GetFragment(int position)
            {
                Fragment fragment = null;
                // After recreation, the FragmentManager holds the pager's restored fragments under
                // their tags. A fragment found this way replaces the cached one, so helpers such
                // as GetDictFrg reach the live instance.
                if (context?.ViewPager != null && mManager != null)
                {
                    var name = makeFragmentName(context.ViewPager.Id, position);
                    fragment = mManager.FindFragmentByTag(name);
                }

                if (fragment != null)
                {
                    registeredFragments[position] = fragment;
                }
                else
                {
                    fragment = GetCachedFrg(position);
                }
                return fragment;
            }

            public override Fragment GetItem(int position)
            {
                // Positions past the array return null instead of throwing.
                return position < registeredFragments.Length ? (GetCachedFrg(position)) : null;
            }

            static string makeFragmentName(int viewPagerId, int index)
            {
                // This matches the tag format FragmentPagerAdapter gives its fragments. For
                // example, pager id 100 and position 2 give "android:switcher:100:2".
                return "android:switcher:" + (viewPagerId) + ":" + (index);
            }

            Fragment GetCachedFrg(int pos)
            {
                var frg = registeredFragments[pos];
                // A fragment is rebuilt when the slot is empty or its Java peer is disposed. If no
                // tab matches the position, the result is null and nothing is cached.
                if (frg == null || frg.IsDisposed())
                {
                    var tab = Android.Core.Sources.Models.Tab.FindTabByPosition(pos);
                    if (tab != null)
                    {
                        frg = context.ConstructItem(tab);
                        registeredFragments[pos] = frg;
                    }
                }
                return frg;
            }

        }

        /// <summary>
        /// The base class supplies Outer, the owning activity, through which the tab callbacks
        /// reach the pager and adapter.
        /// </summary>
        class OnTabSelectedListener : Android.Core.Sources.Utils.JavaInnerClasss<MainActivity>, TabLayout.IOnTabSelectedListener
        {
            /// <summary>
            /// Only the home tab has its inner navigation reset when the user leaves it.
            /// </summary>
            private readonly List<int> mTabsToBeReset = new List<int> { Android.Core.Sources.Models.Tab.HOME_SCREEN.Position };

            public OnTabSelectedListener(MainActivity outer) : base(outer) { }

            public void OnTabReselected(TabLayout.Tab tab)
            {
                string breadcrumbMessage = Android.Core.Sources.Models.Tab.GetByPos(tab.Position).Title;
                BreadcrumbsCollector.GetInstance().LeaveBreadcrumb(BreadcrumbsCollector.BreadcrumbAction.Tab_Reselected, breadcrumbMessage);
                Fragment fragment = Outer.mPagerAdapter.GetFragment(tab.Position);
                // Reselecting a tab pops its child back stack until empty, returning the tab to
                // its root screen, and then drops any custom back handler.
                while (fragment.ChildFragmentManager.BackStackEntryCount > 0)
                {
                    fragment.ChildFragmentManager.PopBackStackImmediate();
                }

                Outer.OnNativeBackPressed = null;
            }

            public void OnTabSelected(TabLayout.Tab tab)
            {
                string breadcrumbMessage = Android.Core.Sources.Models.Tab.GetByPos(tab.Position).Title;
                BreadcrumbsCollector.GetInstance().LeaveBreadcrumb(BreadcrumbsCollector.BreadcrumbAction.Tab_Selected, breadcrumbMessage);

                // Jumps to the page without smooth scrolling, then applies the soft-input mode and
                // the selected tint for that tab.
                Outer.ViewPager.SetCurrentItem(tab.Position, false);
                Outer.SetCorrectSoftInputMethod(Android.Core.Sources.Models.Tab.GetByPos(tab.Position));
                tab.SetIcon(Android.Core.Sources.Models.Tab.GetByPos(tab.Position).IconResId);
                tab.Icon.SetColorFilter(Mobile.Tools.Application.Current.Colors.PrimaryCorporate.ToAndroidColor(), PorterDuff.Mode.SrcIn);

                Outer.InitTapWordMechanism(null, 500);
                Android.Core.Sources.Utils.Utils.CheckForMemmoryPressure(0.5f);
            }

            public void OnTabUnselected(TabLayout.Tab tab)
            {
                tab.SetIcon(Android.Core.Sources.Models.Tab.GetByPos(tab.Position).IconResId);
                tab.Icon.SetColorFilter(Mobile.Tools.Colors.DeselectedHomeIcon.ToAndroidColor(), PorterDuff.Mode.SrcIn);

                if (mTabsToBeReset.Contains(tab.Position))
                {
                    Fragment fragment = Outer.mPagerAdapter.GetFragment(tab.Position);
                    try
                    {
                        if (fragment != null && fragment.IsAdded)
                        {
                            // A null name with Inclusive pops every entry on the child back stack.
                            // Failures are logged and recorded as breadcrumbs instead of
                            // propagating.
                            fragment.ChildFragmentManager.PopBackStackImmediate(null, (int)PopBackStackFlags.Inclusive);
                        }
                    }
                    catch (Exception e)
                    {
                        System.Console.WriteLine(e);
                        BreadcrumbsCollector.GetInstance().LeaveBreadcrumb(BreadcrumbsCollector.BreadcrumbAction.Error, e.Message);
                    }
                    if (fragment != null && fragment.View != null)
                    {
                        // Hides the keyboard the leaving home page may have opened.
                        Android.Core.Sources.Utils.Utils.HideKeyboard(fragment.View, false);
                    }
                }
                // Invalidating the options menu makes it rebuild for the newly selected page.
                Outer.InvalidateOptionsMenu();
            }
        }

    }
}
