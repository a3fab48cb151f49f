/*
 * Runs the email-first registration screen. The typed email is validated on each edit. The
 * continue action asks the view model whether that email is registered, then stacks a sign-in or
 * sign-up fragment over this screen. When preferences allow it, a Facebook login path is also set
 * up. Its result comes back through OnActivityResult and the IFacebookCallback methods, and leads
 * either to the intro screen or to the resource download. RegViewModel keeps the typed email so
 * that OnResume can restore it and the fragments can be built from it. Opening with the
 * StartedFromSettings extra shows the close button, hides the skip button and sets the view model
 * state to Continue.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Text;
using Android.Graphics.Drawables;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Core.Sources.Base;
using Android.Core.Sources.Screens.Home;
using Android.Core.Sources.Screens.Registration.Signin;
using Android.Core.Sources.Utils;
using Android.Core.Sources.Utils.Extension;
using Android.Core.Sources.Widgets;
using Java.Lang;
using Xamarin.Facebook;
using Xamarin.Facebook.Login;
using Mobile.Intro;
using Mobile.Tools;
using Mobile.Core.Tools;
using Mobile.Core.ViewMode;
using Mobile.Core.ViewMode.Intro;
using Mobile.Core.ViewModel.Intro;
using Android.Core.Sources.Expansion;
using static Android.Core.Sources.Utils.FontsUtil;
using static Android.Core.Sources.Screens.Registration.RegistrFragmentValidator;

namespace Android.Core.Sources.Screens.Registration
{
	using Utils = Android.Core.Sources.Utils.Utils;

	[Activity(Label = "", ScreenOrientation = ScreenOrientation.Portrait)]
	public class RegistrationActivity : InitializerActivity, IFacebookCallback
	{
		/// <summary>
		/// Created and registered with LoginManager in InitFbButton, so that login results reach
		/// OnSuccess, OnCancel or OnError.
		/// </summary>
		private ICallbackManager fbCallback;

		private ImageView logoImageView;

		private FrameLayout mProgressBar;

		private EditText emailTextView;

		private TextView emailErrorTextView;

		private TextView continueButton;

		private TextView fbButton;

		private FieldErrorToggler emailErrorToggler;

		private GestureDetector gestureDetector;

		private View topsSpaceView;

		/// <summary>
		/// Shared state for this screen: the TextChanged handler writes Email here, and both
		/// fragments are built from it.
		/// </summary>
		private readonly StartUpViewModel RegViewModel = new StartUpViewModel();

		/// <summary>
		/// Public so that fragments can read it; SignupFrg.NextStep uses it to skip the language
		/// step.
		/// </summary>
		public bool WasStartedFromSettings = false;

		private MobileBackend.UserData.UserProfile mProfile;

		public const string StartedFromSettings = "StartedFromSettings";

		protected override ViewGroup GetRootViewGroup(Android.Support.V4.App.Fragment currFrg = null)
		{
			return null;
		}

		protected override int GetContainerForDictionaryId()
		{
			// This is the same container that ShowFragment adds fragments to.
			return Resource.Id.registr_act_content;
		}

		protected override async void OnCreate(Bundle savedInstanceState)
		{
			// With null passed on, the base class restores no saved fragments or view state, so
			// the screen always starts again at the email step.
			savedInstanceState = null;

			base.OnCreate(savedInstanceState);

			HideNavigationBar();

			// OnCreate is async void, so everything below runs after this await. OnResume can
			// therefore run before the views exist, which is why it checks emailTextView for null.
			await Main.InitializeIfNeeded();

			// The SDK is initialised only when the Facebook button will be shown, and before the
			// layout that contains it is inflated.
			if (Mobile.Tools.Preferences.ShowFacebookButton())
			{
				FacebookSdk.SdkInitialize(ApplicationContext);
			}

			SetContentView(Resource.Layout.registration_act);

			mProgressBar = FindViewById<FrameLayout>(Resource.Id.progressBar);
			emailTextView = FindViewById<EditText>(Resource.Id.signin_email);
			emailErrorTextView = FindViewById<TextView>(Resource.Id.email_valid_text);
			continueButton = FindViewById<TextView>(Resource.Id.continue_button);
			logoImageView = FindViewById<ImageView>(Resource.Id.logo_image);
			gestureDetector = new GestureDetector(this, new SingleTapConfirm());

			// InitEmailTextView must run before anything that edits text or changes focus, because
			// it creates emailErrorToggler, which UpdateErrors uses.
			InitEmailTextView();
			InitContinueButton();

			if (Intent.Extras != null)
			{
				WasStartedFromSettings = Intent.Extras.GetBoolean(StartedFromSettings);

				// Coming from settings puts the view model straight into the Continue state.
				if (WasStartedFromSettings)
					RegViewModel.State = StartUpViewModel.RegistrationState.Continue;
			}

			if (Mobile.Tools.Preferences.ShowFacebookButton())
			{
				InitFbButton();
			}
			else
			{
				// Invisible rather than Gone, so the hidden "or" separator still takes up its
				// space in the layout.
				FindViewById<FrameLayout>(Resource.Id.or_layout).Visibility = ViewStates.Invisible;
			}

			topsSpaceView = FindViewById(Resource.Id.top_space_view);

			View closeButton = FindViewById<ImageButton>(Resource.Id.close_button);
			closeButton.Click += (s, e) =>
				{
					OnBackPressed();
				};

			closeButton.Visibility = WasStartedFromSettings ? ViewStates.Visible : ViewStates.Gone;

			InitSkipRegistrationButton();
		}

		protected override async void OnResume()
		{
			base.OnResume();

			if (emailTextView == null)
				return;

			// An email already held in the view model, for example one typed before a fragment was
			// shown, takes priority over the stored last login email.
			if (!string.IsNullOrEmpty(RegViewModel.Email))
			{
				emailTextView.Text = RegViewModel.Email;
				return;
			}

			try
			{
				var lastEmail = await RegViewModel.GetLastUserEmailForLoginScreen();
				// When no last email is stored, this falls back to RegViewModel.Email, which here
				// is null or empty.
				emailTextView.Text = !string.IsNullOrEmpty(lastEmail) ? lastEmail : RegViewModel.Email;
			}
			catch (System.Exception e)
			{
				Utils.ShowExceptionHandledDlg(e, this);
			}
		}

		public override void OnBackPressed()
		{
			// With no fragments stacked, a hidden logo means the email field has focus. The first
			// back press then only hides the keyboard and clears focus, which brings the logo
			// back. The next back press closes the screen. With fragments stacked, the top one is
			// popped.
			if (SupportFragmentManager.BackStackEntryCount == 0)
			{
				if (logoImageView.Visibility == ViewStates.Gone)
				{
					emailTextView.HideKeyboard(false);
					emailTextView.ClearFocus();
				}
				else
				{
					base.OnBackPressed();
				}
			}
			else
			{
				SupportFragmentManager.PopBackStack();
			}
		}

		public void StartSigninFlow()
		{
			ShowFragment(new SigninFrg(new SigninViewModel(RegViewModel.Email)));
		}

		public void ShowFragment(FragmentDisp fr)
		{
			// Fragments are added, not replaced, so the email screen stays underneath. The class's
			// simple name serves as both the tag and the back-stack name.
			SupportFragmentManager.BeginTransaction()
				.Add(Resource.Id.registr_act_content, fr, fr.Class.SimpleName)
				.AddToBackStack(fr.Class.SimpleName)
				.Commit();
		}

		/// <summary>
		/// Shows the dialog on the UI thread, so it can be called from background code. The
		/// positive handler and the Retry label go to the shared dialog builder; the added Cancel
		/// button finishes ctx.
		/// </summary>
		public static void HandleError(Activity ctx, System.Exception e, EventHandler<DialogClickEventArgs> positiveHandler)
		{
			ctx.RunOnUiThread(() =>
			{
				var builderDialog = Utils.HandleManagedErrorAndCreateDialog(ctx, e, positiveHandler, Mobile.Tools.Localized.Common.Button.Retry.ToUpper());
				builderDialog.SetButton2(Mobile.Tools.Localized.Common.Button.Cancel.ToUpper(), (EventHandler<DialogClickEventArgs>)((object sender, DialogClickEventArgs args) =>
				{
					ctx.Finish();
				}));

				Utils.AdjustDialogStyleAndShow(builderDialog, ctx);
			});
		}

		public void DownloadResources()
		{
			Intent mainIntent = new Intent(this, typeof(ExpansionDeliveryActivity));
			mainIntent.PutExtra(ExpansionDeliveryActivity.EXTRA_FORCE_DOWNLOAD, true);
			// NewTask together with ClearTask empties the current task, so this screen and
			// anything below it are not returned to after the download activity.
			mainIntent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
			StartActivity(mainIntent);
			Finish();
		}

		private void InitSkipRegistrationButton()
		{
			TextView skipRegButton = FindViewById<TextView>(Resource.Id.skip_registration_button);
			skipRegButton.Text = Mobile.Tools.Localized.Autorization.SignIn.SkipRegistration;

			skipRegButton.applyCustomFont(BaufraDemibold);

			// Skipping is offered only on first-run registration, not when opened from settings.
			skipRegButton.Visibility = WasStartedFromSettings ? ViewStates.Gone : ViewStates.Visible;

			skipRegButton.Click += OnSkipRegistrationButtonClick;
		}

		private void InitEmailTextView()
		{
			emailTextView.Background.SetColorFilter(Resources.GetColor(Resource.Color.register_edit_text_background_color), PorterDuff.Mode.SrcAtop);

			emailTextView.Hint = Mobile.Tools.Localized.Autorization.SignIn.EnterYourEmail;

			emailTextView.SetRegistrationValueFontSize();
			emailErrorTextView.SetExamplesFontSize();

			// While the field has focus, the logo is hidden and the top spacer is shown.
			// OnBackPressed reads the logo's visibility to detect this state.
			emailTextView.FocusChange += (object sender, View.FocusChangeEventArgs e) =>
			{
				topsSpaceView.Visibility = e.HasFocus ? ViewStates.Visible : ViewStates.Gone;
				logoImageView.Visibility = e.HasFocus ? ViewStates.Gone : ViewStates.Visible;

				UpdateErrors(emailTextView, e.HasFocus);
			};

			// Each edit revalidates the button and stores the raw text in the view model, so
			// RegViewModel.Email always matches the field.
			emailTextView.TextChanged += (a, b) =>
			{
				SetNextButtonEnabled(Validate());
				UpdateErrors(null);
				RegViewModel.Email = emailTextView.Text;
			};

			// The keyboard's editor action acts like tapping continue when the email is valid; the
			// null sender and args are not used there.
			emailTextView.EditorAction += (object sender, TextView.EditorActionEventArgs e) =>
			{
				SetNextButtonEnabled(Validate());
				emailTextView.ClearFocus();

				Utils.HideKeyboard(RootView);

				if (Validate())
				{
					OnContinueButtonClick(null, null);
				}
			};

			// The toggler is built last. The handlers above only fire after OnCreate, by which
			// time it exists.
			emailErrorToggler = new FieldErrorToggler(emailTextView, emailErrorTextView,
				FieldErrorToggler.FieldType.Email, RegistrFragmentValidator.ScreenType.SignIn);
		}

		/// <summary>
		/// An empty or null text short-circuits to false before the email validator is called.
		/// </summary>
		bool Validate()
		{
			return !string.IsNullOrEmpty(emailTextView.Text) && Mobile.Tools.Validator.IsEmailValid(emailTextView.Text);
		}

		void SetNextButtonEnabled(bool enabled)
		{
			continueButton.Enabled = enabled;

			if (enabled)
				continueButton.AddBrandingRoundedFillStyle();
			else
				continueButton.AddBrandingRoundedFillDisabledStyle();
		}

		/// <summary>
		/// The et argument is not read. The toggler re-applies its own current error state, with
		/// start passed on from the focus handler.
		/// </summary>
		private void UpdateErrors(EditText et, bool start = false)
		{
			emailErrorToggler.ToggleError(emailErrorToggler.IsErrorOn(), start);
		}

		private void InitFbButton()
		{
			// Logging out first means each tap on the button starts a new Facebook login rather
			// than reusing a session.
			LoginManager.Instance.LogOut();
			fbButton = FindViewById<TextView>(Resource.Id.frame_facebook_login);
			fbButton.Visibility = ViewStates.Visible;
			fbButton.Text = Mobile.Tools.Localized.Autorization.SignIn.SignInFacebook;
			fbCallback = CallbackManagerFactory.Create();
			LoginManager.Instance.RegisterCallback(fbCallback, this);
			fbButton.applyCustomFont(BaufraDemibold);

			fbButton.Click += FBButtonPressed;

			FindViewById<FrameLayout>(Resource.Id.or_layout).Visibility = ViewStates.Visible;

			TextView orLabel = FindViewById<TextView>(Resource.Id.or_label);
			orLabel.applyCustomFont(BaufraRegular);
			orLabel.Text = Mobile.Tools.Localized.Autorization.SignIn.OR;
		}

		private void FBButtonPressed(object s, EventArgs e)
		{
			// The variable is declared before it is assigned so that both button lambdas can
			// dismiss the dialog. Facebook login starts only after Agree.
			AlertDialog dialog = null;
			dialog = Utils.CreateDialog(this, Mobile.Tools.Localized.FirstLaunch.Agreement.ConfirmTermsAndConditions, string.Empty,
			                            new EventHandler<DialogClickEventArgs>((o, a) =>
			                            {
				dialog.Dismiss();
				LoginManager.Instance.LogInWithReadPermissions(this, new[] { "public_profile" });
			}), Mobile.Tools.Localized.Common.Button.Agree,
			new EventHandler<DialogClickEventArgs>((o, a) => { dialog.Dismiss(); }), Mobile.Tools.Localized.Common.Button.Cancel);

			// Showing a dialog on a finishing or destroyed activity is avoided here.
			if (IsFinishing || IsDestroyed)
				return;

			dialog.Show();
			// After Show, the standard message view exists and is filled with the terms and
			// privacy policy links.
			var textView = (TextView)dialog.FindViewById(Android.Resource.Id.Message);
			if (textView != null)
			{
				TextViewUtil.LinkedText[] termsLinks = new TextViewUtil.LinkedText[]
				{
					new TextViewUtil.LinkedText(Mobile.Tools.Localized.FirstLaunch.Agreement.TappingAgreeToTC, Mobile.Tools.Localized.FirstLaunch.Agreement.TermsAndConditions, SignupViewModel.TermsConditionsURL),
					new TextViewUtil.LinkedText(SignupViewModel.PolicyDescription, Mobile.Tools.Localized.FirstLaunch.Agreement.PrivacyPolicy, SignupViewModel.PolicyURL),
				};

				TextViewUtil.SetFormattedLinkedText(textView, termsLinks, this);
			}
		}

		private void InitContinueButton()
		{
			continueButton.Text = Mobile.Tools.Localized.Autorization.SignIn.Continue;
			continueButton.applyCustomFont(BaufraDemibold);
			continueButton.Click += OnContinueButtonClick;
			// The button starts in the enabled style; the TextChanged handler switches both its
			// style and Enabled once the user types.
			continueButton.AddBrandingRoundedFillStyle();
		}

		private void OnSkipRegistrationButtonClick(object sender, EventArgs args)
		{
			Mobile.Tools.FirebaseEventsLoggingHelper.FirebaseEvent eventToLog = Mobile.Tools.FirebaseEventsLoggingHelper.FirebaseEvent.SkipRegistration;
			FirebaseEventLogger.LogEvent(eventToLog);

			// This opens the intro screen without finishing this activity.
			StartActivity(typeof(IntroActivity));
		}

		private async void OnContinueButtonClick(object sender, EventArgs args)
		{
			// A guard is needed here because this method is also called from the editor action,
			// not only from the button.
			if (!Validate())
				return;

			Utils.HideKeyboard(RootView);

			if (!Utils.HasNetworkConnection(this))
			{
				Utils.HandleNoConnection(this, false, CommonResources.Message.CantConnect);
				return;
			}

			try
			{
				// The registration check decides the branch: a known email goes to sign-in, and an
				// unknown one goes to sign-up.
				if (await RegViewModel.CheckIfRegistered())
					StartSigninFlow();
				else
					StartSignupFlow();
			}
			catch (System.Exception e)
			{
				// TrySendReport supplies the message shown in the info dialog below.
				var mesage = e.TrySendReport();
				CustomFontDialog dlg = new CustomFontDialog(this);
				dlg.SetDialogTitle(Mobile.Tools.Localized.Common.Alert.Info);
				dlg.SetDialogMessage(mesage);
				dlg.SetPositiveButton(CommonResources.ButtonText.Ok, null);
				if(!IsFinishing && !IsDestroyed)
					dlg.Show();
			}
		}

		private void StartSignupFlow()
		{
			// Sign-up always starts from the Init state, with the email typed here.
			ShowFragment(new SignupFrg(new SignupViewModel(RegViewModel.Email, StartUpViewModel.RegistrationState.Init)));
		}

		protected override void OnActivityResult(int requestCode, Android.App.Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);
			// fbCallback exists only when the Facebook button was set up. Without it the result
			// is not forwarded.
			fbCallback?.OnActivityResult(requestCode, (int)resultCode, data);
		}

		/// <summary>
		/// A cancelled Facebook login leaves the screen as it was.
		/// </summary>
		public void OnCancel()
		{

		}

		public void OnError(FacebookException p0)
		{
			Toast.MakeText(this, p0.Message, ToastLength.Short).Show();
		}

		public async void OnSuccess(Java.Lang.Object p0)
		{
			// Input is locked while the backend sign-in runs, and unlocked only if it returns an
			// error.
			mProgressBar.Visibility = ViewStates.Visible;
			emailTextView.Enabled = false;
			SetNextButtonEnabled(false);

			// A null return means success; any other value is an error message to show.
			string error = await RegViewModel.SignInViaFacebook(((LoginResult)p0)?.AccessToken.Token);

			if (error != null)
			{
				Toast.MakeText(this, error, ToastLength.Short).Show();
				mProgressBar.Visibility = ViewStates.Gone;
				emailTextView.Enabled = true;
				SetNextButtonEnabled(true);
			}
			else if (MobileBackend.UserData.UserProfile.Retrieve().registrationData.nativeLanguage == SolvoVia.Dictionaries.Language.NULL)
			{
				// A profile with no native language set goes to the intro screen first; a profile
				// that has one goes straight to the resource download.
				StartActivity(typeof(IntroActivity));

				FirebaseEventLogger.LogEvent(Mobile.Tools.FirebaseEventsLoggingHelper.FirebaseEvent.LoginViaFacebook);
			}
			else
			{
				DownloadResources();
			}
		}

		/// <summary>
		/// OnDown returns true, which GestureDetector needs in order to keep reporting the rest of
		/// a gesture. A confirmed single tap is only logged.
		/// </summary>
		private class SingleTapConfirm : GestureDetector.SimpleOnGestureListener
		{
			public override bool OnSingleTapConfirmed(MotionEvent e)
			{
				Log.Debug("SingleTapConfirm", "### Single tap!");
				return true;
			}

			public override bool OnDown(MotionEvent e)
			{
				return true;
			}
		}
	}
}
