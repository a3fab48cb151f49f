/*
 * Entry activity for launches, links and shared text. It initialises the shared app instance, then
 * either turns shared plain text into a dictionary search or asks for an app-invite link and
 * copies its discount, voucher and token parameters. The next screen is then chosen in priority
 * order: token relogin, a migration notice, the tutorial, registration, language selection, and
 * finally the resource download. Users who are neither signed in nor have a region first get a
 * region derived from billing product prices. Dialog flows are awaited through one shared
 * task-completion source that the button handlers complete.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.AppInvite;
using Android.Gms.Common;
using Android.Gms.Common.Apis;
using Android.OS;
using Android.Support.V7.App;
using Android.Widget;
using Android.Core.Sources.Base;
using Android.Core.Sources.Expansion;
using Android.Core.Sources.Screens.Home;
using Android.Core.Sources.Screens.Registration;
using Android.Core.Sources.Utils;
using Android.Core.Sources.Widgets;
using SolvoVia.Common;
using Mobile.Core.ViewModel.Downloads;
using Mobile.Core.ViewModel.Intro;
using Mobile.Intro;
using Mobile;
using Mobile.Tools;
using static Mobile.Tools.Localized;
using MobileBackend.UserData;
using Plugin.InAppBilling.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Java.Util;
using Android.Core.Sources.Tutorial;
using Mobile.Core.Tools.Extentions;
using Mobile.ViewModel;
using static Android.Core.Sources.Screens.MigrationFragment;

namespace Android.Core.Sources.Screens.Splash
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait, MainLauncher = true, Theme = "@style/SplashTheme", LaunchMode = LaunchMode.SingleInstance)]
    [IntentFilter(new[] { Android.Content.Intent.ActionView },
                  Categories = new[] { Android.Content.Intent.ActionView, Intent.CategoryDefault, Intent.CategoryBrowsable },
                  DataScheme = "http",
                  DataHost = "applinks-a.example")]
    [IntentFilter(new[] { Android.Content.Intent.ActionView },
                  Categories = new[] { Android.Content.Intent.ActionView, Intent.CategoryDefault, Intent.CategoryBrowsable },
                  DataScheme = "https",
                  DataHost = "applinks-a.example")]
    [IntentFilter(new[] { Android.Content.Intent.ActionView },
              Categories = new[] { Android.Content.Intent.ActionView, Intent.CategoryDefault, Intent.CategoryBrowsable },
              DataScheme = "https",
              DataHost = "deeplinks-a.example")]
    [IntentFilter(new[] { Android.Content.Intent.ActionView },
              Categories = new[] { Android.Content.Intent.ActionView, Intent.CategoryDefault, Intent.CategoryBrowsable },
              DataScheme = "https",
              DataHost = "deeplinks-b.example")]
    [IntentFilter(new[] { Android.Content.Intent.ActionView },
              Categories = new[] { Android.Content.Intent.ActionView, Intent.CategoryDefault, Intent.CategoryBrowsable },
              DataScheme = "https",
              DataHost = "deeplinks-c.example")]
    [IntentFilter(new[] { Android.Content.Intent.ActionView },
              Categories = new[] { Android.Content.Intent.ActionView, Intent.CategoryDefault, Intent.CategoryBrowsable },
              DataScheme = "http",
              DataHost = "applinks-b.example")]
    [IntentFilter(new[] { Android.Content.Intent.ActionView },
              Categories = new[] { Android.Content.Intent.ActionView, Intent.CategoryDefault, Intent.CategoryBrowsable },
              DataScheme = "https",
              DataHost = "applinks-b.example")]
    [IntentFilter(new[] { Android.Content.Intent.ActionSend},
        Categories = new[] { Android.Content.Intent.ActionView, Intent.CategoryDefault, Intent.CategoryBrowsable },
        DataMimeType = "text/plain")]
    [MetaData("android.support.PARENT_ACTIVITY",Value =".SplashScreenActivity")]
    public class SplashScreenActivity : NavigationActivity,
                                        GoogleApiClient.IOnConnectionFailedListener
    {
        // True while an initialisation error dialog is waiting for the user. The Retry button sets
        // it back to false, which releases the blocked error callback.
        private WaitableValue<bool> userWaitableValue = new WaitableValue<bool>(false);

        private Handler handler;
        private const String TAG = "SplashScreenActivity";

        // The dialog currently showing completes this from its button handlers. Each dialog flow
        // replaces it before showing, so only the most recent dialog can be awaited.
        private TaskCompletionSource<bool> complDialogTask;

        private Main MainApp
        {
            get
            {
                return Main.Instance;
            }
        }

        private InAppBillingController BillingController
        {
            get; set;
        }

        // Makes sure that only the first billing outcome, either the product list or an error,
        // moves navigation forward.
        private bool hasBillingResponse = false;

        private GoogleApiClient mGoogleApiClient;
        // Holds the sign-in, region, tutorial, registration and language state used to pick the
        // next screen. It is created in OnCreate.
        private StartUpViewModel StartUpViewModel;

        protected override async void OnCreate(Bundle bundle)
        {
            bundle = null; // don't continue to Android OS init.
            base.OnCreate(bundle);
            this.SetContentView(Resource.Layout.splash_screen);

            // The client is auto-managed, so it follows this activity's lifecycle. Connection
            // failures are reported to OnConnectionFailed.
            mGoogleApiClient = new GoogleApiClient.Builder(this).
                AddApi(Android.Gms.AppInvite.AppInviteClass.API)
                .EnableAutoManage(this, this)
                .Build();
            this.HideNavigationBar();
            BreadcrumbsCollector.GetInstance()
                .LeaveBreadcrumb(BreadcrumbsCollector.BreadcrumbAction.Activity_Created, TAG);
            SetContentView(Resource.Layout.splash_screen);
            handler = new Handler(MainLooper);
            StartUpViewModel = new StartUpViewModel();
            // Initialisation runs before the share and invite checks, because both of them test
            // Main.Instance.IsInitialized.
            await this.InitPlatformAndDownloadConfig();

            // A handled share has already started the main activity and finished this one, so the
            // invite lookup is skipped.
            if(await this.HandleShareIntentIfNeeded(Intent))
            {
                return;
            }

            bool deepLink = true;
            // The result callback handles any deep link first, then continues navigation.
            AppInviteClass.AppInviteApi.GetInvitation(mGoogleApiClient, this, deepLink).SetResultCallback(new ResultCallback<IAppInviteInvitationResult>(async result=>
   
            {
                Console.WriteLine(TAG, string.Format("getInvitation:onResult:{0}", result.Status));
                if (result.Status.IsSuccess)
                {
                    // Extract information from the intent
                    string deepLinkStr = AppInviteReferral.GetDeepLink(result.InvitationIntent);
                    await this.ProcessFirebaseURLString(deepLinkStr);
                }

                // Navigation continues from here only when initialisation succeeded.
                if(Main.Instance.IsInitialized)
                {
                    await ProceedNextAction();
                }
            }));
        }

        protected override async void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            // Because this activity is single-instance, a share that arrives while it is running
            // comes in here instead of through OnCreate.
            await this.HandleShareIntentIfNeeded(intent);
        }

        protected override void OnStop()
        {
            base.OnStop();
            BreadcrumbsCollector.GetInstance()
                .LeaveBreadcrumb(BreadcrumbsCollector.BreadcrumbAction.Activity_Stopped, TAG);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            BreadcrumbsCollector.GetInstance()
                .LeaveBreadcrumb(BreadcrumbsCollector.BreadcrumbAction.Activity_Destroyed, TAG);
            this.BillingController = null;
        }

        private async Task ProcessFirebaseURLString(string firebaseURL)
        {
            // Reads the link's query parameters. For a link ending in ?mode=a&code=b&user=c,
            // DiscountMode becomes "a", VoucherCode becomes "b" and "c" is stored as the login
            // token. Missing keys leave the earlier values in place.
            Dictionary<string, string> urlParams = firebaseURL.GetURLParams();
            if(urlParams.ContainsKey("mode"))
            {
                Main.Instance.DiscountMode = urlParams["mode"];
            }

            if(urlParams.ContainsKey("code"))
            {
                Main.Instance.VoucherCode = urlParams["code"];
            }

            if(urlParams.ContainsKey("user"))
            {
                FirebaseLoginManager.SetToken(urlParams["user"]);
            }

            // The discount is applied now only if the app is ready; otherwise the mode and code
            // just stay stored on Main.Instance.
            if(Main.Instance.IsInitialized)
            {
                await Main.Instance.SetDiscountIfNeeded();
            }
        }

        private async Task ProceedNextAction()
        {
            // A user with no sign-in and no known region first goes through the billing lookup,
            // which sets the region and then reaches StartNextActivityOrRelogin. Everyone else
            // goes straight on.
            if(!StartUpViewModel.IsSignedIn && !StartUpViewModel.HasCultureRegion)
            {
                InitBillingControllerAndGetCountryCode();
            }
            else
            {
                await StartNextActivityOrRelogin();
            }
        }

        private async Task StartNextActivityOrRelogin()
        {
            /*
             * Make sure the app is actually visible before showing any dialog or additional 
             * activity to user.
             */
            await ActivityLifecycleCallbacks.IsAppVisible();

            // A pending login token takes priority over normal navigation.
            if(StartUpViewModel.TokenLoginNeeded)
            {
                await LoginViaToken();
            }
            else
            {

                // The normal path passes false, so the resource download is not forced. Only the
                // token login path passes true.
                StartNextActivity(false);
            }
        }

        private void StartNextActivity(bool forceDownload)
        {

            UserMigrationViewModel viewModel = new UserMigrationViewModel();
            // When a migration notice is due, navigation pauses until the fragment is dismissed,
            // then resumes with the same forceDownload value.
            if (viewModel.showMigrationWindow)
            {
                MigrationFragment fragment = new MigrationFragment(viewModel);
                fragment.OnDismiss = () =>
                {
                    this.StartNextActivityImpl(forceDownload);
                };
                this.PresentFragment(fragment);
                return;
            }
            this.StartNextActivityImpl(forceDownload);
        }

        private void StartNextActivityImpl(bool forceDownload)
        {
            // Only the first matching branch runs.
            if (this.ShouldShowTutorial())
            {
                this.PresentTutorial();
            }
            else if (!StartUpViewModel.IsSignedIn && StartUpViewModel.IsRegistrationNeeded)
            {
                StartAct(typeof(RegistrationActivity));
            }
            else if (!StartUpViewModel.HasNativeLanguage)
            {
                this.PresentLanguageSelection();
            }
            else
            {
                this.DownloadResources(forceDownload);
            }
        }

        private bool ShouldShowTutorial()
        {
            // Returns true only when neither the local user default nor the view model records the
            // tutorial as shown. Both are then marked, so later calls return false.
            bool shouldShowTutorial = !UserDefaultsStorageHelper.GetBoolUserDefault(this, UserDefaultsStorageHelper.TUTORIAL_WAS_SHOWN) &&
                !StartUpViewModel.TutorialWasShown;
            UserDefaultsStorageHelper.SaveBoolUserDefault(this, UserDefaultsStorageHelper.TUTORIAL_WAS_SHOWN, true);
            StartUpViewModel.SetTutorialWasShown();
            return shouldShowTutorial;
        }

        private async Task InitPlatformAndDownloadConfig()
        {
            if(!Main.Instance.IsInitialized)
            {
                // OnInitError is passed as the error callback and runs the retry dialog.
                await Main.Instance.Initialize(this.OnInitError);
            }
        }

        private void PresentTutorial()
        {
            Intent intent = TutorialAct.GetIntent(false, Main.Instance.Context);

            // NewTask with ClearTask makes the target the only activity in a fresh task, and
            // Finish closes the splash.
            intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
            this.StartActivity(intent);
            this.Finish();
        }

        private void DownloadResources(bool forceDownload)
        {
            // Clears the pending-download flag before handing over to the download activity, which
            // receives forceDownload as an extra.
            FirebaseLoginManager.NeedsResourceDownloading = false;
            Android.Util.Log.Debug(TAG, "\t DownloadResources();");

            Intent intent = new Intent(this, typeof(Sources.Expansion.ExpansionDeliveryActivity));
            intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
            intent.PutExtra(ExpansionDeliveryActivity.EXTRA_FORCE_DOWNLOAD, forceDownload);
            this.StartActivity(intent);
            this.Finish();
        }

        private void PresentLanguageSelection()
        {

            StartAct(typeof(IntroActivity));
        }

        private void StartAct(Type activity)
        {
            // Runs on the main looper after a 1000 ms delay, then replaces the task with the given
            // activity and closes the splash.
            handler.PostDelayed(new Action(() =>
            {

                Intent intent = new Intent(this, activity);
                intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
                StartActivity(intent);
                Finish();
            }), 1000);
        }

        private async Task<bool> HandleShareIntentIfNeeded(Intent intent)
        {
            // Acts only on a send action whose type contains text/plain, and only once the app is
            // initialised. Any other intent returns false at once.
            if (Main.Instance.IsInitialized
                && (Android.Content.Intent.ActionSend.Equals(intent.Action)
                        && intent.Type.Contains("text/plain")))
            {
                this.complDialogTask = new TaskCompletionSource<bool>();
                if (!this.StartUpViewModel.IsSignedIn)
                {
                    // For a user who is not signed in, the OK button completes the task with
                    // false, and the method waits for it before returning false.
                    Android.App.AlertDialog signInDialog = Utils.Utils.CreateDialog(this, Common.Alert.Error, Autorization.Error.LoginToUseShareFeature, (o, a) => this.complDialogTask.SetResult(false), Common.Button.Ok);
                    this.RunOnUiThread(() =>
                    {
                        Utils.Utils.AdjustDialogStyleAndShow(signInDialog, this);
                    });
                    
                    await this.complDialogTask.Task;
                    return false;
                }

                DownloadsModel resourcesModel = new DownloadsModel();
                Android.App.AlertDialog resourceDialog = Utils.Utils.CreateDialog(this, Common.Alert.Error, Autorization.Error.DownloadResourcesToUseShareFeature, (o, a) => this.complDialogTask.SetResult(false), Common.Button.Ok);
                // A failed availability check and missing resources both show the same dialog, and
                // its OK button completes the awaited task.
                Action<Exception> onFailure = e =>
                {
                    Utils.Utils.AdjustDialogStyleAndShow(resourceDialog, this);
                };
                bool isResourcesAlreadyAvailable = await resourcesModel.isResourcesAlreadyAvailable(new Expansion.ExpansionDeliveryActivity.ResourcesVersionImpl(), onFailure);
                if(!isResourcesAlreadyAvailable)
                {
                    onFailure?.Invoke(new Exception());
                    await this.complDialogTask.Task;
                    return false;
                }

                // The shared text becomes the search query on the main activity's dictionary
                // screen.
                string phrase = intent.GetStringExtra(Intent.ExtraText);
                Intent mainIntent = new Intent(this, Main.Instance.MainActivityType);
                mainIntent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
                mainIntent.PutExtra(MainActivity.SHOW_DICTIONARY, true);
                mainIntent.PutExtra(MainActivity.SEARCH_QUERY, phrase);
                StartActivity(mainIntent);
                Finish();
                return true;
            }
            return false;
        }

        private async Task LoginViaToken()
        {
            // A signed-in user must confirm before the token login replaces the current account.
            // Anyone else is logged in with the token directly.
            if (this.StartUpViewModel.IsSignedIn)
            {
                await this.ShowReloginConfirmation();
            }

            else
            {
                await this.Login();
            }
        }

        // The returned task completes when either button is pressed. The dialog is not cancelable,
        // so pressing a button is the only way to close it.
        private Task ShowReloginConfirmation()
        {
            this.complDialogTask = new TaskCompletionSource<bool>();
            CustomFontDialog dialog = new CustomFontDialog(this);
            dialog.SetDialogTitle(Profile.ConfirmLogin);
            dialog.SetDialogMessage(FirebaseLoginManager.GetLogoutMessage());
            // The negative slot carries the continue action and the positive slot carries the
            // cancel action.
            dialog.SetNegativeButton(Mobile.Tools.Localized.Practice.Continue, async (a, b) => 
            {
                await this.OnReloginConfirmed();
            });
            dialog.SetPositiveButton(Common.Button.Cancel, (a, b) =>
            {
                this.OnReloginCancelled();
            });
            dialog.SetCancelable(false);
            dialog.SetCanceledOnTouchOutside(false);
            if(!this.IsFinishing && !this.IsDestroyed)
            {
                dialog.Show();
            }
            return this.complDialogTask.Task;
        }

        private void OnReloginCancelled()
        {
            FirebaseLoginManager.CancelTokenLogin();
            this.complDialogTask.SetResult(true);
            // While resources are being downloaded, the splash simply closes. Otherwise navigation
            // continues without forcing a download.
            if(Main.ResourceAreBeingDownloaded)
            {
                this.Finish();
            }
            else
            {
                this.StartNextActivity(false);
            }
        }

        private async Task OnReloginConfirmed()
        {
            // Completes the dialog task before any login work, which releases the awaiting caller.
            complDialogTask.SetResult(true);
            if(!Main.ResourceAreBeingDownloaded)
            {
                await Login();
            }
            else
            {
                /*
                 * This could happen only if app was closed during resource downloading.
                 */
                Main.ShouldReloginLater = true;
                this.Finish();
            }
        }

        private async Task Login()
        {
            // A non-null error means the token login failed, and its dialog is awaited before
            // moving on.
            Mobile.Tools.Error loginError = await Main.Instance.LoginViaToken();
            if(loginError != null)
            {
                await this.ShowReloginError(loginError);
            }
            // Navigation continues whether or not the login failed, with a forced resource
            // download.
            this.StartNextActivity(true);
        }

        private Task ShowReloginError(Mobile.Tools.Error error)
        {
            return Main.Instance.ShowErrorDialog(this, error);
        }

        public void OnConnectionFailed(ConnectionResult result)
        {
            Console.WriteLine(TAG, "onConnectionFailed:" + result?.ToString());
            Toast.MakeText(this, result.ToString(), ToastLength.Long).Show();
        }

        private void OnInitError(Exception exception)
        {
            // Marks a wait in progress before showing the dialog, so the Wait call below blocks.
            userWaitableValue.Update(currentValue => { return true; });
            this.RunOnUiThread(async () => 
            {
                bool fatalException;
                // Turns the exception into the message shown in the dialog.
                string message = JallatiaServerExceptionHandler.GetMessage(exception, out fatalException);

                Android.Support.V7.App.AlertDialog dialog = new Android.Support.V7.App.AlertDialog.Builder(this).SetTitle(FirstLaunch.Downloading.DownloadError).SetMessage(message)
                                                                     .SetPositiveButton(Common.Button.Retry, OnRetryClick)
                                                                     .SetNegativeButton(Common.Button.Exit, (sender, args) => { Android.OS.Process.KillProcess(Android.OS.Process.MyPid()); }).Create();
                dialog.SetCancelable(false);
                dialog.SetCanceledOnTouchOutside(false);
                /*
                 * Make sure the app is actually visible before showing error dialog.
                 */
                await ActivityLifecycleCallbacks.IsAppVisible();
                if(!this.IsFinishing && !this.IsDestroyed)
                {
                    dialog.Show();
                }
            });

            // Blocks the calling thread until Retry sets the value back to false. Since Exit kills
            // the process, this only returns after a Retry.
            userWaitableValue.EqualTo(false).Wait();
        }

        private void OnRetryClick(object sender, DialogClickEventArgs e)
        {
            userWaitableValue.Update(currentValue => { return false; });
        }

        private async Task InitBillingControllerAndGetCountryCode()
        {
            // Only the product list matters here, because its prices give the region. Errors and
            // products both end in CheckExceptionAndGoNext.
            this.BillingController = new InAppBillingController(this, this.OnProductPurchased, async s => await this.OnBillingError(s));

            await this.RequestAvailableProducts(async s => await this.OnAvailableProductsRetreived(s), async
                              s => await this.OnBillingError(s));
        }

        private async Task RequestAvailableProducts(Action<IList<InAppBillingProduct>> onAvailableProductsRetreived, Action<string> onBillingError)
        {
            // Wraps the success and error callbacks into one response action for the billing
            // controller.
            await this.BillingController.RequestAvailableProducts(new InAppBillingController.ResponseAction<IList<InAppBillingProduct>>(onAvailableProductsRetreived , onBillingError));
        }

        private async Task OnBillingError(string message)
        {
            await CheckExceptionAndGoNext();
        }

        private void OnProductPurchased(InAppBillingController.PurchaseResponse purchase)
        {


        }

        private async Task OnAvailableProductsRetreived(IList<InAppBillingProduct> products)
        {

            if (products != null && products.Count > 0)
            {
                // The first product's localized price is turned into a two-letter region code,
                // which is kept on Main and saved to the user profile. A null or empty list leaves
                // the region unset.
                Main.TwoLetterIsoRegionName = CurrencyUtil.GetFromCurrency(products.ElementAt(0).LocalizedPrice);

                UserProfile.SetCultureRegion(Main.TwoLetterIsoRegionName);
            }
            await CheckExceptionAndGoNext();
        }

        private async Task CheckExceptionAndGoNext()
        {
            if (!hasBillingResponse)
            {
                hasBillingResponse = true;
                // Continues only when no stored initialisation exception was found and handled.
                if (!MainApp.CheckAndHandleInitializationExceptionIfExist(this))
                {
                    /*
                     * Ok to show UI, no error.
                     */
                    await StartNextActivityOrRelogin();
                }
            }
        }

        private void StartNextActivity(Type activity)
        {
            // Same delayed launch as StartAct: after 1000 ms, the given activity replaces the task
            // and the splash finishes.
            handler.PostDelayed(new Action(() =>
            {

                Intent intent = new Intent(this, activity);
                intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
                StartActivity(intent);
                Finish();
            }), 1000);
        }
    }
}
