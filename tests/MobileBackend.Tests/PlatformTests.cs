/*
 * Checks the platform that TestPlatform starts once: initialisation, the RPC clients' HTTP
 * exchange, resource files and the file cache. The RPC tests open a TcpListener on the port the
 * clients were given and start a call. AnswerOneCall then acts as the server for the matching
 * request before the listener is stopped. The platform is static and shared, so the test that
 * breaks initialisation starts it again with the shared settings before it ends.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using JallatiaPlatform.Common;
using MobileBackend.UserData;
using SolvoVia.Common;
using SolvoVia.Web;
using Xunit;

namespace MobileBackend.Tests
{
    public class PlatformTests
    {
        [Fact]
        public async Task Initialize_OpensAUserProfileForTheBranding()
        {
            var settings = await TestPlatform.Started();

            Assert.True(PlatformImplementation.IsInitialized());
            Assert.Equal(TestPlatform.BRANDING, UserProfile.Retrieve().registrationData.publisherBranding.value);
            // The user's database is created in the data folder the settings name.
            Assert.True(File.Exists(Path.Combine(settings.dataFolder, "UserData.sqlite")));
        }

        [Fact]
        public async Task Initialize_ReportsAnUnusableDataFolderThroughOnError()
        {
            var settings = await TestPlatform.Started();
            var blockingFile = Path.Combine(settings.dataFolder, "not-a-folder");
            // A file placed where a folder should be makes the nested data path impossible to
            // create.
            File.WriteAllText(blockingFile, "");
            Exception reported = null;

            // The error is expected to reach the onError callback, not to be thrown from this
            // await.
            await PlatformImplementation.Initialize(() => UserProfile.publisherBranding, e => reported = e,
                new PlatformSettings(settings.serverUrl, Path.Combine(blockingFile, "data")));

            Assert.IsAssignableFrom<IOException>(reported);
            Assert.False(PlatformImplementation.IsInitialized());
            // Restores the shared platform for the tests that run after this one.
            await TestPlatform.Initialize(settings);
        }

        [Fact]
        public async Task RpcCall_PostsNamedParametersAndDecodesTheReply()
        {
            await TestPlatform.Started();
            var listener = new TcpListener(IPAddress.Loopback, TestPlatform.serverPort);
            listener.Start();
            try
            {
                // The call is started before the listener is served, so its task completes only
                // once AnswerOneCall replies.
                var call = AuthenticationServiceClient.instance.CheckEmailIsFree("ann@example.org");
                var request = await AnswerOneCall(listener, "/IAuthenticationService/CheckEmailIsFree", "200 OK", "true");

                Assert.True(await call);
                Assert.StartsWith("POST /IAuthenticationService/CheckEmailIsFree HTTP/1.1", request);
                // The named parameter travels as one JSON object in the POST body.
                Assert.EndsWith("{\"email\":\"ann@example.org\"}", request);
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public async Task RpcCall_GoneMeansAnObsoleteServer()
        {
            await TestPlatform.Started();
            var listener = new TcpListener(IPAddress.Loopback, TestPlatform.serverPort);
            listener.Start();
            try
            {
                var call = AuthenticationServiceClient.instance.CheckEmailIsFree("ann@example.org");
                await AnswerOneCall(listener, "/IAuthenticationService/CheckEmailIsFree", "410 Gone", "");

                // A 410 Gone reply is expected to surface as an RpcClientException with the
                // OBSOLETE_SERVER message.
                var error = await Assert.ThrowsAsync<RpcClientException>(() => call);
                Assert.Equal(RpcClientException.UiMessage.OBSOLETE_SERVER, error.uiMessage);
            }
            finally
            {
                listener.Stop();
            }
        }

        /// <summary>
        /// Answers the first request for path with the given status and body, and refuses any other
        /// call the app makes meanwhile (a background sync, for example). Returns the request as read.
        /// </summary>
        private static async Task<string> AnswerOneCall(TcpListener listener, string path, string status, string body)
        {
            while (true)
            {
                using (var client = await listener.AcceptTcpClientAsync())
                {
                    var stream = client.GetStream();
                    var header = new StringBuilder();
                    // Reads the header one byte at a time up to the blank line, so no body byte is
                    // consumed. Each byte becomes one char, which holds for ASCII headers.
                    while (!header.ToString().EndsWith("\r\n\r\n"))
                        header.Append((char) stream.ReadByte());
                    // Takes the body length from the Content-Length header; 15 is the length of
                    // "Content-Length:". A request without that header makes First throw.
                    var length = int.Parse(header.ToString().Split("\r\n").First(l => l.StartsWith("Content-Length:")).Substring(15).Trim());
                    var content = new byte[length];
                    // ReadAsync may return fewer bytes than asked for, so it loops until the whole
                    // body is in.
                    for (var read = 0; read < length;)
                        read += await stream.ReadAsync(content, read, length - read);
                    var request = header + Encoding.UTF8.GetString(content);

                    var matches = request.StartsWith("POST " + path + " ");
                    // Any other request gets an empty 503 and the loop accepts the next
                    // connection. Content-Length is counted in UTF-8 bytes, not characters.
                    var reply = matches ? $"HTTP/1.1 {status}\r\nContent-Length: {Encoding.UTF8.GetByteCount(body)}\r\n\r\n{body}" : "HTTP/1.1 503 Busy\r\nContent-Length: 0\r\n\r\n";
                    var replyBytes = Encoding.UTF8.GetBytes(reply);
                    await stream.WriteAsync(replyBytes, 0, replyBytes.Length);
                    if (matches)
                        return request;
                }
            }
        }

        [Theory]
        [InlineData("Notes/plain.txt")]
        [InlineData("Notes/packed.txt.gz")]
        public async Task Resources_AreWrittenAndReadBack(string name)
        {
            var settings = await TestPlatform.Started();
            var resource = new ResourceName(name);

            using (var writer = Platform.GetTextResourceWriter(resource, ResourceMode.Create))
                writer.Write("the quick brown fox");
            using (var reader = Platform.GetTextResourceReader(resource))
                Assert.Equal("the quick brown fox", reader.ReadToEnd());

            Assert.True(Platform.resources.ResourceExists(resource));
            var stored = File.ReadAllBytes(Path.Combine(settings.dataFolder, name));
            // Gzip data starts with the bytes 0x1f 0x8b, so only the .gz resource is stored
            // compressed, yet both read back as the same plain text.
            Assert.Equal(name.EndsWith(".gz"), stored[0] == 0x1f && stored[1] == 0x8b);
        }

        [Fact]
        public async Task CachedFile_IsLoadedOnce()
        {
            await TestPlatform.Started();
            var loads = 0;
            Task<Stream> Load()
            {
                loads++;
                return Task.FromResult<Stream>(new MemoryStream(Encoding.UTF8.GetBytes("picture")));
            }

            // Both calls use the same key, so the second must be served from the cache without
            // calling Load.
            var first = await Platform.resources.GetCachedFile("media|cover.png", Load);
            var second = await Platform.resources.GetCachedFile("media|cover.png", Load);

            Assert.Equal(first, second);
            Assert.Equal(1, loads);
            // The cached result is a file path whose file holds the loaded bytes.
            Assert.Equal("picture", File.ReadAllText(first));
        }
    }
}
