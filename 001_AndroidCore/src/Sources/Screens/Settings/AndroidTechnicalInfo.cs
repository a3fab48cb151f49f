/*
 * Builds a multi-line technical info text. The base class gets a stream opened from the app assets
 * at TechInfo/GitInfo.xml. InfoString joins the user id, four fixed server labels, the platform
 * version and details read from the package manager, one per line.
 */
using System.IO;
using System.Text;

using Android.Content;
using Android.OS;

using SolvoVia.Common;

using Mobile.Tools;

using PackageInfo = Android.Content.PM.PackageInfo;


namespace Android.Core.Sources.Screens.Settings
{
    /// <summary>
    /// Represents Technical info displayed in the application (in Settings).
    /// </summary>
    internal class AndroidTechnicalInfo: TechnicalInfo<Stream>
    {
        /// <summary>
        /// XML file name where we store technical info.
        /// </summary>
        public const string GitInfoFileName = "GitInfo.xml";

        /// <summary>
        /// Android context.
        /// </summary>
        readonly Context context;

        /// <summary>
        /// The asset is opened before the base constructor runs, and opening throws if the file is
        /// absent from the package's assets.
        /// </summary>
        public AndroidTechnicalInfo (Context c): base(c.Assets.Open(Path.Combine("TechInfo", GitInfoFileName)))
        {
            context = c;
        }

        /// <summary>
        /// Package info is read on every get. The version appears as name then code in parentheses,
        /// for example "2.1 (57)", and the last line joins the SDK string, the SDK enum and the
        /// release.
        /// </summary>
        public override string InfoString
        {
            get
            {
                PackageInfo pinfo = context.PackageManager.GetPackageInfo(context.PackageName, 0);
                var apiLevelSDK = $"API-{Build.VERSION.Sdk} ({Build.VERSION.SdkInt.ToString()} {Build.VERSION.Release})";
                var bundleId = context.PackageName;
                var versionName = $"{pinfo.VersionName} ({pinfo.VersionCode.ToString()})";

                var sb = new StringBuilder();
                sb.AppendLine(UserId);
                sb.AppendLine(ClassServerURL);
                sb.AppendLine(SyncServerURL);
                sb.AppendLine(AuthServerURL);
                sb.AppendLine(JallatiaServerURL);
                sb.AppendLine(Platform.versionString);
                sb.AppendLine(versionName);
                sb.AppendLine(bundleId);
                sb.AppendLine(apiLevelSDK);

                return sb.ToString();

            }
        }

        /// <summary>
        /// Each server property returns a fixed label and address rather than reading any
        /// configuration.
        /// </summary>
        string ClassServerURL 
        { 
            get 
            {
                return "Class: https://sync.example";
            } 
        }

        string SyncServerURL 
        { 
            get 
            {
                return "Sync: https://sync.example";
            } 
        }

        string AuthServerURL 
        { 
            get 
            {
                return "Auth: https://auth.example";
            } 
        }

        string JallatiaServerURL 
        { 
            get 
            {
                return "Alph: https://main.example";
            } 
        }
    }
}
