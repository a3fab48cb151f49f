/*
 * Base for home screens that holds a HomeViewModel, a start-practice button with a due-cards badge
 * and a broadcast receiver for activation changes. OnStart rebuilds the model, has the subclass
 * fill its books adapter, then registers the receiver. OnStop unregisters the receiver and
 * dismisses any progress dialog that is showing. A practice tap refetches the model and starts
 * practice when allowed. Otherwise it hands off to the model's auto-activation, passing callbacks
 * that show the unit activation dialog or an empty state. The button fields stay null until
 * SetupViewCreated runs, and every button update checks for that.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using SolvoVia.Common;
using Android.Support.V4.App;
using Android.Runtime;
using Android.Core.Sources.Base;
using Android.Core.Sources.Screens.Dictionary;
using Android.Core.Sources.Utils;
using Android.Core.Sources.Utils.Extension;
using Android.Core.Sources.Widgets;
using Mobile.Core;
using Mobile.Core.ViewModel.Home;
using MobileBackend.UserData;
using Exception = System.Exception;

namespace Android.Core.Sources.Screens
{
    public abstract class HomeFrgBase : FragmentDisp
    {
        /// <summary>
        /// Reacts only to the activation-changed action, and the casts route the refresh to
        /// whichever concrete screen owns the receiver; other fragment types ignore it.
        /// </summary>
        public class ActivationChangeReceiver : BroadcastReceiver
        {
            private readonly Fragment Outer;

            public ActivationChangeReceiver(Fragment outer)
            {
                Outer = outer;
            }

            public override void OnReceive(Context context, Intent intent)
            {
                if (intent.Action == ACTIVATION_CHANGED_TAG)
                {
                    (Outer as HomeFrg)?.InitHomeScreenModel();
                    (Outer as DictWordsListFrg)?.SetPendingReset(true);
                    (Outer as SensesListFragment)?.RefreshSensesList();
                }
            }
        }

        protected class OnSearchClick : Java.Lang.Object, View.IOnClickListener
        {
            MainActivity mActivity;

            public OnSearchClick(MainActivity c)
            {
                mActivity = c;
            }

            public void OnClick(View v)
            {
                // Each tap asks the main activity to open the dictionary through its pager.
                mActivity.ShowDictionaryViaPager(true, "");
            }
        }

        /// <summary>
        /// Action string for the broadcast that OnStart registers the receiver for.
        /// </summary>
        public static string ACTIVATION_CHANGED_TAG = "ACTIVATION_CHANGED_TAG";
        public static string LANGUAGE_CHANGED_TAG = "LANGUAGE_CHANGED_TAG";

        private ProgressDialogFrg progress;
        protected HomeViewModel mModel;
        ActivationChangeReceiver mReceiver;
        /// <summary>
        /// True between OnStart and OnStop; it is checked again after OnStart's awaits.
        /// </summary>
        private bool mStarted;
        /// <summary>
        /// Set true in OnStart and false in OnStop.
        /// </summary>
        protected bool canShowTooltip;
        protected Button mPracticeButton;
        protected TextView mPracticeButtonBage;
        private Action ShowUnitList;

        protected abstract void UpdateDashboardUI();
        protected abstract Task InitBooksAdapter(bool isForMobileSync = false);

        protected abstract void InitSearchView(View root);

        public HomeFrgBase()
        {
        }

        public override bool UserVisibleHint
        {
            set
            {
                base.UserVisibleHint = value;

                if (value)
                {
                    //may be created but not displayed (OnStart() isn't called for invisible fragments)
                    if (mPracticeButton != null)
                    {
                        // A non-null button means the views have been set up, so the model and
                        // badge can be refreshed.
                        InitHomeScreenModel();
                    }

                    // The shown and hidden notices go through AsyncExecutionWrapper, and the
                    // null-conditional skips them when the fragment has no MainActivity.
                    Utils.AsyncExecutionWrapper.Execute(() => { MainActivityInstance?.SendOnShown(); });
                }
                else
                {
                    Utils.AsyncExecutionWrapper.Execute(() => { MainActivityInstance?.SendOnHidden(); });
                }
            }
        }

        protected virtual MainActivity MainActivityInstance => Activity as MainActivity;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The instance survives configuration changes, so fields such as mModel and mReceiver
            // persist.
            RetainInstance = true;
            HasOptionsMenu = true;

            // One receiver per OnCreate, registered and unregistered on each start and stop.
            mReceiver = new ActivationChangeReceiver(this);
        }

        protected async Task RefreshAction()
        {
            if (!Utils.Utils.IsActivityDestroyed(MainActivityInstance))
            {
                // Passes true for the isForMobileSync parameter, and skips the reload once the
                // activity is destroyed.
                await InitBooksAdapter(true);
            }
        }

        public override async void OnStart()
        {
            base.OnStart();

            canShowTooltip = true;
            mStarted = true;
            // The model is fetched before the books adapter is filled.
            await InitHomeScreenModel();
            await InitBooksAdapter();
            // OnStop may run during the awaits above; re-checking mStarted keeps a stopped
            // fragment from registering the receiver.
            if (mStarted && Activity != null)
            {
                Activity.RegisterReceiver(mReceiver, new IntentFilter(ACTIVATION_CHANGED_TAG));
            }
        }

        public override void OnStop()
        {
            base.OnStop();

            canShowTooltip = false;
            mStarted = false;
            Activity.UnregisterReceiverSafe(mReceiver);
            // Dismisses only a dialog that is attached, and allows state loss so it also works
            // after the instance state is saved.
            if (progress != null && progress.IsAdded)
            {
                progress.DismissAllowingStateLoss();
            }
        }

        async Task InitHomeScreenModel()
        {
            // A fresh model replaces the old one on every call and is fetched before DueCardsCount
            // is read.
            mModel = new HomeViewModel();
            await mModel.FetchAsync();

            if (mPracticeButton != null)
            {
                mPracticeButton.Text = Mobile.Core.Tools.CommonResources.ButtonText.StartPractice;
                mPracticeButtonBage.Visibility = ViewStates.Visible;
                // With 0 due cards the badge shows "+", and with 7 it shows "7".
                mPracticeButtonBage.Text = mModel.DueCardsCount == 0 ? "+" : mModel.DueCardsCount.ToString();
            }

            // Runs whether or not the practice button exists.
            UpdateDashboardUI();
        }

        protected void SetupViewCreated(View rootView)
        {
            // The button is optional in the layout; the badge is looked up only when the button is
            // found, so code that checks the button also relies on the badge.
            mPracticeButton = rootView.FindViewById<Button>(Resource.Id.start_practice);

            if (mPracticeButton != null)
            {
                mPracticeButton.Text = Mobile.Core.Tools.CommonResources.ButtonText.StartPractice;
                mPracticeButtonBage = rootView.FindViewById<TextView>(Resource.Id.start_practice_bage);
                mPracticeButtonBage.applyCustomFont(FontsUtil.BaufraRegular);
                mPracticeButton.Click += OnPracticeClick;
                TapWordController.MarkAsTapIgnored(mPracticeButton);
            }

            InitSearchView(rootView);
        }

        void StartPractice()
        {
            if (MainActivityInstance == null)
            {
                return;
            }

            // Without a network connection the practice screen is not opened and a snackbar is
            // shown on this fragment's view.
            if (!Utils.Utils.HasNetworkConnection(MainActivityInstance))
            {
                Snackbar.Make(View, Mobile.Core.Tools.CommonResources.Message.CantConnect, Snackbar.LengthLong).Show();
                return;
            }

            MainActivityInstance.StartPracticeActivity();
        }

        protected void ShowUnitActivationDialog(Unit unit, string bookName)
        {
            var dialog = new CustomFontDialog(Activity);
            dialog.SetDialogTitle(mModel.ActivateUnitDialogTitle);
            dialog.SetDialogMessage(mModel.ActivateUnitDialogMessage(unit.title, bookName));
            // The "Yes" label sits on the negative button and runs activation; the "No" label on
            // the positive button does nothing.
            dialog.SetNegativeButton(Mobile.Tools.Localized.Common.Button.Yes.ToUpper(),
                (a, b) => { ActivateUnitAndStartPractice(unit); });
            dialog.SetPositiveButton(Mobile.Tools.Localized.Common.Button.No.ToUpper(), (a, b) => { });

            // The dialog is shown only while the activity is neither finishing nor destroyed.
            if (!Activity.IsFinishing && !Activity.IsDestroyed)
            {
                dialog.Show();
            }
        }

        protected void ShowNothingToActivateDialog()
        {
            // The toast is posted to the UI thread, and nothing happens when the fragment is
            // detached.
            Activity?.RunOnUiThread(() =>
            {
                Toast.MakeText(Activity, mModel.NothingToActivateMessage, ToastLength.Short).Show();
            });
        }

        async void ActivateUnitAndStartPractice(Unit unit)
        {
            // The button stays disabled while the unit activates, which blocks repeated taps. It
            // is re-enabled after practice is started or activation fails.
            if (mPracticeButton != null) mPracticeButton.Enabled = false;

            try
            {
                // Practice starts only after activation completes; any exception is logged and
                // practice is not started.
                await unit.Activate();

                StartPractice();
            }
            catch (Exception e)
            {
                Log.Error("HomeFrgBase", e.ToString());
            }
            finally
            {
                if (mPracticeButton != null) mPracticeButton.Enabled = true;
            }
        }

        protected async void OnPracticeClick(object sender, EventArgs args)
        {
            // During an old trial whose first validation has not finished, the tap only shows a
            // toast.
            if (MainActivityInstance.IsOldTrial && !MainActivityInstance.IsFirstValidationComplete)
            {
                Toast.MakeText(MainActivityInstance, Mobile.Tools.Localized.Profile.Subscription.SubscriptionValidationInProgress, ToastLength.Short).Show();
                return;
            }

            // Refetching makes CanPractice reflect the current state rather than the one from
            // OnStart.
            await mModel.FetchAsync();

            if (mModel.CanPractice)
            {
                StartPractice();
                return;
            }

            // No unit-list callback and no preferred subject; isUnit false makes the dictionary
            // page the empty state.
            ProceedAutoActivation(null, null, false);
        }

        protected async void ProceedAutoActivation(Action showUnitList,
            MobileBackend.ExerciseContent.Subject preferredSubject,
            bool isUnit)
        {
            ShowUnitList = showUnitList;
            // A unit request that finds nothing shows a toast, while any other request opens the
            // dictionary page.
            Action showEmptyState = isUnit 
                ? (Action) ShowNothingToActivateDialog
                : ShowDictionaryPage;
            // The model decides which callback to invoke: the unit list, the activation dialog or
            // the empty state.
            await mModel.ProceedAutoActivation(showUnitList, ShowUnitActivationDialog, showEmptyState,
                preferredSubject);
        }

        protected void ReplaceFragment(Fragment fragment)
        {
            // The fragment is pushed through NavigationActivity.
            NavigationActivity.PushFragment(fragment);
        }


        protected void ShowDictionaryPage()
        {
            ReplaceFragment(new DictWordsListFrg());
        }
    }
}
