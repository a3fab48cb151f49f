using System;
using System.IO;

namespace JallatiaPlatform.Common
{
    /// <summary>
    /// Where the app finds its servers and keeps its data, read from the environment at start-up:
    /// SOLVOVIA_SERVER_URL (every RPC service; the path carries the interface name),
    /// SOLVOVIA_DATA_DIR (downloaded resources, caches, the log and the user database) and
    /// SOLVOVIA_CHAT_URL (the messaging service of the chat, tcp://host:port).
    /// </summary>
    public class PlatformSettings
    {
        public const string DEFAULT_SERVER_URL = "http://127.0.0.1:5080/";
        public const string DEFAULT_CHAT_URL = "tcp://127.0.0.1:5081";

        public readonly string serverUrl;
        public readonly string dataFolder;

        public PlatformSettings(string serverUrl, string dataFolder)
        {
            this.serverUrl = serverUrl;
            this.dataFolder = dataFolder;
        }

        public static PlatformSettings Read()
        {
            var serverUrl = Environment.GetEnvironmentVariable("SOLVOVIA_SERVER_URL");
            var dataFolder = Environment.GetEnvironmentVariable("SOLVOVIA_DATA_DIR");
            return new PlatformSettings(
                string.IsNullOrWhiteSpace(serverUrl) ? DEFAULT_SERVER_URL : serverUrl,
                string.IsNullOrWhiteSpace(dataFolder)
                    ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".solvovia")
                    : dataFolder);
        }

        /// <summary>
        /// Read each time a chat client is made.
        /// </summary>
        public static string ReadChatUrl()
        {
            var chatUrl = Environment.GetEnvironmentVariable("SOLVOVIA_CHAT_URL");
            return string.IsNullOrWhiteSpace(chatUrl) ? DEFAULT_CHAT_URL : chatUrl;
        }
    }
}
