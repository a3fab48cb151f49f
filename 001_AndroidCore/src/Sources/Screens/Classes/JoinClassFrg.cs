/*
 * Lets the user join a class with an invitation code in two steps. Pressing the keyboard's Go
 * action looks up the code through JoinClassViewModel.JoinClassroom, and on success the input area
 * is swapped for the class details. The join button then calls ConfirmJoin and shows
 * ClassJoinedMsgDlg, whose dismissal pops this screen. The view model is the state carried across
 * recreation: OnSaveInstanceState writes it as JSON and OnCreate reads it back, falling back to a
 * new instance. Both actions wrap their awaited call in SetLoading and send failures to a log
 * entry plus an error dialog.
 */
using System;
using Android.App;
using Android.Core.Sources.Base;
using Android.Core.Sources.Utils;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using SolvoVia.Common;
using Mobile.Settings;
using Mobile.Tools;

namespace Android.Core.Sources.Screens.Classes
{
    /// <summary>
    /// Join Class screen
    /// </summary>
    public class JoinClassFrg : FragmentDisp
    {
        public JoinClassFrg() { }
        /// <summary>
        /// Key for the view model JSON in the saved-instance bundle.
        /// </summary>
        public const string MODEL_ID = "MODEL_ID";

        private LinearLayout mClassDetailsContainer, mClassIdInputContainer;
        private TextView mClassDetailsLabel, mClassName, mClassNameLabel, mTeacherName, mTeacherNameLabel, mInvitationLabel, mInvitationCodeLabel, mNotesLabel;
        private Button mJoinClassBtn;
        private EditText mJoinClassInvitationCode;
        private ProgressDialogFrg mProgressDialogFrg;
        private JoinClassViewModel mModel;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // savedInstanceState is non-null only when the fragment is recreated; restoring the
            // model lets init show a class that was already looked up, because
            // pv_tempClassroomResult is then set.
            if (savedInstanceState != null)
            {
                mModel = BundleJsonHelper.ExtractObjectOrHandleNull<JoinClassViewModel>(savedInstanceState, MODEL_ID, this);
            }

            if (mModel == null)
            {
                mModel = new JoinClassViewModel();
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Get data
            var view = inflater.Inflate(Resource.Layout.join_class_frg, container, false);
            if (mModel == null)
            {
                return view;
            }

            // Get views
            mClassIdInputContainer = view.FindViewById<LinearLayout>(Resource.Id.join_class_set_class_id_container);
            mClassDetailsContainer = view.FindViewById<LinearLayout>(Resource.Id.join_class_class_details);

            mInvitationLabel = view.FindViewById<TextView>(Resource.Id.join_class_invitation_label);
            mInvitationCodeLabel = view.FindViewById<TextView>(Resource.Id.invitation_code);
            mClassDetailsLabel = view.FindViewById<TextView>(Resource.Id.class_details_label);
            mClassNameLabel = view.FindViewById<TextView>(Resource.Id.class_name_label);
            mClassName = view.FindViewById<TextView>(Resource.Id.class_name);
            mTeacherNameLabel = view.FindViewById<TextView>(Resource.Id.teacher_name_label);
            mTeacherName = view.FindViewById<TextView>(Resource.Id.teacher_name);
            mNotesLabel = view.FindViewById<TextView>(Resource.Id.join_class_note_label);
            mJoinClassBtn = view.FindViewById<Button>(Resource.Id.join_class_accept_btn);
            mJoinClassInvitationCode = view.FindViewById<EditText>(Resource.Id.join_class_invitation_code);

            // Configure Navigation Bar
            SetNavigationBarHidden(false);
            SetNavigationBarTitle(Localized.Settings.ScreenTitle);

            // Init the rest of the View
            init();
            return view;
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // Closes the soft keyboard that init opened for the code field.
            Utils.Utils.HideKeyboard(mJoinClassInvitationCode);
        }

        private void init()
        {
            (Activity as MainActivity)?.Window.SetSoftInputMode(SoftInput.AdjustNothing | SoftInput.StateHidden);

            InitFonts();

            mProgressDialogFrg = new ProgressDialogFrg();

            // Restores the details view after recreation when a class had already been looked up.
            if (mModel.pv_tempClassroomResult != null)
                showClassInfo();

            // delayed keyboard
            if (mJoinClassInvitationCode.RequestFocus())
            {
                mJoinClassInvitationCode.PostDelayed(() =>
                {
                    var inputMethodManager = Activity.GetSystemService("input_method") as InputMethodManager;
                    inputMethodManager?.ShowSoftInput(mJoinClassInvitationCode, 0);
                }, 100);
            }
            
            // Set up events
            mJoinClassInvitationCode.EditorAction += JoinClassOkAction;
            mJoinClassBtn.Click += JoinClassConfirmAction;
        }

