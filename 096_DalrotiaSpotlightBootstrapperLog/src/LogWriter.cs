namespace Dalrotia.Spotlight.Bootstrapper.Logging
{
    using System;
    using System.IO;
    using System.Threading;

    internal static class LogWriter
    {
        /// <summary>
        /// Created once per process; null when the file could not be opened, and every later write
        /// then does nothing.
        /// </summary>
        private static readonly StreamWriter LogFileStreamWriter = CreateWriter();

        private static readonly object LockObject = new object();

        public static void Write(string name, string level, string message)
        {
            if (LogFileStreamWriter == null)
            {
                return;
            }

            try
            {
                var dateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ffff");
                var managedThreadID = Thread.CurrentThread.ManagedThreadId;
                // One lock keeps lines from concurrent threads whole; Flush inside it leaves the
                // file current if the process ends abruptly.
                lock (LockObject)
                {
                    LogFileStreamWriter.WriteLine($"[{dateTime}] [{level}] [{managedThreadID}] [{name}] {message}");
                    LogFileStreamWriter.Flush();
                }
            }
            catch
            {
            }
        }

        private static StreamWriter CreateWriter()
        {
            try
            {
                var date = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
                // Second-resolution name with FileMode.Create: two processes starting in the same
                // second collide, and the second open fails. The suffix keeps it apart from the
                // file that FileSink opens in the same second of this process.
                string filePath = Path.Combine(Path.GetTempPath(), $"Dalrotia_Spotlight_Bootstrapper_{date}_typed.log");
                // FileShare.Read lets the log be viewed while it is still being written.
                return new StreamWriter(File.Open(filePath, FileMode.Create, FileAccess.Write, FileShare.Read));
            }
            catch
            {
                return null;
            }
        }
    }
}
