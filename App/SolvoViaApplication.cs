using System;
using Android.App;
using Android.Content.PM;
using Android.Core.Sources;
using Android.Runtime;
using Android.Views;
using AbstractCustomColors = Mobile.Tools.AbstractCustomColors;
using Color = Mobile.Tools.Color;

namespace App
{
    /// <summary>
    /// The app's Application: sets 001 up for the branding, licence key and crash-report id read from
    /// the environment (SOLVOVIA_BRANDING, default "Sample"; SOLVOVIA_LICENSE_KEY and
    /// SOLVOVIA_APPCENTER_ID, default empty), gives it the app's palette and names the main activity.
    /// </summary>
    [Application]
    public class SolvoViaApplication : Application
    {
        public SolvoViaApplication(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();
            Main.Instance.SetUp(Setting("SOLVOVIA_LICENSE_KEY", ""), Setting("SOLVOVIA_APPCENTER_ID", ""), Setting("SOLVOVIA_BRANDING", "Sample"), this);
            Main.Instance.SetupApplicationColors(new Palette());
            Main.Instance.MainActivityType = typeof(AppMainActivity);
        }

        /// <summary>The app's two corporate colours: the blue of its resources (primary_blue) and amber.</summary>
        sealed class Palette : AbstractCustomColors
        {
            public override Color PrimaryCorporate => Color.FromRGB(30, 136, 229);
            public override Color SecondaryCorporate => Color.FromRGB(255, 179, 0);
        }

        static string Setting(string name, string fallback)
        {
            var value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrWhiteSpace(value) ? fallback : value;
        }
    }

    /// <summary>The app's main activity: 001's MainActivity, declared as the app's own.</summary>
    [Activity(Theme = "@style/MainActTheme", MainLauncher = false, ScreenOrientation = ScreenOrientation.Portrait, LaunchMode = LaunchMode.SingleTask, WindowSoftInputMode = SoftInput.AdjustNothing)]
    public class AppMainActivity : MainActivity
    {
    }
}
