/*
 * Runs the sign-in screen for an email that is already known. The email is shown as text, and the
 * only field to fill in is the password. Sign in, the keyboard's Done action or finishing an edit
 * calls NextStep. NextStep checks the network, copies the password into the view model and awaits
 * SignIn. An error shows a dialog; on success it logs an event and either opens IntroActivity for
 * language selection or asks the activity to download resources. Forgot password opens
 * ForgotPasswordFrg with the same email.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Android.Core.Sources.Screens.Home;
using Android.Core.Sources.Utils;
using Android.Core.Sources.Utils.Extension;
using Mobile.Core.Tools;
using Mobile.Intro;
using Mobile.Tools;
using Localized = Mobile.Tools.Localized;
using EventArgs = System.EventArgs;

namespace Android.Core.Sources.Screens.Registration.Signin
{
	using Utils = Android.Core.Sources.Utils.Utils;

	public class SigninFrg : RegistrFragmentValidator
	{
		/// <summary>
		/// Readonly and set only by the constructor that takes a model; InitFields reads its Email.
		/// </summary>
		readonly SigninViewModel signinViewModel;
        TextView forgotButt;
        TextView emailTextView;

		public SigninFrg ()
		{
		}

		public SigninFrg (SigninViewModel model) : base()
		{
			this.signinViewModel = model;
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
		    ScrType = ScreenType.SignIn;
			var root = inflater.Inflate(Resource.Layout.signin_frg, container, false);
			InitFields(root);
			SetNextButtonEnabled (false);
			return root;
		}

        public override void OnResume()
        {
            base.OnResume();
			passwordTv.RequestFocus ();
			Utils.ShowSoftKeyboard(passwordTv);
        }

		protected override void OnEditingEnded (EditText et)
		{
			base.OnEditingEnded(et);
			NextStep ();
		}

        void InitFields(View root)
        {
            var closeBtn = root.FindViewById<ImageButton>(Resource.Id.close_button);
            closeBtn.Click += (s, e) => Activity.OnBackPressed();

            // This view has the id email_valid_text, but here it shows the account email, not a
            // validation error.
            emailTextView = root.FindViewById<TextView>(Resource.Id.email_valid_text);

            passwordTv = root.FindViewById<EditText>(Resource.Id.acc_pass);
			passwordErrorTv = root.FindViewById<TextView>(Resource.Id.password_valid_text);
			InitValidatableField (passwordTv, Localized.Autorization.SignIn.Password);
			errorTogglers.Add (CreateErrorToggler(passwordTv, passwordErrorTv, FieldErrorToggler.FieldType.Password));

            nextStepButt = root.FindViewById<TextView>(Resource.Id.signin);
            nextStepButt.Text = Localized.Autorization.SignIn.SignInTitle;
			FontsUtil.applyCustomFont(nextStepButt, FontsUtil.BaufraDemibold);
            nextStepButt.Click += (sender, args) =>
            {
                ShowWaitProgress(true);
                DisableField(new View[] { nextStepButt, forgotButt, passwordTv }, disable: true);
                NextStep();
            };

            forgotButt = root.FindViewById<TextView>(Resource.Id.forgot);
            forgotButt.Text = Localized.Autorization.SignIn.ForgotPassword;
            forgotButt.AddBrandingRoundedStrokeStyle();
			FontsUtil.applyCustomFont(forgotButt, FontsUtil.BaufraDemibold);
            forgotButt.Click += (a, b) => ForgotPassword ();

            waitProgress = root.FindViewById<FrameLayout>(Resource.Id.progress);

            emailTextView.Text = signinViewModel.Email;
            // Done is routed through PerformClick, so it also shows progress and disables the
            // fields; Handled is set for every action, so other actions are consumed too.
            passwordTv.EditorAction += (sender, args) =>
            {
                if(args.ActionId == ImeAction.Done)
                {
                    nextStepButt.PerformClick();
                }
                args.Handled = true;
            };
        }

		async void NextStep ()
		{
			Utils.HideKeyboard (View, false);
			if (!Utils.HasNetworkConnection (mActivity))
			{
				ShowWaitProgress (false);
				// These are the same three views the click handler disabled, so the no-connection
				// path restores exactly what was locked.
				DisableField(new View[]{ nextStepButt, forgotButt, passwordTv}, disable: false);
				Utils.HandleNoConnection (Activity, false, CommonResources.Message.CantConnect);
				return;
			}
			signinViewModel.Password = passwordTv.Text;
            try
            {
				var error = await signinViewModel.SignIn();
				if (error != null)
				{
					Utils.CreateDialog(mActivity, Localized.Autorization.SignIn.IncorrectPassword, error.Message, null, CommonResources.ButtonText.Ok).Show();
					// Returning inside try still runs finally, so the fields are re-enabled after
					// the dialog appears.
					return;
				}

				FirebaseEventLogger.LogEvent(Mobile.Tools.FirebaseEventsLoggingHelper.FirebaseEvent.LogIn);
				// A user without a native language goes to IntroActivity, which starts the
				// resource download itself after OK.
				if (!signinViewModel.HasNativeLanguage)
					mActivity.StartActivity(typeof(IntroActivity));
				else
					mActivity.DownloadResources ();
			}
			catch (System.Exception e)
			{
				Utils.ShowExceptionHandledDlg (e, Activity);
			}
			finally 
			{
				ShowWaitProgress(false);
				DisableField (new View[]{ nextStepButt, forgotButt, passwordTv}, disable: false);
			}
		}

		void ForgotPassword()
		{
			// The email comes from the sign-in view model, so the reminder screen opens
			// pre-filled.
			mActivity.ShowFragment(new ForgotPasswordFrg(new ForgotPasswordViewModel(signinViewModel.Email)));
		}
	}
}
