/*
 * Shows the confirmation screen after a password reminder: a localized title, a message and a
 * login link. Tapping login clears the fragment back stack and opens SigninFrg for the email
 * passed to the constructor.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Views.InputMethods;
using Android.Util;
using Android.Content;
using Android.Core.Sources.Screens.Home;
using Android.Core.Sources.Utils;
using Mobile.Core.Tools;
using Localized = Mobile.Tools.Localized;
using Mobile.Intro;
using Fragment = Android.Support.V4.App.Fragment;

namespace Android.Core.Sources.Screens.Registration.Signin
{
	public class PasswordSentFrg : RegistrationFrgBase
	{
		/// <summary>
		/// Null when the parameterless constructor is used; it is passed on unchanged to
		/// SigninViewModel.
		/// </summary>
		readonly string email;

		public PasswordSentFrg ()
		{
		}

		public PasswordSentFrg (string email)
		{
			this.email = email;
		}

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var root = inflater.Inflate(Resource.Layout.password_sent_frg, container, false);
			InitViews (root);
			return root;
		}

		void InitViews (View root)
		{
			var title = root.FindViewById<TextView> (Resource.Id.password_sent_text);
			var msg = root.FindViewById<TextView> (Resource.Id.please_check_text);
			FontsUtil.applyCustomFont (title, FontsUtil.BaufraDemibold);
			FontsUtil.applyCustomFont (msg, FontsUtil.BaufraDemibold);
			title.Text = Localized.Autorization.ForgotPassword.PasswordResetSent;
            msg.Text = Localized.Autorization.ForgotPassword.CheckEmailOrContactSupport;

			var loginNow = root.FindViewById<TextView> (Resource.Id.login);
			FontsUtil.applyCustomFont (loginNow, FontsUtil.BaufraDemibold);
			loginNow.Text = Localized.Common.Login;
			loginNow.Click += (sender, args) =>
			{
				// A null name with flag 1 (inclusive) pops every back stack entry, so the sign-in
				// screen is not stacked above the forgot-password screens.
				mActivity.SupportFragmentManager.PopBackStack(null, 1);
                mActivity.ShowFragment(new SigninFrg(new SigninViewModel(email)));
			};
		}
	}
}
