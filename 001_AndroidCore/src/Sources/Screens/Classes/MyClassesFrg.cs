/*
 * Shows whether the user is in a class: either an empty state with a join button, or the joined
 * class with its name, teacher and token and a leave button. A new JoinClassViewModel is made in
 * each OnCreateView and read again in OnResume and in DidAppearFromBackStack, so the screen is
 * redrawn from the model each time it comes back. Joining either asks the user to register first
 * or pushes JoinClassFrg. Leaving asks for confirmation, awaits LeaveClassroom and switches to the
 * empty state.
 */
using Android.App;
using Android.Content;
using Android.Core.Sources.Base;
using Android.Core.Sources.Utils;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using static Mobile.Core.Tools.CommonResources;
using Mobile.Settings;
using Mobile.Tools;
using System;

namespace Android.Core.Sources.Screens.Classes
{
    public class MyClassesFrg : FragmentDisp
    {
        public MyClassesFrg() { }
        private LinearLayout mEmptyContainer, mJoinedContainer;
        private TextView mEmptyLabel, mClassJoinedLabel, mClassNameLabel, mClassName, mTeacherNameLabel, mTeacherName;
        private Button mJoinClassBtn, mLeaveClassBtn;
        private ProgressDialogFrg mProgressDialogFrg;
        /// <summary>
        /// Created in init; OnResume and DidAppearFromBackStack read it, so the view must have been
        /// created before either runs.
        /// </summary>
        private JoinClassViewModel mModel;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Get data
            var view = inflater.Inflate(Resource.Layout.my_classes_frg, container, false);

            // Init members
            mEmptyContainer = view.FindViewById<LinearLayout>(Resource.Id.my_classes_empty_container);
            mJoinedContainer = view.FindViewById<LinearLayout>(Resource.Id.my_classes_joined_container);
            mEmptyLabel = view.FindViewById<TextView>(Resource.Id.my_classes_empty_label);
            mClassJoinedLabel = view.FindViewById<TextView>(Resource.Id.class_details_label);

            mClassNameLabel = view.FindViewById<TextView>(Resource.Id.class_name_label);
            mClassName = view.FindViewById<TextView>(Resource.Id.class_name);
            mTeacherNameLabel = view.FindViewById<TextView>(Resource.Id.teacher_name_label);
            mTeacherName = view.FindViewById<TextView>(Resource.Id.teacher_name);
            mJoinClassBtn = view.FindViewById<Button>(Resource.Id.my_classes_join_class_btn);
            mLeaveClassBtn = view.FindViewById<Button>(Resource.Id.my_classes_leave_class_btn);

            // Configure Navigation Bar
            SetNavigationBarHidden(false);
            SetNavigationBarTitle(Localized.Settings.ScreenTitle);

            // Init the rest of the View
            init();            
            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
            // Re-reads IsUserInClass on every resume and redraws both containers and all texts to
            // match.
            showClassInfo(mModel.IsUserInClass);
        }

        /// <summary>
        /// Same refresh as OnResume, run on the FragmentDisp back-stack callback.
        /// </summary>
        public override void DidAppearFromBackStack()
        {
            base.DidAppearFromBackStack();
            showClassInfo(mModel.IsUserInClass);
        }

