/*
 * Lets the user pick languages during registration and then runs sign-up. OnCreate starts loading
 * languages into the LanguagesViewModel taken from the SignupViewModel. OnCreateView builds the
 * next button and a list backed by LanguagesAdapter, and each row tap selects a language and
 * refreshes both. The next button stays disabled until more than one language is selected. Tapping
 * it shows ThankFrg and awaits SignUp. On success it logs events and starts resource download on
 * the UI thread; any failure pops back to this screen and reports the error.
 */
using System;
using System.Threading.Tasks;

using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Text.Style;
using Android.Util;
using Android.Views;
using Android.Widget;

using SolvoVia.Common;

using Mobile.Core.Model;
using Mobile.Core.ViewMode.Intro;
using Mobile.Core.ViewModel.Dictionary;
using Mobile.Core.Tools;
using Mobile.Core.ViewModel;
using Mobile.Settings;
using Mobile.Tools;

using Android.Core.Sources.Screens.Dictionary;
using Android.Core.Sources.Utils;
using Android.Core.Sources.Utils.Extension;
using Static = Android.Core.Sources.Utils.FontsUtil;

namespace Android.Core.Sources.Screens.Registration
{
    public class ChooseLangFrg : RegistrationFrgBase
    {
        readonly LanguagesViewModel langViewModel;
        readonly SignupViewModel signUpViewModel;

        ListView mListView;
        LanguagesAdapter mAdapter;

        TextView NextStepButt;

        /// <summary>
        /// Leaves both view models unset, so OnCreate and the list code need the constructor that
        /// takes a SignupViewModel.
        /// </summary>
        public ChooseLangFrg() { }

        /// <summary>
        /// Keeps the sign-up model for NextStep, and the language view model it exposes for the
        /// list and the button state.
        /// </summary>
        public ChooseLangFrg(SignupViewModel model)
        {
            signUpViewModel = model;
            langViewModel = model.LangViewModel;
        }

        /// <summary>
        /// async void lets the fetch run after OnCreate returns, so the view can be built before
        /// languages arrive; exceptions from the fetch are shown in a dialog.
        /// </summary>
        public override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            try
            {
                await langViewModel.FetchAsync();
            }
            catch (Exception error)
            {
                global::Android.Core.Sources.Utils.Utils.ShowExceptionHandledDlg (error, mActivity);
            }
        }

        public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var root = inflater.Inflate(Resource.Layout.create_acc_chose_lang, container, false);

            RegistrationProgressHelper.SetRegistrationProgressStep(root, 2);

            // Buttons are set up before the list because EnableNextButton needs NextStepButt, and
            // the list's click handler calls it.
            InitButtons(root);
            InitLangList(root);

            root.FindViewById<ImageButton>(Resource.Id.close_button).Click += (s, e) => Activity.OnBackPressed();

            return root;
        }

        void InitLangList(View root)
        {
            mListView = root.FindViewById<ListView>(Resource.Id.lang_list);

            mAdapter = new LanguagesAdapter(base.Activity, langViewModel);
            mListView.Adapter = mAdapter;
            var count = mListView.Count;

            // Each tap maps the tapped row back to its flat list position and selects that
            // language's model. It then updates the next button and redraws every row so the
            // selection state shows.
            mListView.ItemClick += async (object sender, AdapterView.ItemClickEventArgs e) => 
            {
                var row = e.View as LanguageRowView;
                IndexPath indexPath = IndexPath.CreateFlat(mListView.GetPositionForView(row));
                LanguageViewModel vm = langViewModel.GetViewModel(indexPath);
                await langViewModel.Select(vm.Model);
                EnableNextButton();
                mAdapter.NotifyDataSetChanged();
            };
        }

        void InitButtons (View root)
        {
            NextStepButt = root.FindViewById<TextView>(Resource.Id.acc_next_step);
            NextStepButt.Text = Localized.Autorization.SignUp.Finish;
            NextStepButt.AddBrandingRoundedFillStyle();
            FontsUtil.applyCustomFont(NextStepButt, FontsUtil.BaufraDemibold);

            NextStepButt.Click += (a, b) => NextStep();

            // Sets the initial state from what is already selected, replacing the enabled style
            // applied above when fewer than two languages are selected.
            EnableNextButton();
        }

        /// <summary>
        /// Declared async void, so the try/catch below is the only place errors from sign-up are
        /// handled.
        /// </summary>
        async void NextStep()
        {
            // With exactly one language selected, and the activity still alive to host a dialog,
            // the user is asked for another language instead of signing up.
            if (langViewModel.SelectedCount == 1 
                && !Activity.IsFinishing && !Activity.IsDestroyed)
            {
                new AskForLanguageDialog(Activity).Show();
                return;
            }

            // The thank-you screen is shown before sign-up completes, so the user waits on it
            // while the request runs; a failed sign-up goes back from it to the languages.
            mActivity.ShowFragment(new ThankFrg(signUpViewModel));
            
            Log.Debug ("ThankFrg", "## Registering RegViewModel:");
            try
            {
                var error = await signUpViewModel.SignUp();
                // A returned error and a thrown exception are handled alike: both pop back and
                // report. The returned error is shown as a toast with its message; an exception
                // goes through the exception dialog.
                if (error != null)
                {
                    mActivity.SupportFragmentManager.PopBackStack();
                    Toast.MakeText (mActivity, error.Message, ToastLength.Long).Show();
                }
                else
                {
                    // log the Registration event
                    FirebaseEventLogger.LogEvent (FirebaseEventsLoggingHelper.FirebaseEvent.RegisterIn);
                    FirebaseEventLogger.LogEvent (FirebaseEventsLoggingHelper.FirebaseEvent.TUTORIAL_START);

                    // The continuation may run off the UI thread after the one-second delay, so
                    // the UI work is posted back with RunOnUiThread.
                    await Task.Delay (1000).ContinueWith(_ =>
                    {
                        mActivity.RunOnUiThread (()=>
                        {
                            Main.Instance.ShowWelcomeScreen = Mobile.Tools.Preferences.IsChatEnabled();
                            mActivity.DownloadResources();
                        });
                    });
                }
            }
            catch (Exception error)
            {
                mActivity.SupportFragmentManager.PopBackStack();
                global::Android.Core.Sources.Utils.Utils.ShowExceptionHandledDlg (error, mActivity);
            }
        }

        void EnableNextButton()
        {
            // Enabled only with more than one language selected: one selection leaves it disabled,
            // while two or more enable it. The style is swapped to match.
            NextStepButt.Enabled = (langViewModel.SelectedModels.Count > 1);
            if (NextStepButt.Enabled)
            {
                NextStepButt.AddBrandingRoundedFillStyle();
            }
            else
            {
                NextStepButt.AddBrandingRoundedFillDisabledStyle();
            }
        }
    }
}