        /// <summary>
        /// async void handler: exceptions from ConfirmJoin are caught here, and SetLoading(false)
        /// runs after both success and failure because it sits after the try/catch. The screen is
        /// popped only when the user dismisses ClassJoinedMsgDlg, not when the join call returns.
        /// </summary>
        private async void JoinClassConfirmAction(object sender, EventArgs eventArgs)
        {
            SetLoading(true);
            try
            {
                await mModel.ConfirmJoin();
                ClassJoinedMsgDlg dlg = new ClassJoinedMsgDlg(mModel);
                dlg.mDismissEvent += (a, b) => { NavigationActivity.Pop(); };
                dlg.Show(ChildFragmentManager, null);
            }
            catch (Exception exception)
            {
                HandleException(exception);
            }
            SetLoading(false);
        }
        private async void JoinClassOkAction(object sender, TextView.EditorActionEventArgs args)
        {
            // Only the Go editor action starts the lookup; this handler ignores every other
            // action.
            if (args.ActionId == Android.Views.InputMethods.ImeAction.Go)
            {
                // Network is checked before the loading dialog appears, so the early return leaves
                // nothing to dismiss.
                if (!Utils.Utils.HasNetworkConnection(Activity))
                {
                    Utils.Utils.HandleNoConnection(Activity, false);
                    return;
                }

                SetLoading(true);
                try
                {
                    // JoinClassroom yields a bool. When it is true, showClassInfo reads the class
                    // and teacher names from the model. When it is false, for example because a
                    // code was mistyped, an error message is set on the input field.
                    var joinTask = mModel.JoinClassroom(mJoinClassInvitationCode.Text);
                    await joinTask;
                    if (joinTask.Result)
                    {
                        showClassInfo();
                    }
                    else
                    {
                        mJoinClassInvitationCode.Error = Localized.Settings.MyClasses.EnterCorrectInvitationCode;
                    }
                }
                catch (Exception exception)
                {
                    HandleException(exception);
                }    
                SetLoading(false);
            }
        }
        /// <summary>
        /// Logs the full exception text under the screen's tag, then lets the shared utility show a
        /// dialog for it.
        /// </summary>
        private void HandleException(Exception exception)
        {
            Android.Util.Log.Error("JoinClassFrg", "##" + exception);
            Utils.Utils.ShowExceptionHandledDlg(exception ,Activity);
        }
        /// <summary>
        /// Assigns every label, button and hint text as well as the fonts, so it must run after the
        /// views are found in OnCreateView.
        /// </summary>
        private void InitFonts()
        {
            mInvitationLabel.applyCustomFont(FontsUtil.BaufraRegular);
            mClassDetailsLabel.applyCustomFont(FontsUtil.BaufraRegular);
            mNotesLabel.applyCustomFont(FontsUtil.BaufraRegular);
            mInvitationCodeLabel.applyCustomFont(FontsUtil.BaufraDemibold);
            mTeacherNameLabel.applyCustomFont(FontsUtil.BaufraDemibold);
            mClassNameLabel.applyCustomFont(FontsUtil.BaufraDemibold);
            mTeacherName.applyCustomFont(FontsUtil.BaufraDemibold);
            mJoinClassBtn.applyCustomFont(FontsUtil.BaufraDemibold);

            mInvitationLabel.Text = Localized.Settings.MyClasses.JoinClassInvitation;
            mInvitationCodeLabel.Text = Localized.Settings.MyClasses.InvitationCode;
            mClassNameLabel.Text = Localized.Settings.MyClasses.ClassLabel;
            mTeacherNameLabel.Text = Localized.Settings.MyClasses.TeacherLabel;
            mNotesLabel.Text = Localized.Settings.MyClasses.JoinClassNote;
            mJoinClassBtn.Text = Localized.Settings.MyClasses.JoinClassButtonTitle;
            mJoinClassInvitationCode.Hint = Localized.Settings.MyClasses.EnterInvitationCode;
        }
        public override void OnSaveInstanceState(Bundle outState)
        {
            // Serializes the whole view model, which is how a looked-up class survives recreation;
            // the JSON must round-trip through BundleJsonHelper in OnCreate.
            outState.PutString(MODEL_ID, SolvoVia.Common.Json.SerializeSimple(mModel));
            base.OnSaveInstanceState(outState);
        }
        /// <summary>
        /// Swaps the code input for the class details. The join token is wrapped in bold tags and
        /// the localized title is parsed as HTML, so a token AB12 appears in bold inside the
        /// sentence.
        /// </summary>
        private void showClassInfo()
        {
            mClassIdInputContainer.Visibility = ViewStates.Gone;
            mClassDetailsContainer.Visibility = ViewStates.Visible;
            mClassDetailsLabel.TextFormatted = Android.Text.Html.FromHtml(Localized.Settings.MyClasses.JoinClassConfirmationTitle("<b>" + mModel.JoinTokenToJoin + "</b>"));
            mClassName.Text = mModel.UserClassNameToJoin;
            mTeacherName.Text = mModel.TeacherNameToJoin;
        }

        private void SetLoading(bool enabled)
        {
            if (enabled)
            {
                mProgressDialogFrg?.Show(this.ChildFragmentManager, Localized.Common.Loading);
            }
            else
            {
                mProgressDialogFrg?.Dismiss();
            }
        }
    }
}
