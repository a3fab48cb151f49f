using SolvoVia.Common;
using System.IO;
using SharpCompress.Compressors;
using SharpCompress.Compressors.BZip2;
using SharpCompress.Compressors.Deflate;
using SharpCompress.Compressors.LZMA;

namespace MobileBackend.Resources
{
  public static class PlatformResourceApiStreamFactory
  {
    public static Stream GetStreamWithMode(ResourceMode mode, string extension, Stream rawStream)
    {
      var compressionMode = mode == ResourceMode.Open
        ? CompressionMode.Decompress
        : CompressionMode.Compress;
      // Any other extension, or .xz in compress mode, returns the raw stream unchanged.
      switch (extension) {
        case ".bz2":
          return new BZip2Stream(rawStream, compressionMode, false);
        case ".gz":
          return new GZipStream(rawStream, compressionMode);
        case ".xz" when mode == ResourceMode.Open:
          return UncompressLzmaStream(rawStream);
      }
      return rawStream;
    }

    private static Stream UncompressLzmaStream(Stream compressedStream)
    {
      // An input of exactly 32 bytes is treated as holding no data and gives an empty stream.
      if (compressedStream.Length == 32) {
        return new MemoryStream();
      }
      // Xz files all start with 16 bytes that we just have to read and
      // discard. The next byte is what we want, where we skip the first
      // 7 bytes. The last 7 bytes are empty in 7-zip.
      var unknownBytes = new byte[16];
      compressedStream.Read(unknownBytes, 0, 16);
      var lzmaProperties = new byte[1];
      compressedStream.Read(lzmaProperties, 0, lzmaProperties.Length);
      // These reads assume the stream returns all the bytes requested. A short read would shift
      // the LZMA data.
      compressedStream.Read(unknownBytes, 0, 7);

      // Now we ready for reading the LZMA stream
      return new LzmaStream(lzmaProperties, compressedStream);
    }
  }
}
