/*
 * Screen for entering a promo code. The start button sends the code to the backend to redeem it
 * while a progress view is shown. The contact button opens an email composer addressed to support.
 * OnCreateView looks up the views, labels them with localized text, styles them and wires both
 * click handlers.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Color = Android.Graphics.Color;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Android.Core.Sources.Base;
using Android.Core.Sources.Utils;
using Mobile.Tools;
using static Mobile.Tools.Preferences;

namespace Android.Core
{
    public class PromoCodeFragment : Fragment
    {
        static readonly string VIEW_MODEL_ID = "VIEW_MODEL_ID";

        TextView TitleTextView;
        TextView SupportTextView;
        EditText PromoCodeEditText;
        ShadowButton StartButton;
        ShadowButton ContactButton;

        /// <summary>
        /// Plain factory; no arguments bundle is attached.
        /// </summary>
        public static PromoCodeFragment getInstance()
        {
            return new PromoCodeFragment();
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View root = inflater.Inflate(Resource.Layout.promo_code_fragment, container, false);

            TitleTextView = root.FindViewById<TextView>(Resource.Id.title_textview);
            TitleTextView.Text = Localized.Autorization.Promo.Title;
            TitleTextView.SetTextColor(Color.Black);
            TitleTextView.applyCustomFont(FontsUtil.BaufraMedium);

            SupportTextView = root.FindViewById<TextView>(Resource.Id.support_textview);
            SupportTextView.Text = Localized.Autorization.Promo.TitleSupport;
            SupportTextView.SetTextColor(Color.Black);
            SupportTextView.applyCustomFont(FontsUtil.BaufraMedium);

            PromoCodeEditText = root.FindViewById<EditText>(Resource.Id.promo_code_edittext);
            PromoCodeEditText.SetBackgroundColor(Colors.Phase6GrayBackground.ToAndroidColor());

            StartButton = root.FindViewById<ShadowButton>(Resource.Id.get_started_button);
            StartButton.Text = Localized.Autorization.Promo.StartButtonTitle;
            StartButton.AddBrandingGradient();

            ContactButton = root.FindViewById<ShadowButton>(Resource.Id.contact_support_button);
            ContactButton.Text = Localized.Autorization.Promo.SupportButtonTitle;
            ContactButton.AddLightGrayColor();

            // Handlers attach to the views created in this call, so each new view gets its own
            // subscription.
            StartButton.Click += StartButtonPressed;
            ContactButton.Click += SupportButtonPressed;


            return root;
        }

        /// <summary>
        /// async void because it is an event handler; the progress view stays up until redemption
        /// finishes.
        /// </summary>
        private async void StartButtonPressed(object sender, EventArgs e)
        {
            ProgressView progress = ProgressView.getInstance(View);
            progress.Show();
            await TryRedeemVoucher();
            progress.Dismiss();
        }

        private void SupportButtonPressed(object sender, EventArgs e)
        {
            SendEmail();
        }

        public void SendEmail()
        {
            Intent emailIntent = new Intent(Intent.ActionSend);
            // The message/rfc822 type narrows the chooser to apps that handle email.
            emailIntent.SetType("message/rfc822");
            emailIntent.PutExtra(Intent.ExtraEmail, new string[] { Factory.CreateSupportEmail() });
            emailIntent.PutExtra(Intent.ExtraSubject, Factory.CreateDashboardName() + " " + Localized.Autorization.Promo.SupportEmailSubject);

            try
            {
                // Throws ActivityNotFoundException when no installed app accepts the intent, and
                // that case becomes a short toast.
                Context.StartActivity(emailIntent);
            }
            catch (ActivityNotFoundException)
            {
                Toast.MakeText(Context, Localized.Common.Error.NoEmailApps, ToastLength.Short).Show();
            }
        }

        async Task TryRedeemVoucher()
        {
            var result = await MobileBackend.UserData.UserProfile.ApplyFirebaseVoucherCode(PromoCodeEditText.Text);
            // A null result shows nothing; only an explicit failure shows the backend's error
            // message in a dialog.
            if (result != null && !result.success)
                Utils.ShowErrorDlg(result.errorMessage, Activity);
        }
    }
}
