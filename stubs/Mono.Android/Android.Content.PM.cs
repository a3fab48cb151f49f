// Stand-in for Xamarin.Android (Mono.Android): Android.Content.PM. PackageManager knows the one installed package
// (the app) and the activities the host declares.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Runtime;

namespace Android.Content.PM
{
    public abstract class PackageManager : Java.Lang.Object
    {
        public abstract PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags);
        public abstract ApplicationInfo GetApplicationInfo(string packageName, PackageInfoFlags flags);
        public abstract string GetApplicationLabel(ApplicationInfo info);
        public Java.Lang.ICharSequence GetApplicationLabelFormatted(ApplicationInfo info) => new Java.Lang.String(GetApplicationLabel(info));
        public abstract IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags);
        public abstract ResolveInfo ResolveActivity(Intent intent, PackageInfoFlags flags);
        public abstract Intent GetLaunchIntentForPackage(string packageName);
        public abstract Permission CheckPermission(string permName, string pkgName);
        public abstract bool HasSystemFeature(string name);

        public class NameNotFoundException : Android.Util.AndroidException
        {
            public NameNotFoundException() { }
            public NameNotFoundException(string name) : base(name) { }
        }
    }

    // The package manager of this process: the app's own package, and the components the host declares.
    internal sealed class LocalPackageManager : PackageManager
    {
        readonly Func<PackageInfo> package;
        readonly List<ResolveInfo> activities = new List<ResolveInfo>();

        internal LocalPackageManager(Func<PackageInfo> package) { this.package = package; }

        internal void AddActivity(ResolveInfo info) => activities.Add(info);

        PackageInfo Own(string packageName)
        {
            var p = package();
            // Any package name other than the app's throws NameNotFoundException here, whereas
            // Android finds every installed package.
            if (packageName != p.PackageName) throw new NameNotFoundException(packageName);
            return p;
        }

        public override PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) => Own(packageName);
        public override ApplicationInfo GetApplicationInfo(string packageName, PackageInfoFlags flags) => Own(packageName).ApplicationInfo;
        /// <summary>
        /// LabelRes is never read, so a label held only as a string resource is not loaded as
        /// Android would load it.
        /// </summary>
        public override string GetApplicationLabel(ApplicationInfo info) => info?.Label ?? info?.PackageName;

        /// <summary>
        /// Only the component's class name or the filter's action is matched; flags, categories and
        /// data, which Android also checks, are ignored.
        /// </summary>
        public override IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags)
        {
            if (intent.Component != null)
                return activities.Where(a => a.ActivityInfo?.Name == intent.Component.ClassName).ToList();
            return activities.Where(a => a.Filter != null && a.Filter.HasAction(intent.Action)).ToList();
        }

        /// <summary>
        /// The first match in the order the activities were added is returned, ignoring Priority
        /// and IsDefault, which Android weighs.
        /// </summary>
        public override ResolveInfo ResolveActivity(Intent intent, PackageInfoFlags flags) => QueryIntentActivities(intent, flags).FirstOrDefault();
        /// <summary>
        /// Always null here, whereas Android returns the package's launcher activity intent when it
        /// has one.
        /// </summary>
        public override Intent GetLaunchIntentForPackage(string packageName) => null;
        /// <summary>
        /// Every permission is reported granted, whatever the device would decide.
        /// </summary>
        public override Permission CheckPermission(string permName, string pkgName) => Permission.Granted;
        /// <summary>
        /// No feature is ever reported present, unlike a real device.
        /// </summary>
        public override bool HasSystemFeature(string name) => false;
    }

    public class PackageItemInfo : Java.Lang.Object
    {
        public string Name { get; set; }
        public string PackageName { get; set; }
        public int Icon { get; set; }
        public int LabelRes { get; set; }
        public string NonLocalizedLabel { get; set; }
        public Android.OS.Bundle MetaData { get; set; }
        internal string Label => NonLocalizedLabel ?? Name;
    }

    public class ApplicationInfo : PackageItemInfo
    {
        public string ClassName { get; set; }
        public string DataDir { get; set; }
        public string SourceDir { get; set; }
        public int TargetSdkVersion { get; set; }
        public int Theme { get; set; }
        public ApplicationInfoFlags Flags { get; set; }
    }

    [Flags]
    public enum ApplicationInfoFlags
    {
        System = 1, Debuggable = 2, HasCode = 4, Persistent = 8,
    }

    public class ActivityInfo : PackageItemInfo
    {
        public ApplicationInfo ApplicationInfo { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public int Theme { get; set; }
    }

    public class ResolveInfo : Java.Lang.Object
    {
        public ActivityInfo ActivityInfo { get; set; }
        public IntentFilter Filter { get; set; }
        public int Priority { get; set; }
        public bool IsDefault { get; set; }
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
        public string VersionName { get; set; }
        public int VersionCode { get; set; }
        public long FirstInstallTime { get; set; }
        public long LastUpdateTime { get; set; }
        public ApplicationInfo ApplicationInfo { get; set; }
        public IList<Signature> Signatures { get; set; }
        public IList<ActivityInfo> Activities { get; set; }
    }

    public class Signature : Java.Lang.Object
    {
        readonly byte[] signature;
        public Signature(byte[] signature) { this.signature = (byte[])signature.Clone(); }
        public Signature(string text)
        {
            signature = new byte[text.Length / 2];
            for (int i = 0; i < signature.Length; i++) signature[i] = Convert.ToByte(text.Substring(2 * i, 2), 16);
        }
        public byte[] ToByteArray() => (byte[])signature.Clone();
        public string ToCharsString() => string.Concat(signature.Select(b => b.ToString("x2")));
        public override bool Equals(object obj) => obj is Signature s && s.signature.SequenceEqual(signature);
        public override int GetHashCode() => signature.Aggregate(17, (h, b) => h * 31 + b);
    }

    [Flags]
    public enum PackageInfoFlags
    {
        Activities = 1, Receivers = 2, Services = 4, Providers = 8, Instrumentation = 16, IntentFilters = 32,
        Signatures = 64, ResolvedFilter = 64, MetaData = 128, Gids = 256, DisabledComponents = 512,
        SharedLibraryFiles = 1024, UriPermissionPatterns = 2048, Permissions = 4096, Configurations = 16384,
        MatchDefaultOnly = 65536,
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3,
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1,
        User = 2,
        Behind = 3,
        Sensor = 4,
        Nosensor = 5,
        SensorLandscape = 6,
        SensorPortrait = 7,
        ReverseLandscape = 8,
        ReversePortrait = 9,
        FullSensor = 10,
        UserLandscape = 11,
        UserPortrait = 12,
        FullUser = 13,
        Locked = 14,
    }

    [Flags]
    public enum ConfigChanges
    {
        Mcc = 1, Mnc = 2, Locale = 4, Touchscreen = 8, Keyboard = 16, KeyboardHidden = 32, Navigation = 64,
        Orientation = 128, ScreenLayout = 256, UiMode = 512, ScreenSize = 1024, SmallestScreenSize = 2048,
        LayoutDirection = 8192, FontScale = 1073741824,
    }
}
