/*
 * Modal dialog for reporting a problem with practice feedback. The user first taps a reason row,
 * which swaps the list for a message box and a send button and copies the reason into the header
 * label. Send passes that header text and the typed message to the view model while a progress
 * dialog is shown. It then toasts either thanks or an error text and closes both dialogs. The
 * model comes from the host activity in OnAttach, so the host must be a PracticeActivity.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using Android.Core.Sources.Base;
using Mobile.Core.Tools;
using Mobile.Core.ViewModel.Practice;
using Mobile.Tools;
using static Android.Core.Sources.Utils.FontsUtil;
using static Android.Core.Sources.Utils.Extension.ExceptionExtension;
using static Android.Core.Sources.Utils.Utils;
using DialogFragment = Android.Support.V4.App.DialogFragment;

namespace Android.Core.Sources.Practice.Widgets
{
    class FeedbackDialogFrg : DialogFragment
    {
        FeedbackViewModel model;
        EditText mEditText;
        View mFeedbackContainer;
        TextView labelReportProblem;
        Button btnCancel;
        Button btnSend;

        public FeedbackDialogFrg() { }

        public override void OnStart()
        {
            base.OnStart();
            
            // Dialog is null when the fragment is not shown as a dialog, and window sizing is
            // skipped then.
            if (Dialog == null)
                return;
            
            // Sets 80% of the screen width, truncated by the int cast; a screen width of 1080
            // gives 864.
            var width = GetScreenWidth(Activity) * .8;
            Dialog.Window.SetLayout((int)width,   ViewGroup.LayoutParams.WrapContent);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var rootView = inflater.Inflate(Resource.Layout.practice_report_feedback, container, false);
            // This runs before mFeedbackContainer, labelReportProblem and btnSend are assigned.
            // That is fine because the row click handlers read those fields only when tapped,
            // after this method has returned.
            initReasonsList(rootView.FindViewById<LinearLayout>(Resource.Id.feedback_reasons_list));
            mFeedbackContainer = rootView.FindViewById(Resource.Id.feedback_container);
            labelReportProblem = rootView.FindViewById<TextView>(Resource.Id.labelReportProblem);
            labelReportProblem.Text = Localized.Practice.ReportProblem;
            labelReportProblem.applyCustomFont(BaufraDemibold);
            
            var labelDescription = rootView.FindViewById<TextView>(Resource.Id.labelDescription);
            labelDescription.Text = Localized.Practice.ReportProblemDescription;
            labelDescription.applyCustomFont(BaufraDemibold);
            
            mEditText = rootView.FindViewById<EditText>(Resource.Id.message);

            btnSend = rootView.FindViewById<Button>(Resource.Id.send);
            btnSend.Text = Localized.Common.Button.Send;
            btnSend.Click += async (sender, args) =>
            {
                DialogFragment dialog = new ProgressDialogFrg();
                string message;
                try
                {
                    dialog.Show(ChildFragmentManager, null);
                    // The header label holds the reason title picked from the row list, so the
                    // reason reaches the model through labelReportProblem.Text.
                    await model.SendFeedback(labelReportProblem.Text, mEditText.Text);
                    message = Localized.Practice.Feedback.ThanksForSentFeedback;
                }
                catch (Exception e)
                {
                    // Any failure ends here, including one from showing the progress dialog; the
                    // returned string becomes the toast text.
                    message = e.TrySendReport();
                }

                // The fragment may be detached by the time the await finishes, and then no toast
                // is shown.
                if (Activity != null)
                    Toast.MakeText(Activity, message, ToastLength.Long).Show();

                dialog?.DismissAllowingStateLoss();
                // The state-loss variants avoid an exception when the host state was already saved
                // during the await.
                DismissAllowingStateLoss();
            };

            btnCancel = rootView.FindViewById<Button>(Resource.Id.cancel);
            btnCancel.Text = CommonResources.ButtonText.Cancel;
            btnCancel.Click += (sender, args) => { Dismiss(); };
            btnCancel.applyCustomFont(BaufraDemibold);

            return rootView;
        }

        /// <summary>
        /// Builds one tappable row per reason title. Tapping a row hides the list, shows the
        /// message area and send button, and makes the title the header text.
        /// </summary>
        void initReasonsList(LinearLayout resonsListContainer)
        {
            for (var i = 0; i < FeedbackPickerTitles().Length; i++)
            {
                var title = FeedbackPickerTitles()[i];
                var view = LayoutInflater.From(Activity).Inflate(Resource.Layout.practice_report_feedback_row, resonsListContainer, false);
                view.FindViewById<TextView>(Resource.Id.title).Text = title;
                view.FindViewById<TextView>(Resource.Id.title).applyCustomFont(BaufraRegular);

                view.Click += (sender, args) =>
                {
                    resonsListContainer.Visibility = ViewStates.Gone;
                    mFeedbackContainer.Visibility = ViewStates.Visible;
                    btnSend.Visibility = ViewStates.Visible;
                    labelReportProblem.Text = title;
                };
                resonsListContainer.AddView(view);
                // The last row hides its divider so the list does not end with a separator line.
                if (i == FeedbackPickerTitles().Length - 1)
                    view.FindViewById(Resource.Id.divider).Visibility = ViewStates.Gone;
            }
        }
        
        /// <summary>
        /// A new array is built on each call, so the three titles are translated at that moment.
        /// </summary>
        public static string[] FeedbackPickerTitles() =>
            new[]
            {
                SolvoVia.Common.Localization.Translate("I don't understand this feedback"),
                SolvoVia.Common.Localization.Translate("I think this feedback is wrong"),
                SolvoVia.Common.Localization.Translate("Other (specify)"),
            };

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var dialog = base.OnCreateDialog(savedInstanceState);
            // Back presses and outside taps cannot close the dialog; only Cancel or the end of
            // Send dismiss it.
            dialog.SetCancelable(false);
            dialog.RequestWindowFeature((int) WindowFeatures.NoTitle);
            dialog.SetCanceledOnTouchOutside(false);
            return dialog;
        }

        public override void OnAttach(Activity activity)
        {
            base.OnAttach(activity);
            // OnAttach runs before OnCreateView, so model is set before Send can be tapped. A host
            // that is not a PracticeActivity makes this cast throw.
            model = ((PracticeActivity)activity).FeedbackViewModel;
        }
    }
}
