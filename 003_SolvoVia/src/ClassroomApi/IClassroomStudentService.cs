/*
 * Declares the student-side classroom operations as an abstract class, so each thread can reach
 * its own implementation through instance.
 */
using System.Threading.Tasks;
using System.Threading;
using SolvoVia.Authentication.Server;
using SolvoVia.Authentication.Server.Contracts;
using SolvoVia.Synchronization;
using SolvoVia.UserData;

namespace SolvoVia.ClassroomApi
{
    public abstract class IClassroomStudentService
    {
        public abstract Task<UiClassroom> GetClassroom(string classroomToken, UserProfileData ignored);

        public abstract Task JoinClassroom(ClassroomId classroomId, UserId userId, UserProfileData ignored);

        public abstract Task LeaveClassroom(ClassroomId classroomId, UserId userId, UserProfileData ignored);

        public static ThreadLocal<IClassroomStudentService> _instance;

        /// <summary>
        /// Reads the value for the calling thread, so _instance must be assigned before the first
        /// read or this throws NullReferenceException.
        /// </summary>
        public static IClassroomStudentService instance => _instance.Value;
    }
}
