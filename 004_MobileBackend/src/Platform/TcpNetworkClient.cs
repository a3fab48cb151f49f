/*
 * Wraps one TCP connection and its stream, plain or TLS, for line-based text exchange and raw
 * stream access; disposing closes both.
 */
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using SolvoVia.Common;

namespace JallatiaPlatform.Common
{
    /// <summary>
    /// One TCP connection. Lines are read a byte at a time, so the body that follows a header
    /// stays in the stream for INetworkClient.Read.
    /// </summary>
    public class TcpNetworkClient : INetworkClient
    {
        private readonly TcpClient client;
        private readonly Stream clientStream;

        public TcpNetworkClient(TcpClient client, Stream stream)
        {
            this.client = client;
            clientStream = stream;
        }

        public override string remoteEndpointString => client.Client.RemoteEndPoint?.ToString();

        public override string remoteEndpointAddressString => remoteEndpointString?.Substring("", ":", false, true);

        public override Stream stream => clientStream;

        public override async Task<string> ReadLine()
        {
            var line = new MemoryStream();
            var buffer = new byte[1];
            // Stops at "\n" or at the end of the stream; at the end, the partial line is returned,
            // or an empty string if nothing was read.
            while (await clientStream.ReadAsync(buffer, 0, 1).ConfigureAwait(false) == 1 && buffer[0] != '\n')
                line.WriteByte(buffer[0]);
            // Decoding after all bytes are collected keeps multi-byte UTF-8 characters whole;
            // trimming a trailing "\r" handles both CRLF and LF lines.
            return Encoding.UTF8.GetString(line.ToArray()).TrimEnd('\r');
        }

        public override Task WriteLine(string line)
        {
            // Every line goes out ended by CRLF, as HTTP expects.
            var bytes = Encoding.UTF8.GetBytes(line + "\r\n");
            return clientStream.WriteAsync(bytes, 0, bytes.Length);
        }

        public override Task Write(Stream source)
        {
            return source.CopyToAsync(clientStream);
        }

        public override void Dispose()
        {
            clientStream.Dispose();
            client.Dispose();
        }
    }
}
