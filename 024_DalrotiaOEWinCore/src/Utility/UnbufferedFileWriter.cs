using System.IO;
using System.Text;
using Dalrotia.OE.WinCore.Extensions;

namespace Dalrotia.OE.WinCore.Utility
{
    /// <summary>
    /// Writes all text to a file without buffering.
    /// While this is slower than writing to a buffered stream,
    /// it makes sure that the data is really written to the disk
    /// on every call to one of the free static methods.
    /// This is important when polling a file for data.
    /// </summary>
    public static class UnbufferedFileWriter
    {
        public static void WriteAllText(string path, string content)
        {
            // UTF-8 is the default encoding.
            WriteAllText(path, content, Encoding.UTF8);
        }

        public static void WriteAllText(string path, string content, Encoding encoding)
        {
            // false overwrites any existing file instead of appending.
            using (var streamWriter = new StreamWriter(path, false, encoding))
            {
                streamWriter.Write(content);

                // This StreamWriter does not buffer any data on it's own.
                // The contents just stays in the internal buffer of the FileStream
                // it wraps. We only close the write lock on that file (file handle)
                // of our process but don't force it to funnel it's buffer to disk.
                streamWriter.FlushToDisc();
            }
        }
    }
}
