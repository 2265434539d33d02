/*
 * Writes timestamped, formatted messages to a text file under the common application data folder.
 * Every level method, including the session-id overloads, funnels into the private Log method. Log
 * holds a static lock, so writes from all instances in this process go one at a time.
 */
using System;
using System.IO;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.WinCore.Utility
{
    /// <summary>
    /// Most simple file logger: every message is appended to the log file under a lock,
    ///  opening and closing the file for each message.
    /// 
    /// WARNING: use for debugging purposes only
    /// </summary>
    public class LowLatencyTestFileLogger : ILogger
    {
        /// <summary>
        /// Static, so all instances share it; it serializes writers within this process only.
        /// </summary>
        private static readonly object LockObj = new object();

        public string Name
        {
            get { return "Servicetest LowLatencyTestFileLogger"; }
        }

        /// <summary>
        /// Log reads this on every call, so setting it redirects the next message.
        /// </summary>
        public string LogFileName { get; set; }

        public LowLatencyTestFileLogger()
        {
            // This gives "<CommonApplicationData>\Dalrotia\DalrotiaLog.txt"; the constructor does
            // not create the Dalrotia folder.
            LogFileName = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Dalrotia"), @"DalrotiaLog.txt");
        }

        private void Log(string message, params object[] args)
        {
            try
            {
                lock (LockObj)
                {
                    // The true argument appends to the file or creates it if it is absent;
                    // disposing flushes and closes it after each line.
                    using (var sw = new System.IO.StreamWriter(LogFileName, true))
                    {
                        // The timestamp is local time without a date. For example, "x={0}" with 5
                        // at 14:03:07 writes "14:03:07: x=5". A malformed format string throws
                        // FormatException, which the catch absorbs.
                        sw.WriteLine(DateTime.Now.ToString("HH:mm:ss") + ": " + string.Format(message, args));
                    }

                }
            }
            catch (Exception ex)
            {
                // Failures (missing Dalrotia folder, access denied, file locked) are swallowed;
                // callers never see an exception.
                System.Diagnostics.Trace.WriteLine("LowLatencyTestFileLogger ex: " + ex.Message);
            }
        }

        /// <summary>
        /// All levels write identically; the line carries no level marker.
        /// </summary>
        public void Trace(string message, params object[] args)
        {
            Log(message, args);
        }

        public void Debug(string message, params object[] args)
        {
            Log(message, args);
        }

        public void Info(string message, params object[] args)
        {
            Log(message, args);
        }

        public void Warn(string message, params object[] args)
        {
            Log(message, args);
        }

        public void Error(string message, params object[] args)
        {
            Log(message, args);
        }

        public void Error(Exception exception, string message, params object[] args)
        {
            // The exception argument is ignored; only the formatted message is written.
            Log(message, args);
        }

        public void Fatal(string message, params object[] args)
        {
            Log(message, args);
        }

        // The session-id overloads of ILogger log the same way, without the session id.
        public void Trace(int sessionId, string message, params object[] args) => Trace(message, args);
        public void Debug(int sessionId, string message, params object[] args) => Debug(message, args);
        public void Info(int sessionId, string message, params object[] args) => Info(message, args);
        public void Warn(int sessionId, string message, params object[] args) => Warn(message, args);
        public void Error(int sessionId, string message, params object[] args) => Error(message, args);
        public void Error(int sessionId, Exception exception, string message, params object[] args) => Error(exception, message, args);
        public void Fatal(int sessionId, string message, params object[] args) => Fatal(message, args);
    }
}
