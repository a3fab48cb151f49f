// The local replacement for the app's servers: the start of the program and its settings.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JallatiaPlatform.Common;

namespace Server
{
    /// <summary>
    /// Where the server listens, keeps its data and finds the content, read from the environment:
    /// SOLVOVIA_SERVER_URL (the address the app calls, loopback only), SOLVOVIA_SERVER_DATA (users,
    /// synced rows, classes, reports and the log), SOLVOVIA_CONTENT_DIR (the sample content) and
    /// SOLVOVIA_FACEBOOK_TEST_ACCOUNT (the one account a Facebook sign-in can reach).
    /// </summary>
    public class ServerSettings
    {
        public const string DEFAULT_FACEBOOK_TEST_ACCOUNT = "facebook-test-user";

        public readonly string serverUrl;
        public readonly string dataFolder;
        public readonly string contentFolder;
        public readonly string facebookTestAccount;

        public ServerSettings(string serverUrl, string dataFolder, string contentFolder, string facebookTestAccount = DEFAULT_FACEBOOK_TEST_ACCOUNT)
        {
            this.serverUrl = serverUrl;
            this.dataFolder = dataFolder;
            this.contentFolder = contentFolder;
            this.facebookTestAccount = facebookTestAccount;
        }

        public static ServerSettings Read()
        {
            return new ServerSettings(
                Setting("SOLVOVIA_SERVER_URL") ?? PlatformSettings.DEFAULT_SERVER_URL,
                Setting("SOLVOVIA_SERVER_DATA") ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".solvovia-server"),
                Setting("SOLVOVIA_CONTENT_DIR") ?? FindContentFolder(),
                Setting("SOLVOVIA_FACEBOOK_TEST_ACCOUNT") ?? DEFAULT_FACEBOOK_TEST_ACCOUNT);
        }

        static string Setting(string name)
        {
            var value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrWhiteSpace(value) ? null : value;
        }

        /// <summary>
        /// The folder "content" at the repository root, looked for upwards from the binary and from
        /// the working directory.
        /// </summary>
        public static string FindContentFolder()
        {
            foreach (var start in new[] {AppContext.BaseDirectory, Directory.GetCurrentDirectory()})
                for (var folder = new DirectoryInfo(start); folder != null; folder = folder.Parent)
                    if (Directory.Exists(Path.Combine(folder.FullName, "content", "Resources", "BrandingConfigurations")))
                        return Path.Combine(folder.FullName, "content");
            return Path.Combine(Directory.GetCurrentDirectory(), "content");
        }
    }

    public static class Program
    {
        /// <summary>
        /// Serves the RPC services and the messaging service until the process is stopped;
        /// "generate-content" writes the sample content instead.
        /// </summary>
        public static async Task<int> Main(string[] args)
        {
            var settings = ServerSettings.Read();
            if (args.FirstOrDefault() == "generate-content")
            {
                PlatformImplementation.InitializeServer(settings.contentFolder, Path.Combine(Path.GetTempPath(), "solvovia-content-generator.log"));
                ContentGenerator.Run(settings.contentFolder);
                return 0;
            }
            PlatformImplementation.InitializeServer(settings.dataFolder, Path.Combine(settings.dataFolder, "platform.log"));
            using (var server = SampleServer.Start(settings))
            {
                Console.WriteLine($"Serving {settings.serverUrl} from {settings.contentFolder}, data in {settings.dataFolder}");
                await Task.WhenAll(server.running,
                    MessagingService.Run(MessagingService.ReadAddress(), Path.Combine(settings.dataFolder, "messaging"), settings.contentFolder, CancellationToken.None));
            }
            return 0;
        }
    }
}
