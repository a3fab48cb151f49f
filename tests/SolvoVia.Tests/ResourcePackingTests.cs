/*
 * Round-trips byte blocks of three sizes through compress-then-encrypt and back through
 * decrypt-then-decompress. It checks that the bytes come back unchanged and that a large
 * repetitive block packs to under half its size.
 */
using System.IO;
using System.Linq;
using System.Text;
using SolvoVia.Common;
using Xunit;

namespace SolvoVia.Tests
{
    /// <summary>
    /// Resource files travel gzip-compressed (and Rijndael-encrypted); the download
    /// (MobileResourceDownload) reads them back through AlpCrypto.Decrypt and then
    /// Compression.Decompress.
    /// </summary>
    public class ResourcePackingTests
    {
        static byte[] ReadAll(Stream stream)
        {
            using (var result = new MemoryStream())
            {
                stream.CopyTo(result);
                return result.ToArray();
            }
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        [InlineData(300000)] // several of TransformingStream's 64 KiB reads
        public void PackedResourceUnpacksToTheSameBytes(int size)
        {
            var text = string.Concat(Enumerable.Range(0, size / 20 + 1).Select(i => "sense" + i + "|Grüße\t" + (i * 7919 % 1000) + "\n"));
            var plain = Encoding.UTF8.GetBytes(text).Take(size).ToArray();

            var packed = ReadAll(new MemoryStream(plain).Compress().Encrypt());
            // Unpacking must undo the packing steps in reverse order.
            var unpacked = ReadAll(new MemoryStream(packed).Decrypt().Decompress());

            Assert.Equal(plain, unpacked);
            // Blocks under 1000 bytes are exempt from the size check, since blocks of 0 and 1
            // bytes have nothing to shrink.
            Assert.True(size < 1000 || packed.Length < plain.Length / 2);
        }
    }
}
