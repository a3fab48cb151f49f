using System;
using System.IO;
using System.Threading.Tasks;
using JallatiaPlatform.Common;
using Mobile.Tools;
using SolvoVia.Configuration;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Mobile.Tests
{
    /// <summary>
    /// Starts the platform once per test run the way the app does: a data folder holding the
    /// branding configuration, no reachable server, and the app's target and palette.
    /// </summary>
    static class App
    {
        const string BRANDING = "Test";

        /// <summary>The app's data folder; the user's database is UserData.sqlite in it.</summary>
        public static readonly string DataFolder = Path.Combine(Path.GetTempPath(), "Mobile.Tests-" + Guid.NewGuid().ToString("N"));

        static readonly Lazy<Task> started = new Lazy<Task>(async () =>
        {
            var configFile = Path.Combine(DataFolder, PublisherBranding.PUBLISHER_CONFIGURATIONS_PATH, BRANDING + ".json");
            Directory.CreateDirectory(Path.GetDirectoryName(configFile));
            // Sign-up's length rule for passwords is on, as a branding can ask.
            System.IO.File.WriteAllText(configFile, "{\"branding\": {\"registration\": {\"registrationType\": \"NORMAL\"}, \"mobile\": {\"registration\": {\"requiresCharacterNumber\": true}}}}");
            // The configuration is downloaded already, for this version of the app.
            System.IO.File.WriteAllText(Path.Combine(DataFolder, "resources_status"), SolvoVia.Common.Platform.versionString);
            await PlatformImplementation.Initialize(() => PublisherBranding.Get(BRANDING), e => throw e,
                new PlatformSettings("http://127.0.0.1:9/", DataFolder));
            Application.Current.InitTarget(PublisherBranding.Get(BRANDING));
            Application.Current.InitColors(new Palette());
        });

        public static Task Started() => started.Value;

        /// <summary>The branding's two colours, which the sign-in fields' states read.</summary>
        sealed class Palette : AbstractCustomColors
        {
            public override Color PrimaryCorporate => Colors.WellerelBlue;
            public override Color SecondaryCorporate => Colors.WellerelYellow;
        }
    }
}
