// Stand-in for the Java runtime's java.lang and java.io types, as this library calls them.
using System;

namespace java.lang
{
    /// <summary>A boxed Java number.</summary>
    public abstract partial class Number
    {
        public abstract int intValue();
        public abstract long longValue();
        public abstract double doubleValue();
        public override string ToString() => doubleValue().ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
}

namespace java.lang.reflect
{
    /// <summary>Thrown by a reflective call; wraps what the called method threw.</summary>
    public partial class InvocationTargetException : Exception
    {
        private readonly Exception target;
        /// <summary>
        /// Java's one-argument constructor leaves the message null, but this stub takes the
        /// target's message as its own.
        /// </summary>
        public InvocationTargetException(Exception target) : base(target?.Message, target) { this.target = target; }
        public Exception getTargetException() => target;
    }
}

namespace java.io
{
    public abstract partial class InputStream
    {
        /// <summary>One byte 0..255, or -1 at the end.</summary>
        public abstract int read();

        public virtual int read(byte[] b) => read(b, 0, b.Length);

        public virtual int read(byte[] b, int off, int len)
        {
            if (len == 0)
                return 0;
            int n = 0;
            for (int c; n < len && (c = read()) >= 0; n++)
                b[off + n] = (byte)c;
            return n == 0 ? -1 : n;
        }

        public virtual int available() => 0;
        /// <summary>
        /// Java throws IOException with this message here, where this stub throws
        /// InvalidOperationException.
        /// </summary>
        public virtual void reset() => throw new InvalidOperationException("mark/reset not supported");
        public virtual void close() { }
    }

    public partial class ByteArrayInputStream : InputStream
    {
        protected byte[] buf;
        protected int pos;
        protected int count;
        protected int mark;

        public ByteArrayInputStream(byte[] buf) : this(buf, 0, buf.Length) { }

        public ByteArrayInputStream(byte[] buf, int offset, int length)
        {
            this.buf = buf;
            pos = mark = offset;
            count = Math.Min(offset + length, buf.Length);
        }

        public override int read() => pos < count ? buf[pos++] : -1;

        public override int read(byte[] b, int off, int len)
        {
            if (pos >= count)
                return -1;
            int n = Math.Min(len, count - pos);
            Array.Copy(buf, pos, b, off, n);
            pos += n;
            return n;
        }

        public override int available() => count - pos;
        public override void reset() => pos = mark;
    }
}
