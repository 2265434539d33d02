/*
 * Appends timestamped log lines to a file in the temp folder, opened once when the sink is
 * created. If opening fails, the writer stays null and every write is silently skipped.
 */
using System;
using System.IO;
using System.Threading;

namespace Dalrotia.Spotlight.Bootstrapper.Logging
{
    internal class FileSink : ILoggerSink
    {
        private readonly StreamWriter _streamWriter = CreateWriter();

        private readonly object _locker = new object();

        public void Write(string name, LogLevel level, string message, Exception exception)
        {
            if (_streamWriter == null) return;
            try
            {
                var date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ffff");
                var threadId = Thread.CurrentThread.ManagedThreadId;
                // With an exception, its ToString text is appended after the word Exception.
                message = exception == null ? message : string.Format("{0} Exception: {1}", message, exception);
                lock (_locker)
                {
                    // The lock keeps lines from concurrent threads whole, and each line is flushed
                    // at once because the file is opened for shared reading.
                    _streamWriter.WriteLine($"[{date}] [{level.ToString().ToUpper()}] [{threadId}] [{name}] {message}");
                    _streamWriter.Flush();
                }
            }
            catch
            { // No one is alive to handle this error, especially not recursively here
            }
        }

        private static StreamWriter CreateWriter()
        {
            try
            {
                // The file name carries the start time to the second, and FileMode.Create replaces
                // any file already at that path.
                var dt = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
                return
                    new StreamWriter(File.Open(Path.Combine(Path.GetTempPath(), $"Dalrotia_Spotlight_Bootstrapper_{dt}.log"),
                        FileMode.Create, FileAccess.Write, FileShare.Read));
            }
            catch
            {
                return null; // We don't even have a working stream, nothing we can do now.
            }
        }
    }
}
