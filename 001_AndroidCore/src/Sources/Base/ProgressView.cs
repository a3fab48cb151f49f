/*
 * Shows a full-screen, semi-transparent progress overlay with an optional message above any view's
 * window. The constructor climbs from the given anchor to the top-most root view, then builds a
 * PopupWindow from the progress_dialog layout. The popup's touch interceptor consumes every touch,
 * so the screen underneath stays blocked while it is shown. Show only posts the display onto the
 * root view's message queue, so it takes effect after the current layout pass. Dismiss can be
 * triggered by a click on the overlay, by HandleBackPress or by the caller, and HandleBackPress
 * tells an activity whether the back press was consumed.
 */
using Android.Content;
using Android.Core.Sources.Utils.Extension;
using Android.Graphics.Drawables;
using Android.Views;
using System;
using Android.Widget;

namespace Android.Core.Sources.Base
{
    public class ProgressView
    {
        private readonly View.IOnTouchListener mPopupWindowsTouchListener;
        private readonly Context Context;

        private PopupWindow mPopupWindow;
        private View mRootView;
        private TextView message;

        /// <summary>
        /// Returns true for every event, so all touches reaching the popup are consumed and none
        /// pass through to the views underneath.
        /// </summary>
        private class PopupWindowsTouchListener : Java.Lang.Object, View.IOnTouchListener
        {
            private readonly ProgressView ProgressView;

            public PopupWindowsTouchListener(ProgressView outer)
            {
                ProgressView = outer;
            }

            public bool OnTouch(View v, MotionEvent ev)
            {
                return true;
            }
        }

        public static ProgressView getInstance(View anchor)
        {
            return new ProgressView(anchor);
        }

        /// <summary>
        /// Order matters: Context is read from the anchor before reassignRootView replaces
        /// mRootView, and the listener must exist before configPopupWindow installs it.
        /// </summary>
        private ProgressView(View anchor)
        {
            mRootView = anchor;
            Context = mRootView.Context;
            reassignRootView();
            mPopupWindowsTouchListener = new PopupWindowsTouchListener(this);
            configPopupWindow();
        }

        private void configPopupWindow()
        {
            View popupView = LayoutInflater.From(Context).Inflate(Resource.Layout.progress_dialog, null);
            message = popupView.FindViewById<TextView>(Resource.Id.progress_message);
            message.SetTextColor(Context.Resources.GetColor(Resource.Color.light_beige));
            mPopupWindow = new PopupWindow(popupView, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            mPopupWindow.SetBackgroundDrawable(new ColorDrawable(Context.Resources.GetColor(Resource.Color.semi_transparent_dark)));
            mPopupWindow.SetTouchInterceptor(mPopupWindowsTouchListener);
            mPopupWindow.ContentView = popupView;
            // A click anywhere on the overlay dismisses it, so the user can always close the
            // progress view by tapping.
            popupView.Click += (sender, args) =>
            {
                Dismiss();
            };
        }

        public void Show()
        {
            // Clears any text left over from an earlier Show(msg), since the same TextView is
            // reused.
            message.Text = "";
            // Posting defers ShowAtLocation until the root view has been attached and laid out,
            // and its Width and Height are passed as the x and y offsets.
            mRootView.Post(new Action(() =>
            {
                mPopupWindow.ShowAtLocation(mRootView, GravityFlags.NoGravity, mRootView.Width, mRootView.Height);
            }));
        }

        public void Show(string msg)
        {
            message.Text = msg;
            mRootView.Post(new Action(() =>
            {
                mPopupWindow.ShowAtLocation(mRootView,
                    GravityFlags.NoGravity,
                    mRootView.Width,
                    mRootView.Height);
            }));
        }

        /// <summary>
        /// Repeatedly takes RootView until a view is its own root, and casts each step to
        /// ViewGroup, so a root that is not a ViewGroup would throw here.
        /// </summary>
        private void reassignRootView()
        {
            do
            {
                mRootView = (ViewGroup)mRootView.RootView;
            } while (mRootView != mRootView.RootView);
        }

        /// <summary>
        /// Returns true only when the popup is live and visible, after dismissing it; false tells
        /// the caller to handle back normally.
        /// </summary>
        public bool HandleBackPress()
        {
            if (!mPopupWindow.IsDisposed() && mPopupWindow.IsShowing)
            {
                Dismiss();
                return true;
            }
            return false;
        }

        public void Dismiss()
        {
            mPopupWindow?.Dismiss();
        }
    }

}
