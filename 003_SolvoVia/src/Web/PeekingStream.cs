/*
 * Wraps a stream so callers can inspect upcoming bytes without consuming them. Peek pulls bytes
 * from the inner stream into a buffer list, and Read drains that list before it reads the inner
 * stream again. Writes and flushes pass straight through, while seeking, length and position throw
 * NotSupportedException.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using JetBrains.Annotations;

namespace SolvoVia.Web
{
	public class PeekingStream : Stream
	{
		private readonly Stream impl;
		private readonly List<byte> peekedBytes = new List<byte>();

		public PeekingStream(Stream impl_)
		{
			this.impl = impl_;
		}

		public override void Flush()
		{
			impl.Flush();
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			// While peeked bytes remain, a call returns only those, possibly fewer than count,
			// even if the inner stream has more.
			if (peekedBytes.Any())
			{
				var b = peekedBytes.GetRange(0, System.Math.Min(count, peekedBytes.Count));
				peekedBytes.RemoveRange(0, b.Count);
				b.CopyTo(0, buffer, offset, b.Count);
				return b.Count;
			}
			return impl.Read(buffer, offset, count);
		}

		public async Task<byte[]> Peek(int bytesToRead)
		{
			var buffer = new byte[bytesToRead];
			// Bytes peeked earlier are reused: peeking 4 then 6 first reads 4 from the inner
			// stream, then copies those 4 and reads 2 more, leaving 6 stored.
			var bytesRead = System.Math.Min(bytesToRead, peekedBytes.Count);
			var alreadyPeeked = bytesRead;
			peekedBytes.CopyTo(0, buffer, 0, bytesRead);

			while (bytesRead < bytesToRead)
			{
				var b = await impl.ReadAsync(buffer, bytesRead, bytesToRead - bytesRead).ConfigureAwait(false);
				// End of stream stops early, so the result can be shorter than bytesToRead.
				if (b <= 0)
				{
					break;
				}
				bytesRead += b;
			}

			buffer = buffer.Take(bytesRead).ToArray();
			peekedBytes.AddRange(buffer.Skip(alreadyPeeked));
			return buffer;
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new System.NotSupportedException();
		}

		public override void SetLength(long value)
		{
			throw new System.NotSupportedException();
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			impl.Write(buffer, offset, count);
		}

		public override bool CanRead => impl.CanRead;
		public override bool CanSeek => false;
		public override bool CanWrite => impl.CanWrite;
		public override long Length
		{
			get { throw new System.NotSupportedException(); }
		}
		public override long Position
		{
			get { throw new System.NotSupportedException(); }
			set { throw new System.NotSupportedException(); }
		}
	}
}
