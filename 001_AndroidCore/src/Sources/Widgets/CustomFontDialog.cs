/*
 * Provides a dialog built from a custom layout with a title, a message and two text-view buttons,
 * all hidden at first. Each setter fills in one view and makes it visible, so only the parts a
 * caller sets are shown. Both buttons dismiss the dialog by default, and handlers passed to the
 * button setters are added alongside that behaviour.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using System;


namespace Android.Core.Sources.Widgets
{
    class CustomFontDialog : Dialog
    {
        CustomFontTextView mTitleTextView;
        CustomFontTextView mMessageTextView;
        CustomFontTextView mPositiveButton;
        CustomFontTextView mNegativeButton;

        public CustomFontDialog(Context context) : base(context)
        {
            // The no-title feature has to be requested before SetContentView, and the views must
            // be found before the hide, color and click steps below use them.
            RequestWindowFeature((int)WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.custom_dialog_layout);
            InitViews();
            HideAllViews();
            InitButtonsBrandColors();
            InitDefaultActionsForButtons();
        }

        private void InitButtonsBrandColors()
        {
            var textColor = Context.Resources.GetColor(Resource.Color.alert_button_text);
            this.mPositiveButton.SetTextColor(textColor);
            this.mNegativeButton.SetTextColor(textColor);
        }

        private void InitViews()
        {
            mTitleTextView = FindViewById<CustomFontTextView>(Resource.Id.dialog_title);
            mMessageTextView = FindViewById<CustomFontTextView>(Resource.Id.dialog_message);
            mPositiveButton = FindViewById<CustomFontTextView>(Resource.Id.dialog_positive_button);
            mNegativeButton = FindViewById<CustomFontTextView>(Resource.Id.dialog_negative_button);
        }

        private void InitDefaultActionsForButtons()
        {
            // These default handlers stay attached, so a click on either button always dismisses
            // the dialog in addition to running any handler added later.
            this.mPositiveButton.Click += (a, b) => { Dismiss(); };
            this.mNegativeButton.Click += (a, b) => { Dismiss(); };
        }

        private void HideAllViews()
        {
            ViewStates v;
            // The chained assignment sets all four views to Gone; v only carries the value along
            // the chain.
            this.mTitleTextView.Visibility =
            v = this.mMessageTextView.Visibility =
            v = this.mPositiveButton.Visibility =
            v = this.mNegativeButton.Visibility = ViewStates.Gone;
        }

        public void SetDialogTitle(String title)
        {
            this.mTitleTextView.Text = title;
            this.mTitleTextView.Visibility = ViewStates.Visible;
        }
        public void SetDialogMessage(String message)
        {
            this.mMessageTextView.Text = message;
            this.mMessageTextView.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// The handler is added with +=, so calling this again adds a second handler; the text is
        /// replaced each time.
        /// </summary>
        public void SetPositiveButton(String text, EventHandler positive = null)
        {
            this.mPositiveButton.Text = text;
            if (positive != null)
            {
                this.mPositiveButton.Click += positive;
            }
            this.mPositiveButton.Visibility = ViewStates.Visible;
        }

        public void SetNegativeButton(String text, EventHandler negative = null)
        {
            this.mNegativeButton.Text = text;
            if (negative != null)
            {
                this.mNegativeButton.Click += negative;
            }
            this.mNegativeButton.Visibility = ViewStates.Visible;
        }
    }
}
