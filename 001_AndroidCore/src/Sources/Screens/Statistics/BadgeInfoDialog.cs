/*
 * Shows one badge's details in a dialog: level text on a background of the level color, name,
 * description, artwork and an OK button. The badge model and drawable resource id come through the
 * constructor; without a model the dialog dismisses itself once its view exists. Artwork is chosen
 * by the drawable's resource entry name. Inactive badges show the static drawable; others show an
 * animated GIF from the app assets in a WebView. Start and stop are recorded as breadcrumbs under
 * the class name.
 */
using Android.App;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using Android.Webkit;
using Mobile.Core.ViewModel.Statistics;
using static Mobile.Tools.Localized;
using Android.Core.Sources.Widgets;
using Android.Graphics;
using Android.Content.Res;
using Android.Util;
using System;
using Android.Core.Sources.Utils;

namespace Android.Core.Sources.Screens.Statistics
{
	public class BadgeInfoDialog : Android.Support.V4.App.DialogFragment
	{
		private BadgeViewModel mBadgeModel;
		private int mImageResourceId;

		/// <summary>
		/// Raised only by the OK button, after Dismiss. Closing the dialog any other way does not
		/// raise it.
		/// </summary>
		public EventHandler OnDismiss;

		public BadgeInfoDialog()
		{
		}
		public BadgeInfoDialog(BadgeViewModel badgeModel, int imageResourceId)
		{
			mBadgeModel = badgeModel;
			mImageResourceId = imageResourceId;
		}

        public override void OnStart()
        {
            base.OnStart();
            BreadcrumbsCollector.GetInstance().LeaveBreadcrumb(BreadcrumbsCollector.BreadcrumbAction.Fragment_Started, typeof(BadgeInfoDialog).Name);
        }

        public override void OnStop()
        {
            base.OnStop();
            BreadcrumbsCollector.GetInstance().LeaveBreadcrumb(BreadcrumbsCollector.BreadcrumbAction.Fragment_Stopped, typeof(BadgeInfoDialog).Name);
        }

		public override void OnActivityCreated(Bundle savedInstanceState)
		{
			// With no dialog, ShowsDialog is turned off before the base call. The base then keeps
			// the view as an ordinary embedded fragment instead of attaching it to a dialog.
			if (Dialog == null)
			{
				ShowsDialog = false;
			}
			base.OnActivityCreated(savedInstanceState);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return inflater.Inflate(Resource.Layout.popup_badge, container, false);
		}

		public override Dialog OnCreateDialog(Bundle savedInstanceState)
		{
			Dialog dialog = base.OnCreateDialog(savedInstanceState);
			dialog.SetCancelable(true);
			dialog.SetCanceledOnTouchOutside(false);
			dialog.RequestWindowFeature(1);
			return dialog;
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);

			if (mBadgeModel == null)
			{
				Dismiss();
				return;
			}

			var tvBadgeStatus = view.FindViewById<TextView>(Resource.Id.tvBadgePopupStatus);
			tvBadgeStatus.Text = mBadgeModel.LevelText;
			tvBadgeStatus.SetBackgroundColor(new Color(mBadgeModel.LevelColor.Red, mBadgeModel.LevelColor.Green, mBadgeModel.LevelColor.Blue));

			String imageName = Resources.GetResourceEntryName(mImageResourceId);

			WebView vwBadgeGif = view.FindViewById<WebView>(Resource.Id.wvBadgePopup);
			vwBadgeGif.SetBackgroundColor(Color.Transparent);
			// Names containing "inactive" have no GIF. For any other name the GIF is the entry
			// name plus _gif.gif, resolved against the badges/ asset base URL. For example,
			// badge_kpdaily3 loads badges/badge_kpdaily3_gif.gif.
			if(! imageName.Contains("inactive"))
			{
				vwBadgeGif.LoadDataWithBaseURL("file:///android_asset/badges/", "<img align='middle' src='" + imageName + "_gif.gif' width='100%' />", "text/html", "utf-8", null);
				vwBadgeGif.ClearCache(false);
			}
			else
			{
				view.FindViewById<ImageView>(Resource.Id.ivBadgePopup).SetImageResource(mImageResourceId);
			}

			view.FindViewById<CustomFontTextView>(Resource.Id.tvBadgePopupTitle).Text = mBadgeModel.Name;
			view.FindViewById<CustomFontTextView>(Resource.Id.tvBadgePopupText).Text = mBadgeModel.Description;

			var btnClose = view.FindViewById<CustomFontTextView>(Resource.Id.btnBadgeClose);
			btnClose.Text = Common.Button.Ok;
			btnClose.Click += new System.EventHandler(Close_Click);

		}

		void Close_Click(object sender, System.EventArgs e)
		{
			Dismiss();
			OnDismiss?.Invoke(sender, e);
		}
	}
}
