// Stand-in for the reporting engine's stream bridge, as this library calls it.
using System;
using System.IO;

namespace net.obteren.morph
{
    /// <summary>A read-only .NET Stream over a Java InputStream.</summary>
    public partial class DotNetInputStream : ReadOnlyStream
    {
        private readonly java.io.InputStream input;

        public DotNetInputStream(java.io.InputStream input)
        {
            this.input = input;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int n = input.read(buffer, offset, count);
            return n < 0 ? 0 : n;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                input.close();
            base.Dispose(disposing);
        }
    }

    /// <summary>A stream that can only be read forward: everything but Read is not supported.</summary>
    public abstract class ReadOnlyStream : Stream
    {
        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => false;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override void Flush() { }
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
    }
}
