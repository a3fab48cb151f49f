/*
 * Runs the first-launch resource download screen before the main activity starts. OnCreate
 * initializes the app, builds the UI and calls CheckIfResourcesAvailable. That check goes straight
 * to OnDownloadFinished if resources are present, waits on a retry dialog when offline, and
 * otherwise checks free space and calls StartDownload. The download model then drives the screen
 * through callbacks for progress, start, post-download sync, finish and error, and each of them
 * marshals UI work onto the UI thread. OnDownloadError pauses the download thread on a shared
 * WaitableValue until the user retries or exits. OnDownloadFinished retries token login and then
 * replaces the task with the main activity.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using Android.Text;
using Android.Text.Style;
using SolvoVia.Common;
using Android.Core.Sources.Utils;
using Mobile.Core.ViewModel.Downloads;
using Mobile.Tools;
using Android.Support.V7.App;
using Android.Text.Format;
using Java.Util.Zip;

namespace Android.Core.Sources.Expansion
{
    [Activity(Icon = "@drawable/icon", ScreenOrientation = ScreenOrientation.Portrait, Theme = "@style/NoActionBarTheme")]
    public class ExpansionDeliveryActivity : InitializerActivity
    {
        /// <summary>
        /// Adapts the app version controller to ISolvoViaResourceVersion, so the download model
        /// reads and persists the local and server resource versions through the controller's saved
        /// values.
        /// </summary>
        public class ResourcesVersionImpl : ISolvoViaResourceVersion
        {
            // ReSharper disable once InconsistentNaming
            private readonly Main.AppVersionController vController = new Main.AppVersionController();

            public string Version
            {
                get { return vController.SavedAppVersion;  }
                set { vController.SaveCurrentVersion(value);  }
            }

            public string ServerVersion
            {
                get { return vController.SavedServerVersion; }
                set { vController.SaveCurrentServerVersion(value); }
            }
        }

        // UI Elements
        ProgressBar progressBar;
        FrameLayout logoProgressLayout;
        TextView statusText;
        TextView progressbarProgressText;
        TextView cancelButton;

        /// <summary>
        /// Intent extra key; when it is true, forceDownload skips the availability check and always
        /// downloads.
        /// </summary>
        public static String EXTRA_FORCE_DOWNLOAD = "extra_force_download";
        public static String ShowUserDialog = "ShowUserDialog";
        private View mRootView;

        private const string Tag = nameof(ExpansionDeliveryActivity);

        /// <summary>
        /// Shared pause flag between the UI and the download thread: true while an error is
        /// pending, and OnDownloadError blocks until it returns to false.
        /// </summary>
        private readonly WaitableValue<bool> userWaitableValue = new WaitableValue<bool>(false);
        private readonly DownloadsModel downloadModel = new DownloadsModel();
        private readonly ISolvoViaResourceVersion mResVersImpl = new ResourcesVersionImpl();
        private bool resAvailable;

        private Android.App.AlertDialog cancelDialog;
        private Android.Support.V7.App.AlertDialog errorDialog;

        private void InitializeControls()
        {
            SetContentView(Resource.Layout.expansion_delivery_ui);
            // This logo layout view is what GetRootViewGroup hands back to the base class, cast to
            // ViewGroup.
            mRootView = FindViewById(Resource.Id.logo_layout);


            logoProgressLayout = FindViewById<FrameLayout>(Resource.Id.logo_progressbar_layout);
            statusText = FindViewById<TextView>(Resource.Id.status_text);
            progressbarProgressText = FindViewById<TextView>(Resource.Id.progressbar_progress_text);
            FontsUtil.applyCustomFont(statusText, FontsUtil.BaufraMedium);
            FontsUtil.applyCustomFont(progressbarProgressText, FontsUtil.BaufraMedium);
            
            InitCancelButton();
        }

        private void UpdateStatusText(string text)
        {
            RunOnUiThread(() =>
            {
                statusText.Text = text;
            });
        }


        private void InitProgressBar(bool downloading)
        {
            // The bar is built in code only once and replaces whatever logoProgressLayout held;
            // later calls just switch its mode and the status text.
            if (progressBar == null)
            {
                progressBar = new ProgressBar(this, null, Android.Resource.Attribute.ProgressBarStyleHorizontal);
                var p = new FrameLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent, GravityFlags.CenterHorizontal);
                progressBar.LayoutParameters = p;
                var color = Resources.GetColor(Resource.Color.download_primary_color);
                progressBar.IndeterminateDrawable.SetColorFilter(color, PorterDuff.Mode.SrcIn);
                progressBar.ProgressDrawable.SetColorFilter(color, PorterDuff.Mode.SrcIn);

                logoProgressLayout.RemoveAllViews();
                logoProgressLayout.AddView(progressBar);

                logoProgressLayout.RequestLayout();
            }

            // In download mode the bar becomes determinate and the cancel button appears;
            // otherwise it spins indeterminately under the app-starting text.
            if (downloading)
            {
                statusText.Text = "";
                progressBar.Indeterminate = false;
                UpdateStatusText(Localized.FirstLaunch.Downloading.DownloadingDictionary);
                cancelButton.Visibility = ViewStates.Visible;
            }
            else
            {
                UpdateStatusText(Mobile.Tools.Localized.FirstLaunch.Downloading.AppStarting);
                progressBar.Indeterminate = true;
            }
        }

        private void InitCancelButton()
        {
            cancelButton = FindViewById<TextView>(Resource.Id.cancel_butt);
            cancelButton.Text = Localized.Common.Button.Cancel.ToUpper();
            FontsUtil.applyCustomFont(cancelButton, FontsUtil.BaufraDemibold);
            cancelButton.Click += (sender, args) => { HandleCancel(); };
        }

        protected override ViewGroup GetRootViewGroup(Android.Support.V4.App.Fragment currFrg = null)
        {
            return (ViewGroup) mRootView;
        }

        protected override int GetContainerForDictionaryId()
        {
            return Resource.Id.root;
        }

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            // The base class always receives null instead of the saved bundle, so a recreated
            // activity starts its flow from scratch.
            savedInstanceState = null;
            base.OnCreate(savedInstanceState);
            // Initialization must complete before the controls are built and the resource check
            // runs.
            await Main.InitializeIfNeeded();
            InitializeControls();
            InitProgressBar(false);
            BreadcrumbsCollector.GetInstance().LeaveBreadcrumb(BreadcrumbsCollector.BreadcrumbAction.Activity_Created, Tag);
            // Runs without being awaited; its result arrives through the download callbacks and UI
            // updates.
            CheckIfResourcesAvailable().NoAwait();
        }

        private async Task CheckIfResourcesAvailable()
        {
            // A forced download treats resources as unavailable without asking the model.
            var available = !forceDownload;
            if (available)
            {
                available = await downloadModel.isResourcesAlreadyAvailable(mResVersImpl, OnDownloadError);
            }
            resAvailable = available;

            // When offline and a download is needed, a retry dialog is shown, and its action
            // re-runs this whole check.
            if (!resAvailable && !Utils.Utils.HasNetworkConnection(this))
            {
                Utils.Utils.RetryNoConnection(this, () =>
                {
                    CheckIfResourcesAvailable().NoAwait();
                });
                return;
            }

            if (!resAvailable)
            {
                await CalculateSpaceAvailableAndDownload();
            }
            else
            {
                await OnDownloadFinished();
            }
        }

        private async Task CalculateSpaceAvailableAndDownload()
        {
            UpdateStatusText(Mobile.Tools.Localized.FirstLaunch.Downloading.AppStarting);
            // Runs on a thread-pool thread, so StartDownload and HandleNotEnoughSpace are called
            // off the UI thread.
            await Task.Run(async () =>
            {
                long spaceAvailable = Utils.Utils.FreeSpaceAvailable();
                // This is the shortfall, not the total. For example, a 500 MB resource set with
                // 300 MB free gives 200 MB, which is positive, so the not-enough-space handler is
                // called with 200 MB; with 600 MB free it gives -100 MB and the download starts.
                long spaceNeeded = await downloadModel.GetResourcesSize(OnDownloadError) - spaceAvailable;
                if (spaceNeeded > 0)
                {
                    Utils.Utils.HandleNotEnoughSpace(this, spaceNeeded, true);
                }
                else
                {
                    StartDownload();
                }

                
            });
        }

        public bool forceDownload => Intent.GetBooleanExtra(EXTRA_FORCE_DOWNLOAD, false);

        private Main MainApp => Main.Instance;

        /// <summary>
        /// Back never leaves directly; it opens the same cancel confirmation as the cancel button.
        /// </summary>
        public override void OnBackPressed()
        {
            HandleCancel();
        }

        private void StartDownload()
        {
            // Raised for the duration of the download and cleared at the start of
            // OnDownloadFinished.
            Main.ResourceAreBeingDownloaded = true;
            // Callback order as wired here: progress updates, start, finish, post-download sync,
            // error; finish and error are also used by the check and size calls above.
            downloadModel.StartDownload(UpdateDownloadProgress, () => OnDownloadStarted(), async () => await OnDownloadFinished(), OnPostDownloadStarted, OnDownloadError);
        }

        private void UpdateDownloadProgress()
        {
            RunOnUiThread(() =>
            {
                UpdateStatusText(Localized.FirstLaunch.Downloading.DownloadingDictionary);
                progressBar.Indeterminate = false;
                progressBar.Max = 100;
                // CurrentProgress is used as a fraction, so 0.456 becomes 45 on the 0–100 scale;
                // the cast truncates.
                progressBar.Progress = (int) (downloadModel.CurrentProgress * 100);
                // Bytes are shown in megabytes to two decimals; for example, 5,242,880 of
                // 10,485,760 bytes reads "5.00 Mb / 10.00 Mb".
                string progress = $@"{Math.Round(downloadModel.DownloadedSize / 1024.0 / 1024.0, 2):f2} Mb / {Math.Round(downloadModel.TotalSize / 1024.0 / 1024.0, 2):f2} Mb";
                SpannableString progressText = new SpannableString(progress);
                // Only the text before the slash (the downloaded amount) is colored; in "5.00 Mb /
                // 10.00 Mb" the slash is at index 8, so characters 0–7 get the span.
                int start = progress.IndexOf("/", StringComparison.Ordinal);
                progressText.SetSpan(new ForegroundColorSpan(Resources.GetColor(Resource.Color.download_primary_color)), 0, start, SpanTypes.InclusiveInclusive);
                progressbarProgressText.TextFormatted = progressText;
            });
        }

        private void OnDownloadStarted()
        {
            RunOnUiThread(() =>
            {
                InitProgressBar(true);
            });
        }

        /// <summary>
        /// After the files arrive the screen switches to an indeterminate sync state, and
        /// cancelling is no longer offered.
        /// </summary>
        private void OnPostDownloadStarted()
        {
            RunOnUiThread(() =>
            {
                progressBar.Indeterminate = true;
                progressbarProgressText.Text = "";
                cancelButton.Visibility = ViewStates.Invisible;
                UpdateStatusText(Localized.FirstLaunch.Downloading.SyncronizingUserData);
            });
        }

        private async Task OnDownloadFinished()
        {
            Main.ResourceAreBeingDownloaded = false;
            // Waits until the app is in the foreground, so the next activity is not launched while
            // hidden; then it bails out if this activity has gone away meanwhile.
            await ActivityLifecycleCallbacks.IsAppVisible();
            if (IsFinishing || IsDestroyed)
            {
                return;
            }
            Mobile.Tools.Error error = await Main.Instance.RetryLoginViaToken();
            RunOnUiThread(async () =>
            {
                // A login error is shown to the user, but the flow still goes on to the main
                // activity afterwards.
                if (error != null)
                {
                    await Main.Instance.ShowErrorDialog(this, error);
                }
                cancelButton.Visibility = ViewStates.Invisible;
                UpdateStatusText(Localized.FirstLaunch.Downloading.AppStarting);
                PresentMainActivity();
            });
        }

        private void PresentMainActivity()
        {
            Intent mainIntent = new Intent(this, Main.Instance.MainActivityType);
            // ClearTask with NewTask replaces the whole task, so back from the main activity
            // cannot return to this screen.
            mainIntent.SetFlags(ActivityFlags.ClearTask | ActivityFlags.NewTask);
            StartActivity(mainIntent);
            Finish();
        }
        private void OnDownloadError(Exception ex)
        {
            // Pauses first, so the wait at the end blocks until something sets the flag back to
            // false.
            SetPause(true);
            RunOnUiThread(async () =>
            {
                cancelButton.Visibility = ViewStates.Invisible;
                UpdateStatusText(Localized.FirstLaunch.Downloading.DownloadError);
                bool isError;
                string message = SolvoVia.Common.JallatiaServerExceptionHandler.GetMessage(ex, out isError);
                // The dialog is shown only when offline; with a connection the pause is lifted
                // right away and the download thread continues.
                if (!Utils.Utils.HasNetworkConnection(this))
                {
                    errorDialog = new Android.Support.V7.App.AlertDialog.Builder(this)
                        .SetTitle(Localized.FirstLaunch.Downloading.DownloadError)
                        .SetMessage(message)
                        .SetPositiveButton(Localized.Common.Button.Retry, (sender, args) =>
                        {
                            SetPause(false);
                        })
                        .SetNegativeButton(Localized.Common.Button.Exit, (sender, args) =>
                        {
                            // Exit ends the whole process instead of finishing the activity.
                            Process.KillProcess(Process.MyPid());
                        }).Create();

                    errorDialog.SetCancelable(false);
                    errorDialog.SetCanceledOnTouchOutside(false);
                    await ActivityLifecycleCallbacks.IsAppVisible();
                    if (IsFinishing || IsDestroyed)
                    {
                        return;
                    }
                    ((Dialog)errorDialog).Show();
                }
                else
                {
                    SetPause(false);
                }
            });
            // Blocks the calling thread until the flag is false again, through Retry or the
            // connected branch; the UI work above is posted, so it runs independently of this
            // wait.
            userWaitableValue.EqualTo(false).Wait();
        }

        /// <summary>
        /// Dismisses either open dialog before changing the flag, so resuming never leaves a stale
        /// error or cancel dialog on screen.
        /// </summary>
        private void SetPause(bool value)
        {
            errorDialog?.Dismiss();
            cancelDialog?.Dismiss();
            userWaitableValue.Update(currentValue => value);
        }

        private void HandleCancel()
        {
            RunOnUiThread(() =>
            {
                // The positive "Continue" button just closes the dialog; only the second "Exit"
                // button finishes the activity.
                cancelDialog = Utils.Utils.CreateDialog(this, Localized.FirstLaunch.Downloading.CancelQuestion, Localized.FirstLaunch.Downloading.CancelWarning,
                    (sender, args) =>
                    {
                        (sender as Android.App.AlertDialog)?.Dismiss();
                    }, Localized.FirstLaunch.Downloading.Continue.ToUpper());
                cancelDialog.SetButton2(Localized.FirstLaunch.Downloading.Exit.ToUpper(), (sender, args) => { Finish(); });
                Utils.Utils.AdjustDialogStyleAndShow(cancelDialog, this);
            });
        }
    }
}
