/*
 * Wraps another stream for writing only. Each written byte is complemented before being forwarded,
 * so packed rows whose set bits mean white come out with set bits meaning black. Flush is
 * forwarded, and every read, seek or length member throws NotSupportedException.
 */
using System;
using System.IO;

namespace Zebra.Sdk.Graphics.Internal
{
    /// <summary>
    /// A write-only stream that inverts every byte before passing it on, so white-set bits become
    /// black-set bits.
    /// </summary>
    internal class NaughtyBitOutputStream : Stream
    {
        /// <summary>
        /// This wrapper does not override Dispose, so disposing it leaves this stream open; the
        /// caller still owns it.
        /// </summary>
        private readonly Stream innerStream;

        public NaughtyBitOutputStream(Stream innerStream)
        {
            this.innerStream = innerStream;
        }

        public override bool CanRead => false;
        public override bool CanSeek => false;
        public override bool CanWrite => true;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // A new array is filled, so the caller's buffer is left unchanged.
            byte[] inverted = new byte[count];
            for (int i = 0; i < count; i++)
            {
                // For example, 0xF0 becomes 0x0F.
                inverted[i] = (byte)~buffer[offset + i];
            }
            innerStream.Write(inverted, 0, count);
        }

        public override void Flush() => innerStream.Flush();
        public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
    }
}
