using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using JallatiaPlatform.Common;
using MobileBackend.Common;
using MobileBackend.TeacherSupportApi;
using MobileBackend.UserData;
using Server;
using SolvoVia.UserData;
using SolvoVia.Configuration;
using SolvoVia.TeacherSupportApi;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Chat.Tests
{
    /// <summary>
    /// Once per test run: the messaging service in this process and the RPC server as its own process, each on a
    /// free loopback port with a fresh data folder, and the app's platform for the sample branding pointed at
    /// them (SOLVOVIA_CHAT_URL names the messaging service to the app's chat client).
    /// </summary>
    public static class TestChat
    {
        public const string PHONE = "+49 170 1234567";

        public static readonly PublisherBranding branding = PublisherBranding.Get("Sample");
        public static readonly ChatTopic topic = new ChatTopic("English");
        public static readonly CountryInfo.IsoAlpha3Code country = new CountryInfo.IsoAlpha3Code("DEU");

        private static readonly Lazy<Task> started = new Lazy<Task>(Start);

        public static MessagingService messaging;
        public static string messagingUrl;
        public static string messagingFolder;
        private static string root;
        private static System.Diagnostics.Process server;

        public static Task Started() => started.Value;

        private static string RepositoryRoot([CallerFilePath] string thisFile = "") => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(thisFile), "..", ".."));

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint) probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private static async Task Start()
        {
            root = Path.Combine(Path.GetTempPath(), "chat-tests-" + Guid.NewGuid().ToString("N"));
            var content = Path.Combine(RepositoryRoot(), "content");
            var serverUrl = $"http://127.0.0.1:{FreePort()}/";
            messagingUrl = $"tcp://127.0.0.1:{FreePort()}";
            messagingFolder = Path.Combine(root, "messaging");
            messaging = MessagingService.Start(messagingUrl, messagingFolder, content);
            Environment.SetEnvironmentVariable("SOLVOVIA_CHAT_URL", messagingUrl);

            var psi = new System.Diagnostics.ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Server.dll")) {RedirectStandardOutput = true};
            psi.Environment["SOLVOVIA_SERVER_URL"] = serverUrl;
            psi.Environment["SOLVOVIA_SERVER_DATA"] = Path.Combine(root, "server");
            psi.Environment["SOLVOVIA_CONTENT_DIR"] = content;
            psi.Environment["SOLVOVIA_CHAT_URL"] = $"tcp://127.0.0.1:{FreePort()}"; // not the one of this process
            server = System.Diagnostics.Process.Start(psi);
            server.StandardOutput.ReadLine();
            _ = server.StandardOutput.ReadToEndAsync(); // its log, read so that it never waits on a full pipe
            // As on a first run: the branding configuration is downloaded before the profile is opened, then the resources.
            await PlatformImplementation.Initialize(() => branding, e => throw e, new PlatformSettings(serverUrl, Path.Combine(root, "app")));
            await MobileResourceDownload.Initial.DownloadResources(branding, (done, total) => { }, null, e => throw e, null);
        }

        /// <summary>
        /// Once the tests are done: stops both servers and removes their data and the app's.
        /// </summary>
        public sealed class Cleanup : IDisposable
        {
            public void Dispose()
            {
                if (!started.IsValueCreated)
                    return;
                server?.Kill();
                server?.WaitForExit();
                messaging?.Dispose();
                Directory.Delete(root, true);
            }
        }

        /// <summary>
        /// The app's account (the RPC server knows the chat's user by it) and the chat signed in with PHONE.
        /// </summary>
        public static async Task<ChatClient> SignedIn()
        {
            await Started();
            if (!UserProfile.Retrieve().isLoggedIn)
            {
                var email = $"student-{Guid.NewGuid():N}@example.org";
                var registration = UserProfile.Retrieve().registrationData.SetEmail(email).SetPassword(Password.Create(email, "secret1", branding))
                    .SetFirstName("Ann").SetLastName("Lee");
                Assert.True((await UserProfile.RegisterUser(registration)).success);
            }

            var client = await ChatClient.GetInstance();
            if (!await client.IsLoggedIn())
            {
                var request = await client.SendPhoneConfirmationRequest(PHONE);
                request.SetPhoneCode(Code(PHONE));
                Assert.Equal(PhoneConfirmationResult.OK, await client.ConfirmPhoneNumber(request, country));
            }

            return client;
        }

        /// <summary>
        /// The last code the messaging service logged for the phone, where an SMS would have carried it.
        /// </summary>
        public static string Code(string phone)
        {
            var digits = new string(phone.Where(char.IsDigit).ToArray());
            return Regex.Matches(Log(), $@"Code for \+{digits} by \w+: (\d+)").Last().Groups[1].Value;
        }

        public static string Log() => File.ReadAllText(Path.Combine(messagingFolder, "messaging.log"));

        public static async Task<T> Within<T>(Task<T> task, int seconds = 10)
        {
            Assert.True(await Task.WhenAny(task, Task.Delay(TimeSpan.FromSeconds(seconds))) == task, "timed out");
            return await task;
        }
    }
}
