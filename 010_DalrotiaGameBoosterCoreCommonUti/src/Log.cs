// The GameBooster log (callers in 010-014 use it; the first commit lacks it). Lines go to
// <process>.log in GlobalDefinitions.LoggingDir (after Init) and to Trace.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Dalrotia.GameBooster.Core.CommonUtils
{
    public static class Log
    {
        private static readonly object Lock = new object();
        /// <summary>
        /// Stays null until Init succeeds; until then lines go only to Trace.
        /// </summary>
        private static string _file;

        public static void Init()
        {
            try
            {
                Directory.CreateDirectory(GlobalDefinitions.LoggingDir);
                // One file per process name: a process called "App" writes App.log. A failure to
                // create the folder leaves _file null, so later writes go only to Trace.
                _file = Path.Combine(GlobalDefinitions.LoggingDir, Process.GetCurrentProcess().ProcessName + ".log");
            }
            catch (Exception) { _file = null; }
        }

        public static void Error(Enum module, string message) => Write("ERROR", module, message);
        public static void Warning(Enum module, string message) => Write("WARN", module, message);
        public static void Info(Enum module, string message, bool displayOnlyInDebugMode = false) => Write("INFO", module, message);
        public static void Verbose(Enum module, string message) => Write("VERBOSE", module, message);
        public static void Spam(Enum module, string message) => Write("SPAM", module, message);
        public static void Any(Enum module, string message) => Write("ANY", module, message);

        public static void LogThreadStart(string callerMethod, string taskName) => Write("THREAD", LogModule.Thread, "start " + taskName + " by " + callerMethod);
        public static void LogThreadEnd(string callerMethod, string taskName) => Write("THREAD", LogModule.Thread, "end " + taskName + " by " + callerMethod);

        private static void Write(string level, Enum module, string message)
        {
            // Local time with milliseconds, then level, managed thread id, module and message.
            var line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} [{2}] {3}: {4}", DateTime.Now, level, Thread.CurrentThread.ManagedThreadId, module, message);
            Trace.WriteLine(line);
            if (_file == null) return;
            // The lock keeps lines from different threads of this process from interleaving inside
            // the file.
            lock (Lock)
            {
                // A failed append is dropped silently; the line has still reached Trace.
                try { File.AppendAllText(_file, line + Environment.NewLine); }
                catch (Exception) { }
            }
        }
    }
}
