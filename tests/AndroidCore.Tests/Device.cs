using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Android.App;
using SolvoVia.Configuration;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace AndroidCore.Tests
{
    /// <summary>
    /// Starts the app once per test run as the device does, from its Application and launcher, with
    /// its data and the device's in temporary folders and no server: the address is a loopback port
    /// nothing listens on. The branding's configuration is there from an earlier version, so the app
    /// fetches it again at start; Start returns once the app shows that this failed.
    /// </summary>
    static class Device
    {
        public const string BRANDING = "Test";
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "AndroidCore.Tests-" + Guid.NewGuid().ToString("N"));

        static readonly Lazy<bool> started = new Lazy<bool>(() =>
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Environment.SetEnvironmentVariable("SOLVOVIA_SERVER_URL", $"http://127.0.0.1:{port}/");
            Environment.SetEnvironmentVariable("SOLVOVIA_DATA_DIR", Path.Combine(Folder, "app"));
            Environment.SetEnvironmentVariable("ANDROID_HOST_DATA", Path.Combine(Folder, "device"));
            Environment.SetEnvironmentVariable("SOLVOVIA_BRANDING", BRANDING);
            var configFile = Path.Combine(Folder, "app", PublisherBranding.PUBLISHER_CONFIGURATIONS_PATH, BRANDING + ".json");
            Directory.CreateDirectory(Path.GetDirectoryName(configFile));
            // Sign-up asks for the terms and a password of 6 to 12 characters.
            File.WriteAllText(configFile, "{\"branding\": {\"registration\": {\"registrationType\": \"NORMAL\"}, \"mobile\": {\"registration\": {\"agbEnabled\": true, \"requiresCharacterNumber\": true}}}}");
            Host.Start(typeof(App.SolvoViaApplication).Assembly);
            Wait(() => Host.Dialogs.FirstOrDefault());
            return true;
        });

        public static void Start() => _ = started.Value;

        /// <summary>Waits, on the UI thread's idle moments, until probe answers something.</summary>
        public static T Until<T>(Func<T> probe) where T : class
        {
            Start();
            return Wait(probe);
        }

        static T Wait<T>(Func<T> probe, int timeoutMs = 30000) where T : class
        {
            var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (true)
            {
                Host.WaitIdle();
                var result = Host.Run(probe);
                if (result != null)
                    return result;
                if (DateTime.UtcNow > deadline)
                    throw new TimeoutException("Nothing came within " + timeoutMs + " ms");
                Thread.Sleep(100);
            }
        }
    }
}
