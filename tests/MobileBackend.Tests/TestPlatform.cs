/*
 * Creates a fresh temporary data folder holding the test branding, a resources status file and an
 * empty coursebook document, then initialises the platform on it once per run. Every caller awaits
 * the same Lazy task and gets the same settings. Tests run one at a time because they all share
 * this static platform.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using JallatiaPlatform.Common;
using SolvoVia.Configuration;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MobileBackend.Tests
{
    /// <summary>
    /// Starts the app's platform once per test run, on a temporary data folder holding the plainest
    /// branding configuration, with every RPC client pointed at a free loopback port.
    /// </summary>
    public static class TestPlatform
    {
        public const string BRANDING = "Test";

        /// <summary>
        /// Four phases of 0, 1, 3 and 7 days: the first is the activation phase and the next two
        /// are learning phases.
        /// </summary>
        private const string BRANDING_JSON = @"{""branding"": {""mobile"": {}, ""camenaCountries"": [], ""practiceWorkflow"": {
            ""activationPhaseCount"": 1, ""learningPhaseCount"": 2, ""addToPersonalDictionaryStartPhase"": 0,
            ""phases"": [{""durationDays"": 0, ""exerciseType"": ""SENSE_CARD_PRESENTATION""}, {""durationDays"": 1, ""exerciseType"": ""GAP_EXERCISE""},
                         {""durationDays"": 3, ""exerciseType"": ""GAP_EXERCISE""}, {""durationDays"": 7, ""exerciseType"": ""GAP_EXERCISE""}]}}}";

        private static readonly Lazy<Task<PlatformSettings>> started = new Lazy<Task<PlatformSettings>>(Start);

        public static Task<PlatformSettings> Started() => started.Value;

        /// <summary>
        /// Any initialisation error is rethrown, so a broken setup fails the test that awaits it.
        /// </summary>
        public static Task Initialize(PlatformSettings settings) =>
            PlatformImplementation.Initialize(() => PublisherBranding.Get(BRANDING), e => throw e, settings);

        /// <summary>
        /// Blocks on the start task to read the port the clients were given.
        /// </summary>
        public static int serverPort => new Uri(started.Value.Result.serverUrl).Port;

        private static async Task<PlatformSettings> Start()
        {
            var dataFolder = Path.Combine(Path.GetTempPath(), "mobilebackend-tests-" + Guid.NewGuid().ToString("N"));
            var configFolder = Path.Combine(dataFolder, PublisherBranding.PUBLISHER_CONFIGURATIONS_PATH);
            Directory.CreateDirectory(configFolder);
            File.WriteAllText(Path.Combine(configFolder, BRANDING + ".json"), BRANDING_JSON);
            // Marks the configuration as already downloaded for this version of the app.
            File.WriteAllText(Path.Combine(dataFolder, "resources_status"), SolvoVia.Common.Platform.versionString);
            // The downloaded coursebook content, here with no coursebooks.
            Directory.CreateDirectory(Path.Combine(dataFolder, "TextDb/SubjectContent", BRANDING));
            File.WriteAllText(Path.Combine(dataFolder, "TextDb/SubjectContent", BRANDING, "documents.text"), "");

            // Port 0 lets the system pick a free port. The probe is stopped at once, so nothing
            // listens there until a test opens its own listener and calls fail meanwhile.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint) probe.LocalEndpoint).Port;
            probe.Stop();

            var settings = new PlatformSettings($"http://127.0.0.1:{port}/", dataFolder);
            await Initialize(settings);
            return settings;
        }
    }
}
