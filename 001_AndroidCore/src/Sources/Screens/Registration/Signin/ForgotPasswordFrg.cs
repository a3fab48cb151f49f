/*
 * Runs the password-reminder screen. The email field starts with the view model's email and has a
 * validator and an error label. The send button, or finishing an edit, calls NextStep. NextStep
 * checks the network, copies the typed email into the view model and awaits Remind. It then shows
 * a toast for an error, or, depending on a config flag, a simple dialog or PasswordSentFrg. The
 * button and field are disabled while the request runs and re-enabled when it ends.
 */
using System;
using Android.Core.Sources.Utils;
using Android.Core.Sources.Utils.Extension;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Mobile.Core.Tools;
using Mobile.Intro;
using Mobile.Tools;
using Localized = Mobile.Tools.Localized;
using EventArgs = System.EventArgs;

namespace Android.Core.Sources.Screens.Registration.Signin
{
	using Utils = Android.Core.Sources.Utils.Utils;

	public class ForgotPasswordFrg : RegistrFragmentValidator
	{
		/// <summary>
		/// Readonly, so it can be set only through the constructor that takes a view model.
		/// </summary>
		readonly ForgotPasswordViewModel viewModel;
        
        public ForgotPasswordFrg()
        {
        }

        public ForgotPasswordFrg(ForgotPasswordViewModel viewModel)
        {
            this.viewModel = viewModel;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            ScrType = ScreenType.Forgot;
            var view = inflater.Inflate(Resource.Layout.forgot_password_frg, container, false);
            InitFields(view);
            return view;
        }

		public override void OnResume ()
		{
			base.OnResume ();
			// Focus and the soft keyboard are restored every time the fragment resumes.
			emailTv.RequestFocus ();
			Utils.ShowSoftKeyboard(emailTv);
		}

		/// <summary>
		/// Unlike the button click, this path calls NextStep without first disabling the fields or
		/// showing progress.
		/// </summary>
		protected override void OnEditingEnded (EditText et)
		{
			base.OnEditingEnded(et);
			NextStep ();
		}

        void InitFields(View root)
        {
            var closeBtn = root.FindViewById<ImageButton>(Resource.Id.close_button);
            closeBtn.Click += (s, e) => Activity.OnBackPressed();

            emailTv = root.FindViewById<EditText>(Resource.Id.acc_email);
            emailErrorTv = root.FindViewById<TextView>(Resource.Id.email_valid_text);
            FontsUtil.applyCustomFont(emailErrorTv, FontsUtil.BaufraRegular);

            FontsUtil.SetRegistrationValueFontSize(emailTv);
            InitValidatableField(emailTv, Localized.Autorization.SignUp.Email);
			errorTogglers.Add (CreateErrorToggler (emailTv, emailErrorTv, FieldErrorToggler.FieldType.Email));

            nextStepButt = root.FindViewById<TextView>(Resource.Id.send_pass);
            nextStepButt.Text = Localized.Autorization.ForgotPassword.SendNewPassword;
            nextStepButt.AddBrandingRoundedFillStyle();
			FontsUtil.applyCustomFont(nextStepButt, FontsUtil.BaufraDemibold);
            nextStepButt.Click += (a, b) =>
            {
                // disable: true is passed when the request starts and disable: false when it ends;
                // the flag's meaning comes from the base class.
                DisableField(new View[] { nextStepButt, emailTv }, disable: true);
                ShowWaitProgress(true);
                NextStep();
            };
            // Pre-filled from the view model after the field and its validator are set up.
            emailTv.Text = viewModel.Email;

			var reminderText = root.FindViewById<TextView> (Resource.Id.reminder_text);
			FontsUtil.applyCustomFont(reminderText, FontsUtil.BaufraDemibold);
            reminderText.Text = Localized.Autorization.ForgotPassword.PasswordReminder;

            var forgotText = root.FindViewById<TextView>(Resource.Id.forgot_text);
            FontsUtil.applyCustomFont(forgotText, FontsUtil.BaufraDemibold);
            forgotText.Text = Localized.Autorization.ForgotPassword.ForgotPasswordQuestionNewPassword;

            waitProgress = root.FindViewById<FrameLayout>(Resource.Id.progress);
        }

		void ContactSupport ()
		{
			Utils.HideKeyboard (View, false);
			Utils.SendEmail (mActivity, viewModel.GetEmailSupport());
		}

		async void NextStep ()
		{
			Utils.HideKeyboard (View, false);
			// When there is no connection, the progress and disabled state set by the click
			// handler are undone before the no-connection message is shown.
			if (!Utils.HasNetworkConnection (mActivity))
			{
				ShowWaitProgress (false);
				DisableField (new View[]{ nextStepButt, emailTv }, disable: false);
				Utils.HandleNoConnection (Activity, false, CommonResources.Message.CantConnect);
				return;
			}
			// The typed text replaces the initial email, so Remind and PasswordSentFrg both use
			// what the user entered.
			viewModel.Email = emailTv.Text;
		    try
		    {
		        var error = await viewModel.Remind();
		        if (error != null)
		            Toast.MakeText(mActivity, error.Message, ToastLength.Short).Show();
		        else
		        {
		            // This config flag chooses between an in-place dialog and a navigation to the
		            // confirmation fragment.
		            if (Application.mobileConfig.registration.passwordResetSimpleDialog)
		            {
		                ShowP6Dialog(Localized.Autorization.ForgotPassword.PasswordReset, Localized.Autorization.ForgotPassword.CheckEmail);
		            }
		            else
		            {
		                mActivity.ShowFragment(new PasswordSentFrg(viewModel.Email));
		            }
		        }
		    }
		    catch (Exception e)
		    {
		        Utils.ShowExceptionHandledDlg(e, Activity);
		    }

		    // Reached after success, after an error and after a caught exception, so the button
		    // and field are always re-enabled once the request ends, even after PasswordSentFrg is
		    // shown.
		    ShowWaitProgress (false);
			DisableField (new View[]{ nextStepButt, emailTv }, disable: false);
		}
    }
}
