/*
 * Implements master key encryption as a pass-through: both directions wrap the given stream in one
 * that forwards reads, writes and flushes unchanged, so the stored bytes equal the plaintext.
 */
using System.IO;

namespace Octopus.Core.Security.MasterKey;

/// <summary>Leaves the content as it is: for the design-time tools, which only need the model's shape.</summary>
public class NoEncryption : IMasterKeyEncryption
{
    public Stream WriteCiphertextTo(Stream output, bool leaveOpen = true) => new PassThroughStream(output, leaveOpen);

    public Stream ReadAsPlaintext(Stream input, bool leaveOpen = true) => new PassThroughStream(input, leaveOpen);

    class PassThroughStream(Stream inner, bool leaveOpen) : Stream
    {
        public override bool CanRead => inner.CanRead;
        /// <summary>
        /// Seeking, length and position are refused even when the inner stream supports them, so
        /// the wrapper is forward-only.
        /// </summary>
        public override bool CanSeek => false;
        public override bool CanWrite => inner.CanWrite;
        public override long Length => throw new System.NotSupportedException();
        public override long Position { get => throw new System.NotSupportedException(); set => throw new System.NotSupportedException(); }
        public override void Flush() => inner.Flush();
        public override int Read(byte[] buffer, int offset, int count) => inner.Read(buffer, offset, count);
        public override long Seek(long offset, SeekOrigin origin) => throw new System.NotSupportedException();
        public override void SetLength(long value) => throw new System.NotSupportedException();
        public override void Write(byte[] buffer, int offset, int count) => inner.Write(buffer, offset, count);

        protected override void Dispose(bool disposing)
        {
            // The inner stream is closed only when leaveOpen is false; with the default of true,
            // the caller keeps and disposes it.
            if (disposing && !leaveOpen) inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
