/*
 * Defines the named-pipe connection and client authentication contracts and frames text messages
 * over a PipeStream. WriteText and ReadText are counterparts. One sends the length header and
 * UTF-8 body in a single write; the other reads the header, checks the length, then reads exactly
 * that body.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;

namespace Dalrotia.Acp.Endpoints.NamedPipe
{
    public enum NamedPipeConnectionState
    {
        Closed,
        Connecting,
        Connected
    }

    public enum NamedPipeAuthenticationResult
    {
        Accepted,
        Rejected
    }

    /// <summary>Who is at the other end of a pipe.</summary>
    public class NamedPipeAuthenticationToken
    {
        public int ProcessId { get; set; }
    }

    /// <summary>Decides whether a pipe client may talk to this process.</summary>
    public interface INamedPipeAuthenticationService
    {
        NamedPipeAuthenticationResult Authenticate(NamedPipeAuthenticationToken namedPipeAuthenticationToken);
    }

    /// <summary>Reads the client of an accepted pipe connection.</summary>
    public interface INamedPipeAuthTokenExtractor
    {
        NamedPipeAuthenticationToken Extract(PipeStream pipeStream);
    }

    public interface INamedPipeAdapter
    {
        NamedPipeConnectionState ConnectionState { get; }

        void Connect(string remoteHost, string pipeName);

        void Reconnect();
    }

    /// <summary>One ACP message per frame: a 4-byte little-endian length, then that many UTF-8 bytes.</summary>
    public static class PipeStreamExtensions
    {
        /// <summary>
        /// 16 × 1024 × 1024 = 16,777,216 bytes, used by both writer and reader unless a caller
        /// passes another limit.
        /// </summary>
        public const int DefaultMaxBufferSize = 16 * 1024 * 1024;

        public static void WriteText(this PipeStream stream, string text, int maxBufferSize = DefaultMaxBufferSize)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            // Checked on the encoded bytes, not the character count; an oversized message throws
            // before anything is written.
            if (bytes.Length > maxBufferSize)
            {
                throw new IOException("Message of " + bytes.Length + " bytes exceeds " + maxBufferSize);
            }

            // "hi" encodes to 2 bytes and becomes a 6-byte frame: the length 2, then the text.
            var frame = new byte[bytes.Length + 4];
            BitConverter.GetBytes(bytes.Length).CopyTo(frame, 0);
            bytes.CopyTo(frame, 4);
            // Header and body go out in one Write under a lock on the stream, so writers locking
            // the same stream cannot interleave frames.
            lock (stream)
            {
                stream.Write(frame, 0, frame.Length);
                stream.Flush();
            }
        }

        /// <summary>Null when the other end closed the pipe.</summary>
        public static string ReadText(this PipeStream stream, int maxBufferSize = DefaultMaxBufferSize)
        {
            var header = ReadExactly(stream, 4);
            if (header == null) return null;
            var length = BitConverter.ToInt32(header, 0);
            // Rejects negative or oversized lengths before allocating a buffer of that size.
            if (length < 0 || length > maxBufferSize)
            {
                throw new IOException("Invalid frame length " + length);
            }

            // A zero length gives an empty string; the stream ending mid-body gives null.
            var body = ReadExactly(stream, length);
            return body == null ? null : Encoding.UTF8.GetString(body);
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            var buffer = new byte[count];
            var read = 0;
            while (read < count)
            {
                var n = stream.Read(buffer, read, count - read);
                // A Read returning 0 means the other end closed; the partial frame is discarded.
                if (n <= 0) return null;
                read += n;
            }

            return buffer;
        }
    }
}
