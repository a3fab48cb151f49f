/*
 * Encodes integers, strings and byte records in a compact binary form. Integers are stored as
 * seven-bit groups, low group first, and the top bit of each byte marks that more follow. Strings
 * are one byte per character, or UTF-8 behind a marker byte, and end in a zero byte. Records
 * escape their special bytes and end in RECORD_TERMINATOR. The integer and string readers take a
 * Buffer that tracks position, and ReadEscapedRecord reads a Stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace SolvoVia.Common {
   public static class JallatiaBitConverter {
      private static readonly Encoding utf8 = Encoding.UTF8;

      /// <summary>
      /// A byte array with a read cursor; ReadInteger and ReadString continue from position and
      /// advance it.
      /// </summary>
      public class Buffer {
         public readonly byte[] data;
         public int position = 0;
         public Buffer(byte[] data) {
            this.data = data;
         }

         public byte ReadByte() {
            return data[position++];
         }
      }

      private const byte ESCAPE_SYMBOL = 0xFE;
      private const byte RECORD_TERMINATOR = 0xFF;

      /// <summary>
      /// Per-thread scratch space; sixteen bytes cover the ten that a 64-bit value can need.
      /// </summary>
      private static readonly ThreadLocal<byte[]> byteBuffer = new ThreadLocal<byte[]>(() => new byte[16]);
      private static void SetTrueBit(byte[] bytes, int bitNumber) {
         var globalIndex = bitNumber / 8;
         bitNumber %= 8;
         bytes[globalIndex] |= (byte)(1 << bitNumber);
      }

      /// <summary>
      /// Writes one integer to an output stream in a specific, binary, encoding.
      /// </summary>
      public static void WriteInteger(Stream outputStream, int value) {
         // A negative int is sign-extended, so -1 becomes 2^64-1 and takes ten bytes.
         WriteInteger(outputStream, (ulong)value);
      }

      /// <summary>
      /// Writes one integer to an output stream in a specific, binary, encoding.
      /// </summary>
      public static void WriteInteger(Stream outputStream, long value) {
         WriteInteger(outputStream, (ulong)value);
      }

      public static void WriteString(Stream outputStream, string value) {
         // heuristics: try interpreting it as ANSI, whether it's ok
         bool isAscii = true;
         // Characters below 0xFF fit in one byte each, and the limit keeps the first byte from
         // equalling the UTF-8 marker that ReadString checks.
         for (int i = 0; i < value.Length && isAscii; i++) {
            const char recordTerminatorChar = (char)RECORD_TERMINATOR;
            isAscii &= value[i] < recordTerminatorChar;
         }
         byte[] bytes;
         if (isAscii) {
            bytes = new byte[value.Length];
            for (int i = 0; i < value.Length; i++) {
               bytes[i] = (byte)value[i];
            }
         } else {
            outputStream.WriteByte(RECORD_TERMINATOR);
            bytes = utf8.GetBytes(value);
         }
         outputStream.Write(bytes, 0, bytes.Length);
         outputStream.WriteByte(0);
      }

      /// <summary>
      /// Writes one integer to an output stream in a specific, binary, encoding.
      /// </summary>
      public static void WriteInteger(Stream outputStream, ulong value) {
         var bytes = byteBuffer.Value;
         Array.Clear(bytes, 0, bytes.Length);
         int numBits = 0;
         while (value != 0) {
            if ((value & 1) != 0)
               SetTrueBit(bytes, numBits);
            // After each byte's seventh data bit, if higher bits remain, bit 7 of that byte is set
            // as the continuation flag and the next data bit starts the next byte: 128 becomes
            // 0x80 0x01, and 127 stays 0x7F.
            if ((numBits + 2) % 8 == 0 && value > 1) {
               numBits++;
               SetTrueBit(bytes, numBits);
            }
            value >>= 1;
            numBits++;
         }
         // Zero still writes one zero byte, since numBits stays 0.
         int numBytes = numBits / 8 + 1;

         outputStream.Write(bytes, 0, numBytes);
      }

      /// <summary>
      /// Reads one integer from an input stream in a specific, binary, encoding.
      /// </summary>
      public static ulong ReadInteger(Buffer inputStream) {
         int numBits = 0;
         ulong result = 0;
         int b;
         do {
            b = inputStream.ReadByte();
            if (b == -1) {
               throw new InvalidOperationException("Unexpected end of stream encountered");
            }
            // Seven data bits are taken per byte, and what is left in b is the continuation bit
            // that decides whether to read on: 0x80 0x01 gives 1 shifted left by 7, that is 128.
            for (int bitReadPerByte = 0; bitReadPerByte <= 6; bitReadPerByte++) {
               if ((b & 0x01) != 0) {
                  result |= ((ulong)1 << numBits);
               }
               b >>= 1;
               numBits++;
            }
         } while (b != 0);

         return result;
      }

      public static List<byte> ReadEscapedRecord(Stream inputStream) {
         var result = new List<byte>();
         while (true) {
            int read = inputStream.ReadByte();
            // End of stream before any byte gives null as a clean end; inside a record it is an
            // error.
            if (read == -1) {
               if (result.Any())
                  throw new InvalidOperationException("Unexpected end of stream encountered");
               else
                  return null;
            }
            // The byte after an escape is kept as data, even when it is a terminator.
            if (read == ESCAPE_SYMBOL) {
               read = inputStream.ReadByte();
            } else if (read == RECORD_TERMINATOR) {
               break;
            }
            result.Add((byte)read);
         }
         return result;
      }

      public static void WriteEscapedRecord(byte[] buffer, Stream outputStream) {
         foreach (var b in buffer) {
            // {0x01, 0xFF} is written as 01 FE FF FF.
            if (b == RECORD_TERMINATOR || b == ESCAPE_SYMBOL) {
               outputStream.WriteByte(ESCAPE_SYMBOL);
            }
            outputStream.WriteByte(b);
         }
         outputStream.WriteByte(RECORD_TERMINATOR);
      }

      public static string ReadString(Buffer stream) {
         var mark = stream.ReadByte();
         // Without the marker, the byte just read was the first character, so the cursor steps
         // back onto it.
         if (mark != RECORD_TERMINATOR) {
            stream.position--;
         }
         var begin = stream.position;
         // The cursor moves past the next zero byte: for 'h','i',0 read from position 0 it becomes
         // 3, which gives a length of 2.
         stream.position = Array.IndexOf(stream.data, (byte)0, stream.position) + 1;
         var length = stream.position - begin - 1;
         
         if (mark == RECORD_TERMINATOR) {
            return utf8.GetString(stream.data, begin, length);
         } else {
            var ansi = new char[length];
            for (int i = 0; i < ansi.Length; i++) {
               ansi[i] = (char)stream.data[begin + i];
            }
            return new string(ansi);
         }
      }
   }
}
