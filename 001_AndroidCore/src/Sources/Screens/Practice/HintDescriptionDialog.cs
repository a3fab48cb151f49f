/*
 * Shows one hint's name, cost or free label, large image and description in a dialog, with a
 * button that raises OnUseHint and then closes the dialog. The view model arrives only through the
 * constructor, so every field shown is read from it in OnViewCreated. Any dismissal made while a
 * model is present marks the model as Confirmed, whether or not the hint was used.
 */
using Android.Core.Sources.Utils;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using D = Android.Content;
using Fragment = Android.Support.V4.App.Fragment;
using AppCompat = Android.Support.V7.App;
using Mobile.Core.ViewModel.Practice;
using Mobile.Tools;

namespace Android.Core.Sources.Screens.Practice
{
    public class HintDescriptionDialog : DialogFragment
    {
        /// <summary>
        /// Null only when the system rebuilt the fragment with the parameterless constructor.
        /// </summary>
        IHintViewModel mViewModel;
        /// <summary>
        /// Raised from the button click before the dialog closes, so handlers run while the dialog
        /// is still on screen.
        /// </summary>
        public System.EventHandler OnUseHint;

        /// <summary>
        /// Constructor for recreation by the system; mViewModel stays null, so the dialog closes
        /// itself in OnViewCreated.
        /// </summary>
        public HintDescriptionDialog()
        {
        }

        public HintDescriptionDialog(IHintViewModel model)
        {
            mViewModel = model;
        }

        public override void OnDismiss(D.IDialogInterface dialog)
        {
            base.OnDismiss(dialog);
            // Runs for the button, the back key and any other dismissal, so Confirmed is set even
            // when the hint is not used.
            if (mViewModel != null)
                mViewModel.Confirmed = true;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.hint_description, container, false);
        }

        public override Android.App.Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var dialog = base.OnCreateDialog(savedInstanceState);

            dialog.SetCancelable(true);
            // Back key closes the dialog, but a tap outside it does not.
            dialog.SetCanceledOnTouchOutside(false);

            dialog.RequestWindowFeature(1);

            return dialog;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // Dismissal is allowed after state saving because this can run while the fragment is
            // being restored.
            if (mViewModel == null)
            {
                DismissAllowingStateLoss();
                return;
            }

            var titleText = view.FindViewById<TextView>(Resource.Id.hintTitle);
            titleText.Text = mViewModel.Name;
            FontsUtil.applyCustomFont(titleText, FontsUtil.BaufraDemibold);

            var hintCost = view.FindViewById<TextView>(Resource.Id.hint_cost);
            hintCost.Text = Localized.Practice.HintCost;
            FontsUtil.applyCustomFont(hintCost, FontsUtil.BaufraDemibold);

            var hintPrice = view.FindViewById<TextView>(Resource.Id.hint_price);
            FontsUtil.applyCustomFont(hintPrice, FontsUtil.BaufraDemibold);
            if (mViewModel.IsFree)
            {
                // The leading space separates the price from the cost label in the neighbouring
                // view; a paid hint with Cost 5 reads " -5 " followed by the points word.
                hintPrice.Text = " " + Localized.Practice.HintFree;
                hintPrice.SetTextColor(Activity.Resources.GetColor(Resource.Color.green_light));
            }
            else
            {
                hintPrice.Text = " " + $"-{mViewModel.Cost} {Localized.Practice.HintPoints}"; ;
                hintPrice.SetTextColor(Activity.Resources.GetColor(Resource.Color.primary_blue));
            }

            var hintImage = view.FindViewById<ImageView>(Resource.Id.hint_image);
            var imagePath = mViewModel.GetImagePath(true);
            // The image path is resolved to a drawable by name at runtime; GetIdentifier returns 0
            // when no drawable matches.
            int id = this.Activity.Resources.GetIdentifier(imagePath, "drawable", this.Activity.PackageName);
            hintImage.SetImageResource(id);

            var hintDescription = view.FindViewById<TextView>(Resource.Id.hintDescription);
            FontsUtil.applyCustomFont(hintDescription, FontsUtil.BaufraMedium);
            hintDescription.Text = mViewModel.Description;

            var hintText = view.FindViewById<Button>(Resource.Id.buttonUseHint);
            hintText.Text = Localized.Practice.HintUseHint;
            FontsUtil.applyCustomFont(hintText, FontsUtil.BaufraMedium);
            hintText.Click += UseHint_Click;
        }

        void UseHint_Click(object sender, System.EventArgs e)
        {
            OnUseHint?.Invoke(this, e);
            // Dismiss runs after the handler, so OnDismiss then sets Confirmed on the same model.
            Dismiss();
        }
    }
}
