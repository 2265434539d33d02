using System;
using System.IO;
using System.IO.Pipes;
using System.Text;

namespace Dalrotia.OE.WinCore
{
    public static class StringStreamExtensions
    {
        /// <summary>
        /// Default limit on a message's size in bytes, for both reading and writing.
        /// </summary>
        public const int MaxBufferSize = 1 * 1024 * 1024; // 1MB

        public static void WriteText(this Stream stream, string message)
        {
            WriteText(stream, message, MaxBufferSize);
        }

        /// <summary>
        /// The limit applies to the UTF-8 byte count, not the character count. A limit of 0 turns
        /// the check off. The flush pushes each message out as a single write.
        /// </summary>
        public static void WriteText(this Stream stream, string message, int maxBufferSize)
        {
            var bytes = Encoding.UTF8.GetBytes(message);
            if (maxBufferSize != 0 && bytes.Length > maxBufferSize)
                throw new IOException("Writing to stream exceeded buffer size limit of " + maxBufferSize + " bytes");
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }

        public static string ReadText(this Stream stream)
        {
            return ReadText(stream, MaxBufferSize);
        }

        /// <summary>
        /// Reads until one Read call leaves the buffer short of full, or a message-mode pipe reports
        /// the message complete, so a message arriving in pieces is cut at the first short read. The
        /// buffer starts at 512 bytes and doubles, and it throws once doubling would pass the limit.
        /// With the 1MB default the last size allowed is 1MB, so a 1MB read that fills it exactly
        /// throws unless the pipe reports the message complete. A limit of 0 means no limit.
        /// </summary>
        public static string ReadText(this Stream stream, int maxBufferSizeInBytes)
        {
            var currentBufferSize = 512;
            var bytesRead = 0;
            var buffer = new byte[currentBufferSize];
            do
            {
                // A zero-byte read at end of stream leaves bytesRead short of the buffer size and
                // ends the loop, so a closed pipe yields an empty or partial string instead of an
                // exception.
                var readCount = stream.Read(buffer, bytesRead, currentBufferSize - bytesRead);
                bytesRead += readCount;
                if (bytesRead == currentBufferSize)
                {
                    var pipe = stream as PipeStream;
                    if (pipe != null && pipe.ReadMode == PipeTransmissionMode.Message && pipe.IsMessageComplete)
                        break;
                    var newBufferSize = currentBufferSize * 2;
                    if (maxBufferSizeInBytes != 0 && newBufferSize > maxBufferSizeInBytes)
                        throw new IOException("Reading from stream exceeded buffer size limit of " +
                                              maxBufferSizeInBytes + " bytes");
                    buffer = ResizeBuffer(buffer, currentBufferSize, newBufferSize);
                    currentBufferSize = newBufferSize;
                    continue;
                }
                break;
            } while (true);

            return Encoding.UTF8.GetString(buffer, 0, bytesRead);
        }

        private static byte[] ResizeBuffer(byte[] buffer, int oldBufferSize, int newBufferSize)
        {
            var newBuffer = new byte[newBufferSize];
            Buffer.BlockCopy(buffer, 0, newBuffer, 0, oldBufferSize);
            return newBuffer;
        }
    }
}
