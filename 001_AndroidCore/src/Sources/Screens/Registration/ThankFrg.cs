/*
 * Shows the thank-you summary after signup, with the user's first name, full name, email and
 * learning language, plus a "preparing first launch" message. All values come from the
 * SignupViewModel passed to the constructor, and every label gets the Baufra Medium font.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using Android.Util;
using Android.Graphics;
using Android.Runtime;
using Android.Core.Sources.Utils;
using Android.Graphics.Drawables;
using Mobile.Core.ViewMode.Intro;
using Mobile.Core.Tools;
using Mobile.Settings;
using Mobile.Tools;
using Localized = Mobile.Tools.Localized;
using Fragment = Android.Support.V4.App.Fragment;

namespace Android.Core.Sources.Screens.Registration
{
	public class ThankFrg : RegistrationFrgBase
	{
        /// <summary>
        /// Readonly and set only by the constructor that takes a view model; every label below
        /// reads it.
        /// </summary>
        private readonly SignupViewModel viewModel;

        public ThankFrg()
        {
        }

        public ThankFrg(SignupViewModel viewModel)
        {
            this.viewModel = viewModel;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.create_acc_thank_frg, container, false);
            InitTextFields (view);
            return view;
        }

		void InitTextFields (View root)
		{
			var thankTitle = root.FindViewById<TextView>(Resource.Id.thank_title);
			FontsUtil.applyCustomFont(thankTitle, FontsUtil.BaufraMedium);
            // Produces the localized thanks text, a comma and the first name; a null first name
            // adds nothing after the comma.
            thankTitle.Text = Localized.Autorization.SignUp.Thanks + ", " + viewModel.FirstName;

			var nameTitle = root.FindViewById<TextView>(Resource.Id.name_title);
			FontsUtil.applyCustomFont(nameTitle, FontsUtil.BaufraMedium);
            nameTitle.Text = Localized.Autorization.SignUp.FirstAndLastName;

			var name = root.FindViewById<TextView>(Resource.Id.first_last_name);
			FontsUtil.applyCustomFont(name, FontsUtil.BaufraMedium);
            name.Text = viewModel.UserName;

			var emailTitle = root.FindViewById<TextView>(Resource.Id.email_title);
			FontsUtil.applyCustomFont(emailTitle, FontsUtil.BaufraMedium);
            emailTitle.Text = Localized.Autorization.SignUp.Email;

			var email = root.FindViewById<TextView>(Resource.Id.email);
			FontsUtil.applyCustomFont(email, FontsUtil.BaufraMedium);
            email.Text = viewModel.Email;

			var langTitle = root.FindViewById<TextView>(Resource.Id.lang_title);
			FontsUtil.applyCustomFont(langTitle, FontsUtil.BaufraMedium);
            langTitle.Text = Localized.Autorization.SignUp.LearningLanguage;

			var lang = root.FindViewById<TextView>(Resource.Id.language);
			FontsUtil.applyCustomFont(lang, FontsUtil.BaufraMedium);
            // The second selected model (index 1) is shown as the learning language only when the
            // list exists and has at least two entries; otherwise the label keeps its layout text,
            // and a null Name shows as empty.
            if(viewModel.LangViewModel != null && viewModel.LangViewModel.SelectedCount > 1)
                lang.Text = viewModel.LangViewModel.SelectedModels[1].Name ?? "";

			var wtMoment = root.FindViewById<TextView>(Resource.Id.one_moment);
			FontsUtil.applyCustomFont(wtMoment, FontsUtil.BaufraMedium);
            wtMoment.Text = Localized.Autorization.SignUp.PreparingFirstLaunch;
		}
	}
}
