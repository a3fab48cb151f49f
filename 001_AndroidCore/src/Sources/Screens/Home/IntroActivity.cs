/*
 * Runs the portrait onboarding screen where the user picks languages. OnCreate discards saved
 * state, initializes the app, fetches the language list and binds it to a ListView through
 * LanguagesAdapter. Each tap selects that language in the view model, redraws the rows and
 * re-checks the OK button. OK saves the user data and logs an event on success or shows a toast on
 * error. Whether saving succeeds, returns an error or throws, it then starts
 * ExpansionDeliveryActivity with a forced download and finishes this activity. EditorListener
 * sends the keyboard Done action to the same OK handler.
 */
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using Android.Content;
using Android.Views.InputMethods;
using Android.App.Backup;
using Android.Core.Sources.Expansion;
using Android.Core.Sources.Utils;
using Android.Runtime;
using Android.Support.Design.Widget;
using Mobile.Core.Tools;
using Mobile.Core.ViewMode.Intro;
using MobileBackend.UserData;
using Settings_LanguageViewModel = Mobile.Settings.LanguageViewModel;
using Android.Core.Sources.Screens.Dictionary;
using Localized = Mobile.Tools.Localized;
using Mobile.Intro;
using Mobile.Tools;

namespace Android.Core.Sources.Screens.Home
{
	using Utils = Android.Core.Sources.Utils.Utils;

#pragma warning disable 618
	[Activity(Theme = "@style/MainActTheme", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
	public class IntroActivity : InitializerActivity
	{
	    ListView mListView = null;
        LanguagesAdapter mAdapter;
        UserProfile mProfile;
        View mRootView;
	    private Button okButtom;

	    private IntroLanguageSelectionViewModel viewModel;

        /// <summary>
        /// OnCreate is async void, so the activity finishes creating at the first await while
        /// viewModel, mListView and okButtom are still unset; they are filled in only after
        /// initialization and the fetch complete.
        /// </summary>
        protected override async void OnCreate(Bundle savedInstanceState)
        {
	        savedInstanceState = null; // never resotre state. If something went worng and app restarted - show first screen
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.intro_dialog);

	        HideNavigationBar();

	        // Awaited first so that the view model and UserProfile.Retrieve run only after app
	        // initialization.
	        await Main.InitializeIfNeeded();

            viewModel = new IntroLanguageSelectionViewModel();

            mProfile = UserProfile.Retrieve();

            // The list is fetched before the adapter is built, so the adapter starts with the
            // loaded languages.
            await viewModel.LanguagesViewModel.FetchAsync();

            mRootView = FindViewById(Resource.Id.content);

	        FindViewById<TextView>(Resource.Id.myLanguageLabel).Text = Localized.Profile.SelectYourLanguage;

            mListView = FindViewById<ListView>(Resource.Id.lang_list);

	        okButtom = FindViewById<Button>(Resource.Id.button_ok);
	        okButtom.Text = Localized.Common.Button.Ok;
	        okButtom.Click += ButtonOK_Click;
	        // Evaluated once the fetch is done, so languages that are already selected can enable
	        // the button at once.
	        SetNextButtonEnabled();

            mAdapter = new LanguagesAdapter(this, viewModel.LanguagesViewModel);
            mListView.Adapter = mAdapter;
            mListView.ItemClick += async (object sender, AdapterView.ItemClickEventArgs e) =>
            {
                LanguageRowView selectedRowView = e.View as LanguageRowView;

                // The tapped row's list position becomes a flat index path, which is used to look
                // up that row's view model.
                var indexPath = Mobile.Core.Tools.IndexPath.CreateFlat(mListView.GetPositionForView(selectedRowView));

                var vm = viewModel.LanguagesViewModel.GetViewModel(indexPath);

                await viewModel.LanguagesViewModel.Select(vm.Model);

                // Runs after Select completes, so the rows redraw with the new selection state.
                mAdapter.NotifyDataSetChanged();

                SetNextButtonEnabled();
            };
        }

        protected override ViewGroup GetRootViewGroup(Android.Support.V4.App.Fragment currFrg = null)
        {
            // Returns the content view whatever currFrg is; it stays null until OnCreate has
            // passed its awaits.
            return (ViewGroup)mRootView;
        }

        protected override int GetContainerForDictionaryId()
        {
            return Resource.Id.root;
        }

        void DownloadResources()
        {
            var intent = new Intent(this, typeof(ExpansionDeliveryActivity));
            intent.PutExtra(ExpansionDeliveryActivity.EXTRA_FORCE_DOWNLOAD, true);
            // ClearTask with NewTask empties the task, so Back cannot return to this screen;
            // Finish also closes this instance.
            intent.SetFlags(ActivityFlags.ClearTask | ActivityFlags.NewTask);
            StartActivity(intent);

            Finish();
        }

	    private void SetNextButtonEnabled()
	    {
	        // At least two languages must be selected: one selection gives 1 > 1 = false and the
	        // button stays disabled, two give true.
	        var enabled = viewModel.LanguagesViewModel.SelectedCount > 1;
	        okButtom.Enabled = enabled;
            okButtom.SetTextColor(enabled ? Mobile.Tools.Application.Current.Colors.PrimaryCorporate.ToAndroidColor() : Colors.WhiteGray.ToAndroidColor());
        }

		async void ButtonOK_Click(object sender, System.EventArgs e)
		{
		    try
		    {
		        var error = await viewModel.SaveUserData();
		        if (error != null)
		        {
		            Toast.MakeText(this, error.Message, ToastLength.Long).Show(); // no break download
		        }
		        else
		        {
		            // The event depends on the isAnonymous flag of the profile read in OnCreate.
		            FirebaseEventLogger.LogEvent(mProfile.registrationData.isAnonymous ? Mobile.Tools.FirebaseEventsLoggingHelper.FirebaseEvent.OnboardingAnonymusLanguageSelected : Mobile.Tools.FirebaseEventsLoggingHelper.FirebaseEvent.OnboardingRegisteredLanguageSelected);
		        }
		    }
		    catch (System.Exception exception)
		    {
		        Utils.ShowExceptionHandledDlg(exception, this);
		    }

			// Sits after the try/catch, so it runs after success, after a returned error and after
			// a caught exception.
			DownloadResources();
		}

        public class EditorListener : Java.Lang.Object, TextView.IOnEditorActionListener
        {
            readonly IntroActivity owner;
            public EditorListener(IntroActivity parent)
            {
                owner = parent;
            }
            public bool OnEditorAction(TextView v, [GeneratedEnum] ImeAction actionId, KeyEvent e)
            {
                if (actionId == ImeAction.Done)
                {
                    owner.ButtonOK_Click(this, System.EventArgs.Empty);
                }
                // Returns true for every action, so the editor consumes actions other than Done as
                // well.
                return true;
            }
        }
    }
#pragma warning restore 618
}
