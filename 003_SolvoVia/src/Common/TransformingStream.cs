/*
 * Pipes a stream through a pluggable byte transformer, one direction at a time. Reads pull 64 KB
 * chunks from the source, pass them to the transformer and hand out its output; once the source is
 * drained, FinalizeRead is called until it reports no more. Writes go through the transformer to
 * the source, and Dispose writes FinalizeWrite output before closing the source.
 */
using System;
using System.IO;
using SolvoVia.Common;

namespace SolvoVia.Common
{
	/// <summary>
	/// The base passes bytes through unchanged and finalizes with an empty segment and no further
	/// call.
	/// </summary>
	public abstract class IStreamTransformer : IDisposable
	{
		public virtual ArraySegment<byte> Read(ArraySegment<byte> buff)
		{
			return buff;
		}

		public virtual ArraySegment<byte> Write(ArraySegment<byte> buff)
		{
			return buff;
		}

		public virtual ArraySegment<byte> FinalizeRead(out bool callAgain)
		{
			callAgain = false;
			return new ArraySegment<byte>();
		}

		public virtual ArraySegment<byte> FinalizeWrite(out bool callAgain)
		{
			callAgain = false;
			return new ArraySegment<byte>(); 
		}

		public virtual void Dispose() { }
	}

	public class TransformingStream : Stream
	{
		/// <summary>
		/// Counts bytes read from the source before transformation, or bytes written to it after
		/// transformation.
		/// </summary>
		private int sourcePosition;

		private readonly byte[] readBuffer = new byte[0x10000];
		private readonly Stream source;
		private IStreamTransformer transformer;

		/// <summary>
		/// A default segment has Count 0, so the first Read goes straight to the source.
		/// </summary>
		private ArraySegment<byte> readOutputBuffer;
		private int readOutputBufferPosition = 0;

		private bool finalizingRead = false;
		private bool wasWriting = false;

		public TransformingStream(Stream source, IStreamTransformer transformer)
		{
			this.source = source;
			this.transformer = transformer;
		}

		public override void Flush()
		{
			source.Flush();
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException();
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException();
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			start:
			var copyFromBufferSize = Math.Min(count, readOutputBuffer.Count - readOutputBufferPosition);
			if (copyFromBufferSize > 0)
			{
				Array.Copy(readOutputBuffer.Array, readOutputBuffer.Offset + readOutputBufferPosition, buffer, offset, copyFromBufferSize);
				readOutputBufferPosition += copyFromBufferSize;
				return copyFromBufferSize;
			}
			if (finalizingRead)
			{
				// Once the transformer has finished and been released, every further Read returns
				// 0.
				if (transformer == null)
					return 0;
				bool callAgain;
				readOutputBuffer = transformer.FinalizeRead(out callAgain);
				if (!callAgain)
				{
					transformer.Dispose();
					transformer = null;
				}
			}
			else
			{
				var bytesRead = source.Read(readBuffer, 0, readBuffer.Length);
				sourcePosition += bytesRead;
				// A zero-byte source read marks the end; that empty segment still reaches
				// transformer.Read once.
				if (bytesRead == 0)
					finalizingRead = true;
				readOutputBuffer = transformer.Read(new ArraySegment<byte>(readBuffer, 0, bytesRead));
			}

			readOutputBufferPosition = 0;

			// The method repeats until output is available or the stream ends. Empty transformer
			// output just loops again.
			goto start;
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			wasWriting = true;
			var result = transformer.Write(new ArraySegment<byte>(buffer, offset, count));
			sourcePosition += result.Count;
			source.Write(result.Array, result.Offset, result.Count);
		}

		public override bool CanRead
		{
			get { return source.CanRead; }
		}

		public override bool CanSeek
		{
			get { return false; }
		}

		public override bool CanWrite
		{
			get { return source.CanWrite; }
		}

		public override long Length
		{
			get { return source.Length; }
		}

		public override long Position
		{
			get { return sourcePosition; }
			set { throw new NotSupportedException(); }
		}

		protected override void Dispose(bool disposing)
		{
			// Calls FinalizeWrite until it clears its flag, writing each non-empty tail; resetting
			// wasWriting keeps a second Dispose from finalizing again.
			if (wasWriting)
			{
				wasWriting = false;
				var cont = true;
				while (cont)
				{
					var last = transformer.FinalizeWrite(out cont);
					if (last.Count != 0)
						source.Write(last.Array, last.Offset, last.Count);
				}
			}
			transformer?.Dispose();
			transformer = null;
			// The source stream is closed along with this one.
			source.Dispose();
		}
	}
}
