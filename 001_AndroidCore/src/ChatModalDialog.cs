/*
 * Shows a non-cancelable chat dialog in one of two looks: a success state with a tick and a single
 * centered button, or the default state with a lock image and Yes/No buttons. The constructor
 * inflates the layout, looks up the views, styles them by state, and wires both buttons to dismiss
 * the dialog. Callers can then add their own click handlers, which run alongside the dismiss.
 */
using System;
using Android.App;
using Android.Content;
using Android.Core.Sources.Utils;
using Android.Widget;
using Android.Views;
using static Mobile.Tools.Localized;

namespace Android.Core
{
    class ChatModalDialog : Dialog
    {
        private ImageView mImage;
        private View mBackground;
        private TextView mTitleTextView;
        private TextView mPositiveButton;
        private TextView mNegativeButton;
        private DialogState dialogState = DialogState.Subject;
        private FrameLayout mSpacerLeft;
        private FrameLayout mSpacerRight;

        public ChatModalDialog(Context context, DialogState state, string aMessage) : base(context)
        {
            // Must come before SetContentView, and SetContentView must come before InitViews,
            // because FindViewById only finds views once the layout is set.
            RequestWindowFeature((int)WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.chat_dialog_layout);

            dialogState = state;

            // Back presses and outside taps do not close it.
            SetCancelable(false);

            InitViews();

            InitButtonsBrandColors();

            InitDefaultActionsForButtons();

            // Set last so the caller's message replaces the default blocked-topic text written in
            // InitButtonsBrandColors.
            mTitleTextView.Text = aMessage;
        }

        private void InitButtonsBrandColors()
        {
            // Success state: green background, tick, and only the positive button, kept centered
            // by showing both spacers.
            if (dialogState == DialogState.RegisterSuccesss)
            {
                mBackground.SetBackgroundColor(Context.Resources.GetColor(Resource.Color.green_lj_modal_dialog));
                mImage.SetImageResource(Resource.Drawable.tick_lj);
                mNegativeButton.Visibility = ViewStates.Gone;
                mSpacerLeft.Visibility = ViewStates.Visible;
                mSpacerRight.Visibility = ViewStates.Visible;

                mPositiveButton.Text =  German.Button.GetStarted;
            }
            else
            {
                // Any other state gets the blue lock look with Yes/No labels and hidden spacers.
                mBackground.SetBackgroundColor(Context.Resources.GetColor(Resource.Color.blue_lj));
                mImage.SetImageResource(Resource.Drawable.lock_white);
                mNegativeButton.Text = German.Button.No;
                mPositiveButton.Text = German.Button.Yes;
                mSpacerLeft.Visibility = ViewStates.Gone;
                mSpacerRight.Visibility = ViewStates.Gone;
            }

            mTitleTextView.Text = German.Chat.Alert.ChatTopicBlocked;
        }

        private void InitViews()
        {
            mBackground = FindViewById(Resource.Id.chat_dialog_background);
            mImage = FindViewById<ImageView>(Resource.Id.chat_dialog_image);
            mTitleTextView = FindViewById<TextView>(Resource.Id.chat_dialog_message);
            mPositiveButton = FindViewById<TextView>(Resource.Id.chat_dialog_positive_button);
            mNegativeButton = FindViewById<TextView>(Resource.Id.chat_dialog_negative_button);
            mSpacerLeft = FindViewById<FrameLayout>(Resource.Id.spacer_left);
            mSpacerRight = FindViewById<FrameLayout>(Resource.Id.spacer_right);

            mTitleTextView.applyCustomFont(FontsUtil.BaufraMedium);

            mPositiveButton.applyCustomFont(FontsUtil.BaufraMedium);
            mNegativeButton.applyCustomFont(FontsUtil.BaufraMedium);
        }

        private void InitDefaultActionsForButtons() {
            // These dismiss handlers are attached first, so the dialog closes on either button
            // even when no caller action is set.
            mPositiveButton.Click += (a, b) => {
                Dismiss();
            };

            mNegativeButton.Click += (a, b) => {
                Dismiss();
            };
        }
                
        /// <summary>
        /// Adds to the click handlers rather than replacing them, so the dismiss still runs; each
        /// call adds one more handler.
        /// </summary>
        public void SetPositiveButtonAction(EventHandler positive) 
        {
            mPositiveButton.Click += positive;
        }

        public void SetNegativeButtonAction(EventHandler negative) 
        {
            mNegativeButton.Click += negative;
        }

        public enum DialogState 
        {
            Subject,
            RegisterSuccesss
        }
    }
}
