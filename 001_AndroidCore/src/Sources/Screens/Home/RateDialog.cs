/*
 * Dialog asking the user to rate the app. The body text names the current target, five star images
 * are tinted yellow and the texts get custom fonts. No only closes the dialog. Yes opens the app's
 * store page through a market URI built from the package name. Whether starting that activity
 * succeeds or throws, the finally block disables the review prompt in the user profile and closes
 * the dialog.
 */
using System;
using Android.Content;
using Android.Net;
using Android.Views;
using Android.Widget;
using Android.Core.Sources.Utils;
using SolvoVia.Common;
using Mobile.Tools;
using Application = Android.App.Application;
using MobileBackend.UserData;


namespace Android.Core.Sources.Screens.Home
{
    /// <summary>
    /// A dialog prompting the user to rate the app in the Google Play Store.
    /// </summary>
    public class RateDialog : Android.App.Dialog
    {
        public RateDialog(Context context) : base(context)
        {
            // Requested before SetContentView, because Android rejects window features requested
            // after the content has been set.
            RequestWindowFeature((int)WindowFeatures.NoTitle);

            SetContentView(Resource.Layout.rate_app_dialog);

            var yesButton = FindViewById<Button>(Resource.Id.yes_button);
            var noButton = FindViewById<Button>(Resource.Id.no_button);

            var infoText = FindViewById<TextView>(Resource.Id.body_text_view);

            infoText.Text = $"Rate us on Google Play to help make the {Mobile.Tools.Application.Current.GetTarget.value} even better!";

            // SrcIn paints each star in the yellow colour while keeping the image's own alpha
            // shape.
            FindViewById<ImageView>(Resource.Id.star1).SetColorFilter(Colors.YellowMedium.ToAndroidColor(), Android.Graphics.PorterDuff.Mode.SrcIn);
            FindViewById<ImageView>(Resource.Id.star2).SetColorFilter(Colors.YellowMedium.ToAndroidColor(), Android.Graphics.PorterDuff.Mode.SrcIn);
            FindViewById<ImageView>(Resource.Id.star3).SetColorFilter(Colors.YellowMedium.ToAndroidColor(), Android.Graphics.PorterDuff.Mode.SrcIn);
            FindViewById<ImageView>(Resource.Id.star4).SetColorFilter(Colors.YellowMedium.ToAndroidColor(), Android.Graphics.PorterDuff.Mode.SrcIn);
            FindViewById<ImageView>(Resource.Id.star5).SetColorFilter(Colors.YellowMedium.ToAndroidColor(), Android.Graphics.PorterDuff.Mode.SrcIn);

            FindViewById<TextView>(Resource.Id.title_text_view).applyCustomFont(FontsUtil.BaufraDemibold);
            infoText.applyCustomFont(FontsUtil.BaufraRegular);
            yesButton.applyCustomFont(FontsUtil.BaufraDemibold);
            noButton.applyCustomFont(FontsUtil.BaufraDemibold);

            // Declining only closes the dialog; the review prompt is not disabled on this path.
            noButton.Click += (sender, e) => Dismiss();

            yesButton.Click += (sender, e) =>
            {
                // The market scheme addresses the store listing by the running app's package name.
                var uri = Android.Net.Uri.Parse(
                    "market://details?id=" + Application.Context.PackageName);
                var rateIntent = new Intent(Intent.ActionView, uri);
                try
                {
                    // Any exception from starting the activity, such as no app handling the market
                    // URI, is caught and ignored; the finally block still runs.
                    context.StartActivity(rateIntent);
                }
                catch (Exception)
                {

                }
                finally
                {
                    // Runs on success and on failure, so after Yes the prompt is turned off even
                    // if the store could not be opened.
                    UserProfile.DisableReviewPrompt();
                    Dismiss();
                }
            };
        }

    }
}
