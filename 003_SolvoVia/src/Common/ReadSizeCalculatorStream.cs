/*
 * Wraps a readable stream and counts the bytes read through it. It forwards CanRead, Length and
 * Position to the inner stream and disposes the inner stream when disposed.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace SolvoVia.Common
{
    public class ReadSizeCalculatorStream : Stream
    {
        private readonly Stream impl;
        /// <summary>
        /// Only the synchronous Read adds to this. ReadAsync, Flush, Seek, SetLength and Write
        /// throw NotImplementedException, so the count holds only for synchronous readers.
        /// </summary>
        public long readBytes = 0;

        public ReadSizeCalculatorStream(Stream impl)
        {
            this.impl = impl;
        }

        public override void Flush()
        {
            throw new NotImplementedException();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            var numRead = impl.Read(buffer, offset, count);
            readBytes += numRead;
            return numRead;
        }

        public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            // Because the method is async, the exception lands in the returned task instead of
            // being thrown at the call.
            throw new NotImplementedException();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotImplementedException();
        }

        public override void SetLength(long value)
        {
            throw new NotImplementedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotImplementedException();
        }

        protected override void Dispose(bool disposing)
        {
			impl.Dispose();
        }

        public override bool CanRead => impl.CanRead;

        public override bool CanSeek => false;

        public override bool CanWrite => false;

        public override long Length => impl.Length;

        public override long Position { get { return impl.Position; } set { impl.Position = value; } }
    }
}
