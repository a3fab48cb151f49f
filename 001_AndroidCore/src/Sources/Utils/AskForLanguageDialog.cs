/*
 * Builds a language-selection alert dialog with an Ok button once at construction, and shows it
 * later, styled for the same activity, through Utils.AdjustDialogStyleAndShow.
 */
using Android.App;
using static Mobile.Core.Tools.CommonResources;
using Mobile.Tools;

namespace Android.Core.Sources.Utils
{
	class AskForLanguageDialog
	{
		AlertDialog mDialog;
		Activity activity;

		public AskForLanguageDialog(Activity context)
		{
			activity = context;
			mDialog = Utils.CreateDialog(context, Localized.Profile.SelectLanguage, Localized.Profile.PleaseSelectLanguage, null, ButtonText.Ok);
		}

		public void Show()
		{
			Utils.AdjustDialogStyleAndShow(mDialog, activity);
		}
	}
}
