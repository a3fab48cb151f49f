/*
 * Computes CRC-32 checksums, MD5 and SHA-256 hex hashes through BouncyCastle, and encrypts or
 * decrypts streams with a padded Rijndael cipher keyed from a fixed string. Encrypt and Decrypt
 * wrap the source in a TransformingStream. Its EncryptionTransformer passes each chunk through one
 * BufferedBlockCipher and emits the last padded or unpadded block when the stream is finalized.
 */
using System;
using System.IO;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Parameters;

namespace SolvoVia.Common
{
    public static class AlpCrypto
    {
		private static readonly string password = "PLACEHOLDER_ENCRYPTION_KEY_32BYT";
	    /// <summary>
	    /// Uses the reflected CRC-32 polynomial 0xEDB88320, starts from 0xFFFFFFFF and inverts the
	    /// result at the end, so "123456789" gives 0xCBF43926 and an empty array gives 0.
	    /// </summary>
	    public static class Crc32
	    {
	        private static readonly uint[] table;

	        static Crc32()
	        {
	            // Each entry is the remainder for one byte value after eight shift-and-xor steps,
	            // filled once before any checksum is computed.
	            table = new uint[256];
	            for (uint i = 0; i < table.Length; ++i)
	            {
	                var value = i;
	                for (var j = 8;
	                    j > 0;
	                    --j)
	                {
	                    if ((value & 1) == 1)
	                    {
	                        value = (value >> 1) ^ 0xEDB88320;
	                    }
	                    else
	                    {
	                        value >>= 1;
	                    }
	                }
	                table[i] = value;
	            }
	        }

	        public static uint ComputeChecksum(byte[] bytes)
	        {
	            var crc = 0xffffffffu;
	            for (var i = 0; i < bytes.Length; ++i)
	            {
	                // The running CRC's low byte xored with the input byte selects that byte's
	                // precomputed remainder.
	                var index = (byte)((crc & 0xff) ^ bytes[i]);
	                crc = (crc >> 8) ^ table[index];
	            }
	            return ~crc;
	        }
	    }

		public static Stream Decrypt(this Stream source)
		{
			return new TransformingStream(source, new EncryptionTransformer(false));
		}
		public static Stream Encrypt(this Stream source)
		{
			return new TransformingStream(source, new EncryptionTransformer(true));
		}

	    /// <summary>
	    /// One cipher lives for the whole instance, so an instance serves a single stream. Every
	    /// returned segment points into a shared buffer that the next call overwrites, so callers
	    /// must consume a segment before calling again.
	    /// </summary>
	    private class EncryptionTransformer : IStreamTransformer
	    {
	        private readonly BufferedBlockCipher rijndael;
		    private byte[] outputBuffer = new byte[0];

		    public EncryptionTransformer(bool encrypting)
		    {
	            rijndael = GetCypher(encrypting);
	        }

			public override ArraySegment<byte> Read(ArraySegment<byte> data)
			{
				// The buffered cipher keeps back partial blocks, and when decrypting also the last
				// full block for unpadding, so fewer bytes than were given can come out, even
				// none.
				var len = rijndael.GetUpdateOutputSize(data.Count);
				if (outputBuffer.Length < len)
				{
					outputBuffer = new byte[len];
				}
				var len2 = rijndael.ProcessBytes(data.Array, data.Offset, data.Count, outputBuffer, 0);
				return new ArraySegment<byte>(outputBuffer, 0, len2);
			}

			public override ArraySegment<byte> FinalizeRead(out bool callAgain)
			{
				callAgain = false;
				// DoFinal writes what the cipher still holds: encryption pads to a full block,
				// decryption strips the padding and throws on corrupt or truncated ciphertext.
				var len = rijndael.GetOutputSize(0);
				if (outputBuffer.Length < len)
				{
					outputBuffer = new byte[len];
				}
				var len2 = rijndael.DoFinal(outputBuffer, 0);
				return new ArraySegment<byte>(outputBuffer, 0, len2);
			}

			/// <summary>
			/// Works exactly as Read does; the constructor flag sets the direction, not the method
			/// called.
			/// </summary>
			public override ArraySegment<byte> Write(ArraySegment<byte> buff)
			{
				var len = rijndael.GetUpdateOutputSize(buff.Count);
				if (outputBuffer.Length < len)
				{
					outputBuffer = new byte[len];
				}
				var len2 = rijndael.ProcessBytes(buff.Array, buff.Offset, buff.Count, outputBuffer, 0);
				return new ArraySegment<byte>(outputBuffer, 0, len2);
			}

			public override ArraySegment<byte> FinalizeWrite(out bool callAgain)
			{
				return FinalizeRead(out callAgain);
			}
		}

		public static string Md5Hash(Stream stream)
		{
			var digest = new MD5Digest();
			// Feeds the digest each segment ReadBytes yields, in order, until the stream ends.
			foreach (var buff in stream.ReadBytes())
			{
				digest.BlockUpdate(buff.Array, buff.Offset, buff.Count);
			}
			var result = new byte[digest.GetDigestSize()];
			digest.DoFinal(result, 0);
			return result.ToHexadecimalString();
		}

		public static string Md5Hash(string str)
		{
			return GetHash(str.ToUtfBytes(), HashType.MD5).ToHexadecimalString();
		}

		public enum HashType
		{
			MD5,
			SHA256
		}

		public static string HashPassword(string password, string salt)
		{
			// Hashes the UTF bytes of password, a colon and the salt, so "abc" with salt "x"
			// hashes "abc:x".
			return GetHash((password + ":" + salt).ToUtfBytes(), HashType.SHA256).ToHexadecimalString();
		}

		public static byte[] GetHash(byte[] buffer, HashType hashType)
		{
			// Any HashType other than MD5 selects SHA-256.
			GeneralDigest digest = hashType == HashType.MD5 ? (GeneralDigest) new MD5Digest() : new Sha256Digest();
			digest.BlockUpdate(buffer, 0 ,buffer.Length);
			var result = new byte[digest.GetDigestSize()];
			digest.DoFinal(result, 0);
			return result;
		}

		static BufferedBlockCipher GetCypher(bool forEncryption)
		{
			// RijndaelEngine(256) means a 256-bit block size, and PaddedBufferedBlockCipher
			// without a padding argument uses PKCS7.
			var cipher = new PaddedBufferedBlockCipher(new RijndaelEngine(256));
			// The key is the UTF bytes of the fixed password string, so their length must be one
			// Rijndael accepts.
			var key = new KeyParameter(password.ToUtfBytes(false));
			cipher.Init(forEncryption,key);
			return cipher;
		}
	}
}
