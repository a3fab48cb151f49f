using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using JallatiaPlatform.Common;
using MobileBackend.Common;
using SolvoVia.Configuration;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Server.Tests
{
    /// <summary>
    /// Once per test run: the server on a free loopback port with a fresh data folder and the
    /// repository's content, started as the server program starts it, and the app's platform
    /// pointed at it, which downloads the branding configuration and then the resources as on a
    /// first run.
    /// </summary>
    public static class TestServer
    {
        public static readonly PublisherBranding branding = PublisherBranding.Get("Sample");

        private static readonly Lazy<Task<ServerSettings>> started = new Lazy<Task<ServerSettings>>(Start);

        public static Task<ServerSettings> Started() => started.Value;

        public static string contentFolder => Path.Combine(RepositoryRoot(), "content");

        private static string RepositoryRoot([CallerFilePath] string thisFile = "") => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(thisFile), "..", ".."));

        private static async Task<ServerSettings> Start()
        {
            var root = Path.Combine(Path.GetTempPath(), "server-tests-" + Guid.NewGuid().ToString("N"));
            AppDomain.CurrentDomain.ProcessExit += (sender, args) => Directory.Delete(root, true);
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var url = $"http://127.0.0.1:{((IPEndPoint) probe.LocalEndpoint).Port}/";
            probe.Stop();
            var app = new PlatformSettings(url, Path.Combine(root, "app"));
            var settings = new ServerSettings(url, Path.Combine(root, "server"), contentFolder);

            PlatformImplementation.InitializeServer(settings.dataFolder, Path.Combine(settings.dataFolder, "platform.log"));
            SampleServer.Start(settings);
            await PlatformImplementation.Initialize(() => branding, e => throw e, app);
            await MobileResourceDownload.Initial.DownloadResources(branding, (done, total) => { }, null, e => throw e, null);
            return settings;
        }
    }
}
