/*
 * Writes each installer log line, stamped with local time to the millisecond and its level in
 * brackets, through the one shared Instance. Each line goes to standard error and is appended to
 * the log file in the temp folder.
 */
using System;
using System.IO;

namespace Dalrotia.Connect.Installer
{
    /// <summary>
    /// The installer's log: each line goes to standard error and to DalrotiaConnectInstaller.log in
    /// the temp folder.
    /// </summary>
    public class Logger
    {
        private static readonly string LogPath = Path.Combine(Path.GetTempPath(), "DalrotiaConnectInstaller.log");

        public static Logger Instance { get; } = new Logger();

        public void Debug(string message) => Write("DEBUG", message);
        public void Info(string message) => Write("INFO", message);
        public void Warn(string message) => Write("WARN", message);
        public void Error(string message) => Write("ERROR", message);
        public void Fatal(string message) => Write("FATAL", message);

        private void Write(string level, string message)
        {
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}";
            // Both writes happen under one lock on the shared instance, so lines from different
            // threads neither interleave nor reach the two outputs in different orders.
            lock (this)
            {
                Console.Error.WriteLine(line);
                // File errors are swallowed, so a locked or unwritable log file never stops the
                // installer, and the line still appears on standard error.
                try { File.AppendAllText(LogPath, line + Environment.NewLine); }
                catch (IOException) { }
                catch (UnauthorizedAccessException) { }
            }
        }
    }
}
