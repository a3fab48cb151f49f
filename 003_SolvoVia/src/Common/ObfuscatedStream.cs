/*
 * Wraps another stream and XORs every byte passing through with a key value derived from that
 * byte's position, so reading back at the same positions restores the bytes that were written.
 * Read and Write both go through Xor and advance the tracked position, which Seek, SetLength and
 * the Position setter keep aligned with the inner stream.
 */
#region using

using System.IO;

#endregion

namespace SolvoVia.Common
{
	public class ObfuscatedStream : Stream
	{
		private static readonly byte[] passwordBytes = { 1, 2, 3, 4, 5, 6, 7 };

		private long position;
		private readonly Stream impl;

		public ObfuscatedStream(Stream source)
		{
			impl = source;
		}

		public override void Flush()
		{
			impl.Flush();
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			var read = impl.Read(buffer, offset, count);
			Xor(buffer, offset, read, ref position);
			return read;
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			return position = impl.Seek(offset, origin);
		}

		public override void SetLength(long value)
		{
			impl.SetLength(value);
			position = impl.Position;
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			Xor(buffer, offset, count, ref position);
			impl.Write(buffer, offset, count);
		}

		public override bool CanRead
		{
			get { return impl.CanRead; }
		}

		public override bool CanSeek
		{
			get { return impl.CanSeek; }
		}

		public override bool CanWrite
		{
			get { return impl.CanWrite; }
		}

		public override long Length
		{
			get { return impl.Length; }
		}

		protected override void Dispose(bool disposing)
		{
			impl.Dispose();
			base.Dispose(disposing);
		}

		public override long Position
		{
			get { return position; }
			set
			{
				impl.Position = value;
				position = value;
			}
		}

		/// <summary>
		/// Each byte is XORed with its position times the key entry at position modulo the key
		/// length; the product is a long and the cast keeps only its low eight bits. Position
		/// advances by one per byte.
		/// </summary>
		private static void Xor(byte[] buffer, int offset, int bufferSize, ref long position)
		{
			for (var i = offset; i < offset + bufferSize; i++)
			{
				buffer[i] = (byte) (buffer[i] ^ position*passwordBytes[position%passwordBytes.Length]);
				position++;
			}
		}
	}
}
