/*
 * Shows an untitled loading dialog with a transparent background that cannot be cancelled. It
 * displays the given message, or the localized loading text when there is none. PresentInFragment
 * builds a transaction on the activity's support fragment manager, removes any dialog already
 * under the shared tag and then shows a new one. UpdatMessage changes the text only after
 * OnCreateView has bound the text view.
 */
using Android.Core.Sources.Utils.Extension;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using static Mobile.Tools.Localized;

namespace Android.Core.Sources.Base
{
    public class ProgressDialogFrg : DialogFragment
    {
        private TextView mProgressMsg;
        private static string ProgressDialogFrgTag = "ProgressDialogFrg";
        private readonly string msg;

        public ProgressDialogFrg(string message = null)
        {
            msg = message;
        }

        /// <summary>
        /// PresentInFragment uses this overload, so msg stays null and the text falls back to
        /// Common.Loading.
        /// </summary>
        public ProgressDialogFrg()
        {

        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.progress_dialog, container, false);
            mProgressMsg = view.FindViewById<TextView>(Resource.Id.progress_message);
            mProgressMsg.Text = msg ?? Common.Loading;
            return view;
        }


        public override Android.App.Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var dialog = base.OnCreateDialog(savedInstanceState);
            dialog.RequestWindowFeature((int)Android.Views.WindowFeatures.NoTitle);
            dialog.SetCancelable(false);
            dialog.SetCanceledOnTouchOutside(false);
            dialog.Window.SetBackgroundDrawableResource(Resource.Color.transparent);
            return dialog;
        }

        public override void OnDestroyView()
        {
            if (Dialog != null && RetainInstance)
            {
                Dialog.SetOnDismissListener(null);
            }

            base.OnDestroyView();
        }

        public void DismissInFragment(Fragment fragment)
        {
            base.DismissAllowingStateLoss();
        }
        
        /// <summary>
        /// This calls the base implementation directly, so the showing check in the override below
        /// does not apply here.
        /// </summary>
        public override void Dismiss()
        {
            base.DismissAllowingStateLoss();
        }

        public override void DismissAllowingStateLoss()
        {
            if (!this.IsDisposed() && Dialog != null && Dialog.IsShowing)
            {
                base.DismissAllowingStateLoss();
            }
        }


        public override void Show(FragmentManager manager, string tag)
        {
            // A dialog that is still showing is dismissed first, and Show then returns without
            // showing again while the fragment is still added.
            DismissAllowingStateLoss();
            if (IsAdded)
            {
                return;
            }

            base.Show(manager, tag);
        }

        public void UpdatMessage(string newMsg)
        {
            // Posting applies the text on the view's thread. Before OnCreateView the field is
            // null, so the call does nothing.
            mProgressMsg?.Post(() => { mProgressMsg.Text = newMsg; });
        }

        public static ProgressDialogFrg PresentInFragment(Fragment fragment)
        {
            var ft = fragment.Activity.SupportFragmentManager.BeginTransaction();
            var tryToFind = fragment.Activity.SupportFragmentManager.FindFragmentByTag(ProgressDialogFrgTag);
            if (tryToFind != null)
            {
                ft.Remove(tryToFind);
            }
            ft.AddToBackStack(null);
            var dialog = new ProgressDialogFrg();
            // This Show overload takes the transaction rather than the overridden FragmentManager
            // one, so the checks in Show above do not run here.
            dialog.Show(ft, ProgressDialogFrgTag);
            return dialog;
        }
    }
}
