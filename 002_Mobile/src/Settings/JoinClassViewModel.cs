/*
 * Backs the join-class settings on top of UserProfile. Joining takes two steps. First,
 * JoinClassroom looks up a classroom by token, stores it in pv_tempClassroomResult and reports
 * whether one was found. Then ConfirmJoin passes that stored classroom to
 * UserProfile.JoinClassroom. The other properties read the profile on each access and pick titles
 * and icons by whether the user is in a class.
 */
using System.Threading.Tasks;

using SolvoVia.Common;
using SolvoVia.UserData;

using Mobile.Tools;

using MobileBackend.UserData;

namespace Mobile.Settings
{
    public class JoinClassViewModel
    {
        /// <summary>
        /// Holds the last lookup result, which is null when the token matched nothing; each new
        /// JoinClassroom call overwrites it.
        /// </summary>
        public UiClassroom pv_tempClassroomResult { get; private set; }

        public bool IsUserInClass
        {
            get { return UserProfile.isInClassroom; }
        }

        public string UserName
        {
            get { return UserProfile.Retrieve().registrationData.nickname; }
            set { UserProfile.SetName(value); }
        }

        public string JoinTokenToJoin
        {
            // The three ToJoin properties read pv_tempClassroomResult directly, so they need a
            // successful JoinClassroom first; missing fields show a single space.
            get { return pv_tempClassroomResult.joinToken ?? " "; }
        }

        public string TeacherNameToJoin
        {
            get { return pv_tempClassroomResult.teacherName ?? " "; }
        }

        public string UserClassNameToJoin
        {
            get { return pv_tempClassroomResult.classroomName ?? " "; }
        }

        public string TeacherName
        {
            // The null-conditional gives a single space when the user has no classroom.
            get { return UserProfile.Retrieve().classroom?.teacherName ?? " "; }
        }

        public string JoinToken
        {
            get { return UserProfile.Retrieve().classroom?.joinToken ?? " "; }
        }

        public string UserClassName
        {
            get { return UserProfile.Retrieve().classroom?.classroomName ?? " "; }
        }

        public string EditButtonImagePath
        {
            get { return "Images/Navigation/edit.png"; }
        }

        public string EditConfirmButtonImagePath
        {
            get { return "Images/Navigation/checkmark.png"; }
        }

        public string LeaveClassConfirmationMessage
        {
            get { return Localization.Translate("Do you really want to leave the class '{0}'?", UserClassName); }
        }

        public string JoinClassButtonTitle
        {
            get
            {
                return IsUserInClass ? Localized.Settings.MyClasses.LeaveClass : Localized.Settings.MyClasses.JoinClass;
            }
        }

        public string JoinClassTitle
        {
            get { return Localization.Translate("Joined class with code {0}", JoinToken); }
        }

        public string ClassIconImageName
        {
            get
            {
                return IsUserInClass ? "class_yes" : "class_no";
            }
        }

        public bool RegistrationNeeded
        {
            get { return UserProfile.Retrieve().registrationData.isAnonymous; }
        }

        public async Task LeaveClassroom()
        {
            await UserProfile.LeaveClassroom();
        }

        public async Task<bool> JoinClassroom(string joinToken)
        {
            pv_tempClassroomResult = await UserProfile.GetClassroom(joinToken);

            return pv_tempClassroomResult != null;
        }

        /// <summary>
        /// Joins whatever the latest lookup stored, so call it only after JoinClassroom has
        /// returned true.
        /// </summary>
        public async Task ConfirmJoin()
        {
            await UserProfile.JoinClassroom(pv_tempClassroomResult);
        }

        public static string JoinAlertMessage(string className)
        {
            return Localization.Translate("Successfully joined the class {0}", className);
        }
    }
}
