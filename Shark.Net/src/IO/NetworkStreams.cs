using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace Shark.IO
{
    /// <summary>
    /// Reads from a connection's network stream. It never closes that stream and stays usable after
    /// it is disposed, since readers wrap and dispose it while the connection goes on; Reset points
    /// it at the stream of a new socket. Each read counts as activity and times out as an IOException.
    /// </summary>
    public sealed class IncomingStream : Stream
    {
        private NetworkStream _Stream;
        private readonly int _Timeout;
        private readonly Action _OnActivity;

        public IncomingStream(NetworkStream stream, int timeout, Action onActivity)
        {
            _Stream = stream;
            _Timeout = timeout > 0 ? timeout : Timeout.Infinite;
            _OnActivity = onActivity;
        }

        public void Reset(NetworkStream stream)
        {
            _Stream = stream;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            _Stream.ReadTimeout = _Timeout;
            int read = _Stream.Read(buffer, offset, count);

            // The remote side closed the connection.
            if (read == 0 && count > 0) throw new EndOfStreamException();

            _OnActivity?.Invoke();
            return read;
        }

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => false;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override void Flush() { }
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        protected override void Dispose(bool disposing) { }
    }

    /// <summary>
    /// Writes to a connection's network stream, with the same lifetime rules as
    /// <see cref="IncomingStream"/>.
    /// </summary>
    public sealed class OutgoingStream : Stream
    {
        private NetworkStream _Stream;
        private readonly Action _OnActivity;

        public OutgoingStream(NetworkStream stream, Action onActivity)
        {
            _Stream = stream;
            _OnActivity = onActivity;
        }

        public void Reset(NetworkStream stream)
        {
            _Stream = stream;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            _Stream.Write(buffer, offset, count);
            _OnActivity?.Invoke();
        }

        public override void Flush() => _Stream.Flush();
        public override bool CanRead => false;
        public override bool CanSeek => false;
        public override bool CanWrite => true;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
        protected override void Dispose(bool disposing) { }
    }
}
