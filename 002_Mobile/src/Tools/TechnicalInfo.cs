/*
 * Base for build-info text: the constructor loads Git details once from the source, and the
 * getters hand subclasses the short hash, branch and recorded build time; NowDate gives that build
 * time, not the clock's.
 */
namespace Mobile.Tools
{
    public abstract class TechnicalInfo<T>
    {
        #region Private Properties
        readonly GitInfo GitInformation;
        #endregion

        #region Public Properties
        public abstract string InfoString { get; }
        #endregion

        protected TechnicalInfo(T source)
        {
            GitInformation = GitInfoXMLLoader<T>.Load(source);
        }

        protected string UserId { get => MobileBackend.UserData.UserProfile.Retrieve().registrationData.userId.value; }
        protected string GitHash { get => GitInformation.ShortHash; }
        protected string GitBranch { get => GitInformation.BranchName; }
        protected string NowDate { get => GitInformation.BuildTime; }
    }
}
