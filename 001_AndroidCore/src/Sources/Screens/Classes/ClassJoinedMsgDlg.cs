using System;
using Android.App;
using Android.Content;
using Android.Core.Sources.Utils;
using Android.OS;
using Mobile.Settings;
using Mobile.Tools;

namespace Android.Core.Sources.Screens.Classes
{
    /// <summary>
    /// Message shown once a class is joined: which class and teacher, and that the class word
    /// lists will appear on the home screen. However it closes, mDismissEvent is raised.
    /// </summary>
    public class ClassJoinedMsgDlg : Android.Support.V4.App.DialogFragment
    {
        public event EventHandler mDismissEvent;

        private readonly JoinClassViewModel mModel;

        /// <summary>
        /// Constructor for recreation by the system; mModel stays null, so OnCreateDialog would
        /// throw.
        /// </summary>
        public ClassJoinedMsgDlg()
        {
        }

        /// <summary>
        /// The model must hold the class just joined, which it keeps after ConfirmJoin.
        /// </summary>
        public ClassJoinedMsgDlg(JoinClassViewModel model)
        {
            mModel = model;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var message = Localized.Settings.MyClasses.ClassJoined(mModel.UserClassNameToJoin, mModel.TeacherNameToJoin)
                + "\n\n" + Localized.Settings.MyClasses.ClassCoursebooksWillAppear;
            return new AlertDialog.Builder(Activity)
                .SetMessage(FontsUtil.getFontStyledString(message, FontsUtil.BaufraRegular))
                .SetPositiveButton(Localized.Settings.MyClasses.JoinFinish, (sender, args) => { })
                .Create();
        }

        public override void OnDismiss(IDialogInterface dialog)
        {
            base.OnDismiss(dialog);
            mDismissEvent?.Invoke(this, EventArgs.Empty);
        }
    }
}
