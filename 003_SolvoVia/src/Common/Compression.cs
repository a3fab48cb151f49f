/*
 * Adds GZip extension methods to streams: Decompress wraps the source in a decompressing
 * GZipStream, and Compress passes data through a TransformingStream driven by
 * CompressingTransformer.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace SolvoVia.Common {
   public static class Compression {
      public static Stream Compress(this Stream original) {
         return new TransformingStream(original, new CompressingTransformer());
      }

      public static Stream Decompress(this Stream original) {
         return new GZipStream(original, CompressionMode.Decompress);
      }

      class CompressingTransformer : IStreamTransformer {
         readonly Stream compressor;
         readonly MemoryStream outputStream = new MemoryStream();

         public CompressingTransformer() {
            // The compressor writes into outputStream and leaves it open, so FinalizeRead can
            // still read it after disposing the compressor.
            compressor = new GZipStream(outputStream, CompressionLevel.Optimal, true);
         }

         public override ArraySegment<byte> Read(ArraySegment<byte> buff) {
            compressor.Write(buff.Array, buff.Offset, buff.Count);
            if (outputStream.Length > 0) {
               var result = outputStream.ToArray();
               // Each call returns only the bytes produced since the previous one; an empty
               // segment means GZip is still buffering.
               outputStream.SetLength(0);
               return new ArraySegment<byte>(result);
            }
            return new ArraySegment<byte>();
         }

         public override ArraySegment<byte> FinalizeRead(out bool callAgain) {
            callAgain = false;
            // Disposing flushes buffered data and the GZip trailer, so one call returns the rest
            // and callAgain stays false.
            compressor.Dispose();
            return new ArraySegment<byte>(outputStream.ToArray());
         }

         public override void Dispose() {
            compressor?.Dispose();
         }
      }
   }
}
