/*
 * Shows a modal welcome popup with a title, a message and one OK button, taking its texts from
 * localized German resources and setting custom fonts after the texts. The constructor removes the
 * title bar, loads the layout and turns off cancelling, so back presses and outside taps don't
 * close it; the OK button dismisses it.
 */
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Core.Sources.Utils;

namespace Android.Core.Sources.Screens.Chat
{
    internal sealed class ChatWelcomeDialog : Dialog
    {

        public ChatWelcomeDialog(Context context) : base(context)
		{
			RequestWindowFeature((int)WindowFeatures.NoTitle);
			SetContentView(Resource.Layout.lj_welcome_trial_dialog);
			SetCancelable(false);
			// Must follow SetContentView, since the view lookups in InitDialog search the layout
			// set just before.
			InitDialog();
		}
	    
		private void InitDialog()
		{
            
            var title = FindViewById<TextView>(Resource.Id.text_header);
            title.Text = Mobile.Tools.Localized.German.Chat.Alert.WelcomeAlertTitle;
            var ok = FindViewById<Button>(Resource.Id.button_ok);
            ok.Text = Mobile.Tools.Localized.German.Button.Ok;
            var message = FindViewById<TextView>(Resource.Id.text_message);
            message.Text = Mobile.Tools.Localized.German.Chat.Alert.WelcomeAlertDescription;

            ok.Click += (o,a) => {Dismiss();};

            title.applyCustomFont(FontsUtil.BaufraDemibold);
            message.applyCustomFont(FontsUtil.BaufraMedium);
            ok.applyCustomFont(FontsUtil.BaufraDemibold);
		}
    }
}