        private void init()
        {
            InitFontsAndLabels();

            mProgressDialogFrg = new ProgressDialogFrg();

            mModel = new JoinClassViewModel();
            mJoinClassBtn.Text = mModel.JoinClassButtonTitle;
            // The initial state is also set here. showClassInfo(true) fills in the class data,
            // while the empty branch only toggles visibility, because the empty state shows no
            // class data.
            if (mModel.IsUserInClass)
            {
                showClassInfo(true);
            }
            else
            {
                mEmptyContainer.Visibility = ViewStates.Visible;
                mJoinedContainer.Visibility = ViewStates.Gone;
            }

            mJoinClassBtn.Click += (a, b) =>
            {
                // When RegistrationNeeded is set, a two-button dialog offers registration: OK
                // starts the registration activity if the host is a MainActivity, and Cancel just
                // dismisses. Otherwise JoinClassFrg is pushed.
                if (mModel.RegistrationNeeded)
                {
                    var dialog = Utils.Utils.CreateDialog(Activity, Localized.Settings.MyClasses.RegisterNowToJoinClassTitle, Localized.Settings.MyClasses.RegisterNowToJoinClassQuestion, (c, d) =>
                    {
                        (Activity as MainActivity)?.StartRegistrationActivity();
                    }, Mobile.Core.Tools.CommonResources.ButtonText.Ok);

                    dialog.SetButton2(Mobile.Core.Tools.CommonResources.ButtonText.Cancel, (e, f) =>
                    {
                        dialog.Dismiss();
                    });

                    Utils.Utils.AdjustDialogStyleAndShow(dialog, Activity);
                }
                else
                    NavigationActivity.PushFragment(new JoinClassFrg());
            };
            mLeaveClassBtn.Click += LeaveClassAction;
        }

        private void LeaveClassAction(object o, EventArgs eventArgs)
        {
            // The first button, No, only dismisses. The second, Leave, awaits LeaveClassroom in an
            // async lambda; SetLoading(false) and showClassInfo(false) come after the try/catch,
            // so both run whether the call succeeded or failed.
            var dlg = Utils.Utils.CreateDialog(Activity, null, mModel.LeaveClassConfirmationMessage, (sender, args) =>
            {
                ((Dialog)sender).Dismiss();
            }, Mobile.Core.Tools.CommonResources.ButtonText.No, async (a, b) =>
              {       
                  SetLoading(true);
                  try
                  {
                      await mModel.LeaveClassroom();
                  }
                  catch (Exception exception)
                  {
                      HandleException(exception);
                  }
                  
                  SetLoading(false);
                  showClassInfo(false);
              }, Mobile.Core.Tools.CommonResources.ButtonText.Leave);
            // The dialog is created with a null title, and its title area is removed as well.
            dlg.RequestWindowFeature((int)WindowFeatures.NoTitle);

            Utils.Utils.AdjustDialogStyleAndShow(dlg, Activity);
        }
        private void HandleException(Exception exception)
        {
            Log.Error("MyClassesFrg", "##" + exception);
            Utils.Utils.ShowExceptionHandledDlg(exception, Activity);
        }
        private void InitFontsAndLabels()
        {
            mEmptyLabel.applyCustomFont(FontsUtil.BaufraRegular);
            mClassJoinedLabel.applyCustomFont(FontsUtil.BaufraRegular);
            mTeacherNameLabel.applyCustomFont(FontsUtil.BaufraDemibold);
            mClassNameLabel.applyCustomFont(FontsUtil.BaufraDemibold);
            mTeacherName.applyCustomFont(FontsUtil.BaufraDemibold);
            mJoinClassBtn.applyCustomFont(FontsUtil.BaufraDemibold);

            mClassNameLabel.Text = Localized.Settings.MyClasses.ClassLabel;
            mTeacherNameLabel.Text = Localized.Settings.MyClasses.TeacherLabel;
            mEmptyLabel.Text = Localized.Settings.MyClasses.NoClasses;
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

        /// <summary>
        /// show picks which container is visible. The texts are filled from the model in either
        /// case, so the joined container holds the current values whenever it appears.
        /// </summary>
        private void showClassInfo(bool show)
        {
            mEmptyContainer.Visibility = show ? ViewStates.Gone : ViewStates.Visible;
            mJoinedContainer.Visibility = show ? ViewStates.Visible : ViewStates.Gone;
            mJoinClassBtn.Text = mModel.JoinClassButtonTitle;
            mClassName.Text = mModel.UserClassName;
            mTeacherName.Text = mModel.TeacherName;
            mLeaveClassBtn.Text = mModel.JoinClassButtonTitle;
            // JoinToken is wrapped in bold tags and the localized sentence is parsed as HTML, so
            // the token shows in bold.
            mClassJoinedLabel.TextFormatted = Html.FromHtml(Localized.Settings.MyClasses.JoinedClassToken("<b>" + mModel.JoinToken + "</b>"));
        }
    }
}
