/*
 * Provides process-wide static logging. Each message is filtered by a level mask, a module mask
 * and an output mask. It is then written as a tab-separated line to the debugger, the colored
 * console and/or a rotating file under the common application data folder. Settings come either
 * from the first Init call or, lazily on the first message, from per-process registry values under
 * HKLM; any later Init returns at once. Init builds the column format and creates a private
 * singleton whose constructor opens the file and writes start lines. Every message, filtered or
 * not, also enters a 200-line history that DumpLogHistory writes to its own rotated file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Threading;
using Microsoft.Win32;

namespace Dalrotia.SystemSpeedup.Core.Common.Library
{
    //
    // Logging with severity level & modules
    //

    public class Log
    {
        /// <summary>
        /// Each level is one bit, so a mask can enable any mix of levels. The combined values below
        /// are cumulative: Infos is 0x0F and Details is 0x1F, and neither includes Spam.
        /// </summary>
        [Flags]
        public enum LogLevel : uint
        {
            Fatal = 1 << 0,   //Security-relevant exceptions, wrong configuration
            Error = 1 << 1,   //Unexpected exceptions, business logic problems
            Warning = 1 << 2, //Runtime exceptions, user failure
            Info = 1 << 3,    //Interesting events on info level
            Verbose = 1 << 4, //Step into function calls, similar to debugging
            Spam = 1 << 5,    //low level spam

            // combined
            Errors = Fatal | Error,
            Warnings = Errors | Warning,
            Infos = Warnings | Info,
            Details = Infos | Verbose,
            /// <summary>
            /// Any sets every bit, so a message logged at Any passes the level filter whenever at
            /// least one level is enabled. It shows in Magenta on the console because LogWrite
            /// tests the Fatal bit first.
            /// </summary>
            Any = 0xFFFFFFFF
        }
        [Flags]
        public enum LogOutput : uint
        {
            None = 0,
            DbgOut = 1 << 0,   // Win32 OutputDebugString(), "Debug.WriteLine()"
            File = 1 << 1,
            /// <summary>
            /// FileFlush is 0x6 and contains the File bit, so choosing it alone also turns file
            /// output on; it is the default of the registry-based Init.
            /// </summary>
            FileFlush = 1 << 2 | File, // write with flush (slower, more secure)
            Console = 1 << 3,

            // combined
            All = 0xFFFFFFFF
        }
        /// <summary>
        /// The column bits follow the order of the format arguments in Dbg; the message column has
        /// no flag and is always appended.
        /// </summary>
        [Flags]
        public enum LogColumns : uint
        {
            None = 0,
            TimeStamp = 1 << 0,
            LogLevel = 1 << 1,
            ProcessId = 1 << 2,
            ThreadId = 1 << 3,
            MethodName = 1 << 4,
            /// <summary>
            /// Full sets every bit, and InitColumnFormat stops scanning when it reaches this
            /// multi-bit value.
            /// </summary>
            Full = 0xFFFFFFFF
        }
        /// <summary>
        /// Rotation threshold in bytes (52,428,800), compared with the stream length after each
        /// file write.
        /// </summary>
        const int _maxLogFileSize = 50 * 1024 * 1024;  // 50MB
        const int _maxLogFileCount = 10;
        /// <summary>
        /// Capacity of the in-memory history; adding a 201st line drops the oldest.
        /// </summary>
        const int _maxLogBufferLines = 200;
        /// <summary>
        /// Live-thread count reported by LogThreadStart/End, changed only under _logLock.
        /// </summary>
        static private int _threadCount = 0;

        /// <summary>
        /// Composite format built by InitColumnFormat; its placeholders index the six arguments
        /// passed in Dbg.
        /// </summary>
        private static string columnFormat = "";

        /// <summary>
        /// Shared by LogWrite and the thread counter. Monitor is reentrant, so an Error logged from
        /// inside LogWrite (during rotation) does not deadlock.
        /// </summary>
        private static string _logLock = "a";
        /// <summary>
        /// Null until the first Init. Both Init variants use it as the initialized marker, and it
        /// also names the log files.
        /// </summary>
        private static string _processName = null;
        private static int _processId = 0;
        /// <summary>
        /// Zero until Init runs, so no level would pass the filter; Dbg calls Init first for that
        /// reason.
        /// </summary>
        private static LogLevel _levels = 0;
        private static LogModule _modules = 0;
        private static LogOutput _outputs = LogOutput.None;
        private static LogColumns _columns = LogColumns.None;
        /// <summary>
        /// Locked on itself, separately from _logLock.
        /// </summary>
        private static readonly List<string> _logHistoryCache = new List<string>(_maxLogBufferLines);
        /// <summary>
        /// Holds the singleton whose private constructor opens the log file.
        /// </summary>
        private static Log _log = null;
        private static System.IO.FileStream _file = null;
        private static System.IO.StreamWriter _writer = null;

        // Init with given settings
        public static void Init(LogLevel levels, LogOutput outputs = LogOutput.DbgOut | LogOutput.Console, LogModule modules = LogModule.Any, LogColumns columns = LogColumns.Full)
        {
            // Only the first Init of any overload takes effect. Later calls, including the
            // Init("") made by every Dbg call, return here.
            if (_processName != null) return; // Already called

            _processName = Process.GetCurrentProcess().ProcessName;
            _processId = Process.GetCurrentProcess().Id;
            _levels = levels;
            _modules = modules;
            _outputs = outputs;
            _columns = columns;

            // The format must exist before the constructor below logs its start lines and before
            // the header is written.
            InitColumnFormat();

            // The constructor opens the file and logs three start lines, so these precede the
            // column header in the file.
            _log = new Log();
            LogHeadLine();
        }

        // Init with settings from registry; the product name is part of the registry key already
        public static void Init(string product, string process) => Init(process);
        /// <summary>
        /// Like the overload above, this drops product and additionalInfo and forwards only the
        /// process name.
        /// </summary>
        public static void Init(string product, string process, string additionalInfo) => Init(process);

        // Init with settings from registry
        public static void Init(string process = "")
        {
            if (_processName != null) return; // Already called

            // Default settings
            _processName = Process.GetCurrentProcess().ProcessName;
            _processId = Process.GetCurrentProcess().Id;
            // Defaults: Fatal and Error only, all modules, flushed file output and all columns.
            _levels = LogLevel.Errors;
            _modules = LogModule.Any;
            _outputs = LogOutput.FileFlush;
            _columns = LogColumns.Full;

            // process only appears in the "no log" debug message; the registry key and the file
            // names use the real process name.
            if (string.IsNullOrWhiteSpace(process)) process = _processName;

            // Init settings
            var perfDiagKey = Registry.LocalMachine.OpenSubKey(@"Software\Dalrotia\Speedup\Logging\" + _processName);
            if (perfDiagKey != null)
            {
                object val;
                // Each value must be a REG_DWORD. It is read as int and reinterpreted as uint, so
                // -1 becomes 0xFFFFFFFF (Any, All or Full). A missing value keeps its default.
                val = perfDiagKey.GetValue("Level");
                if (val != null) _levels = (LogLevel)(uint)(int)val;
                val = perfDiagKey.GetValue("Module");
                if (val != null) _modules = (LogModule)(uint)(int)val;
                val = perfDiagKey.GetValue("Output");
                if (val != null) _outputs = (LogOutput)(uint)(int)val;
                val = perfDiagKey.GetValue("Columns");
                if (val != null) _columns = (LogColumns)(uint)(int)val;
            }
            else
            {
                // Without the key, the defaults stand: errors only, to a flushed file.
                DbgOut.WriteLine("no log: " + process);
            }

            InitColumnFormat();

            _log = new Log();
            LogHeadLine();
        }

        /// <summary>
        /// Each wrapper adds one stack frame, which is why Dbg reads frame 2 to find the caller.
        /// </summary>
        public static void Fatal(LogModule module, string msg) { Dbg(LogLevel.Fatal, module, msg); }
        public static void Error(LogModule module, string msg) { Dbg(LogLevel.Error, module, msg); }
        public static void Warning(LogModule module, string msg) { Dbg(LogLevel.Warning, module, msg); }
        public static void Info(LogModule module, string msg, bool force = false) { Dbg(LogLevel.Info, module, msg, null, force); }
        /// <summary>
        /// The third argument is ignored, and the message is logged as a plain Info.
        /// </summary>
        public static void Info(LogModule module, string msg, EmitMixpanelEvent emit) { Info(module, msg); }
        public static void Verbose(LogModule module, string msg) { Dbg(LogLevel.Verbose, module, msg); }
        public static void Spam(LogModule module, string msg) { Dbg(LogLevel.Spam, module, msg); }
        public static void Any(LogModule module, string msg) { Dbg(LogLevel.Any, module, msg); }

        internal static void LogThreadStart(string caller, string msg)
        {
            // Returns early unless the Spam level and the Thread module are both enabled, so the
            // counter moves only while thread tracing is logged.
            if ((_levels & LogLevel.Spam) == 0) return;
            if ((_modules & LogModule.Thread) == 0) return;
            lock (_logLock)
            {
                _threadCount++;
                // The caller is passed explicitly, so Dbg skips its stack walk. Dbg re-enters
                // _logLock inside LogWrite, which Monitor allows.
                Dbg(LogLevel.Spam, LogModule.Thread, "thread start (" + _threadCount + "): " + msg, caller);
            }
        }
        internal static void LogThreadEnd(string caller, string msg)
        {
            if ((_levels & LogLevel.Spam) == 0) return;
            if ((_modules & LogModule.Thread) == 0) return;
            lock (_logLock)
            {
                _threadCount--;
                Dbg(LogLevel.Spam, LogModule.Thread, "thread end (" + _threadCount + "): " + msg, caller);
            }
        }

        static void Dbg(LogLevel level, LogModule module, string msg, string caller = null, bool force = false)
        {
            // On the first call without a prior Init, this loads the registry settings; afterwards
            // it returns immediately.
            Init("");

            string method = null;

            if (caller == null)
            {
                // Frame 0 is Dbg, frame 1 is the public wrapper such as Error, and frame 2 is its
                // caller, whose type and method name fill the method column.
                var stackFrame = new System.Diagnostics.StackFrame(2);
                var mb = stackFrame.GetMethod();
                if (mb != null)
                {
                    if (mb.ReflectedType != null)
                    {
                        method = mb.ReflectedType.Name + "." + mb.Name;
                    }
                    else
                    {
                        method = "unknown_type." + mb.Name;
                    }
                }
                else
                {
                    method = "UNKNOWN";
                }
            }

            else
                method = caller;

            // Level and thread id become 8-digit hex: Warning gives 00000004, and managed thread
            // 10 gives 0000000A.
            var shortLogLevel = ((uint)level).ToString("X8");
            var shortThread = System.Threading.Thread.CurrentThread.ManagedThreadId.ToString("X8");
            var shortMsg = String.Format("{0}\t{1}\t{2}\t{3}", DateTime.Now.ToString("HH:mm:ss.fff"), shortThread, method, msg);
            // Added before filtering, so the history holds every message, including those the
            // level, module or output settings suppress.
            AddToLogCache(shortMsg);

            // force, reachable only through Info, skips all three filters. With no outputs
            // configured, LogWrite still writes nothing.
            if (!force)
            {
                if (0 == (level & _levels)) return;
                if (0 == _outputs) return;
                if (0 == (_modules & module)) return;
            }

            // Argument order is fixed: {0} time, {1} level, {2} process id, {3} thread, {4}
            // method, {5} message. columnFormat references only the enabled ones.
            var line = string.Format(
                columnFormat,
                DateTime.Now.ToString("yyyyMMdd/HH:mm:ss.fff"),
                shortLogLevel,
                _processId.ToString("X8"),
                shortThread, 
                method, msg);

            LogWrite(level, line, shortMsg);
        }

        /// <summary>
        /// Counts set bits and returns true for two or more, as with Full; it returns false for 0
        /// and for single flags.
        /// </summary>
        private static bool IsCombined(uint value)
        {
            int numOnes = 0;
            for (int i = 0; i < 32; ++i)
            {
                if (0 != ((1 << i) & value))
                    numOnes++;
            }
            return numOnes>1;
        }

        /// <summary>
        /// Example: columns TimeStamp|MethodName give "{0}\t{4}\t{5}", and columns None give just
        /// "{5}".
        /// </summary>
        private static void InitColumnFormat()
        {
            columnFormat = "";
            int colNo = 0;
            // Enum.GetValues returns values sorted by unsigned magnitude: None, TimeStamp,
            // LogLevel, ProcessId, ThreadId, MethodName, Full.
            foreach (LogColumns col in Enum.GetValues(typeof(LogColumns)))
            {
                if (IsCombined((uint)col)) break;
                var v = ((uint)col & (uint)(_columns));
                if (v > 0)
                {
                    if (!"".Equals(columnFormat))
                        columnFormat += "\t";
                    // colNo - 1 offsets the None entry counted first, so TimeStamp maps to {0} and
                    // MethodName to {4}.
                    columnFormat += string.Format("{{{0}}}", colNo - 1);
                }
                colNo++;
            }
            if (!"".Equals(columnFormat))
            {
                columnFormat += "\t";
            }
            // The message placeholder is always appended; after the loop colNo is 6, giving {5}.
            columnFormat += string.Format("{{{0}}}", colNo - 1);
        }

        static void LogHeadLine()
        {
            // Write header
            var shortHead = string.Format("{0}\t\t{1}\t\t{2}\t\t{3}", "Time", "Thread", "Method", "Msg");
            // Header names follow Dbg's argument order, so hidden columns drop their names too;
            // the tabs are doubled for wider spacing.
            var head = string.Format(columnFormat.Replace("\t", "\t\t"), "Datetime", "Level", "Process", "Thread", "Method", "Msg");
            // Calls LogWrite directly, so the header bypasses the level and module filters and
            // reaches every configured output.
            LogWrite(LogLevel.Any, head, shortHead);
        }

        static void LogWrite(LogLevel level, string line, string shortLog)
        {
            // Serializes the writes and the rotation done here across threads.
            lock (_logLock)
            {
                // Write
                DbgOut.WriteLineIf(0 != (_outputs & LogOutput.DbgOut), line);
                if (0 != (_outputs & LogOutput.Console))
                {
                    // Color follows the most severe bit present, testing Fatal first. A level with
                    // none of these bits keeps the current color.
                    if (0 != (level & LogLevel.Fatal))
                    {
                        Console.ForegroundColor = ConsoleColor.Magenta;
                    }
                    else if (0 != (level & LogLevel.Error))
                    {
                        Console.ForegroundColor = ConsoleColor.Red;
                    }
                    else if (0 != (level & LogLevel.Warning))
                    {
                        Console.ForegroundColor = ConsoleColor.Yellow;
                    }
                    else if (0 != (level & LogLevel.Info))
                    {
                        Console.ForegroundColor = ConsoleColor.White;
                    }
                    else if (0 != (level & LogLevel.Verbose))
                    {
                        Console.ForegroundColor = ConsoleColor.Gray;
                    }
                    else if (0 != (level & LogLevel.Spam))
                    {
                        Console.ForegroundColor = ConsoleColor.DarkGray;
                    }

                    Console.WriteLine(shortLog);
                    Console.ResetColor();
                }

                // True for both File and FileFlush, since FileFlush includes the File bit.
                if (0 != (_outputs & LogOutput.File))
                {
                    if (_writer != null)
                    {
                        // Write failures are reported to the debugger and console outputs and are
                        // not rethrown.
                        try
                        {
                            _writer.WriteLine(line);
                            if (0 != (_outputs & LogOutput.FileFlush))
                            {
                                _writer.Flush();
                            }
                        }
                        catch (Exception e)
                        {
                            DbgOut.WriteLineIf(0 != (_outputs & LogOutput.DbgOut), e.Message);
                            if (0 != (_outputs & LogOutput.Console))
                            {
                                Console.WriteLine(e.Message);
                            }
                        }
                    }

                    if (_file != null)
                    {
                        try
                    {
                            // Size is checked after the write, so a file can end slightly above
                            // the limit before it is closed and initLogFile starts a new .00.log.
                            if (_file.Length > _maxLogFileSize)
                            {
                                _writer.Close();
                                _writer.Dispose();
                                // Both fields are cleared before initLogFile. An Error logged
                                // during rotation then skips the file branch instead of touching
                                // the closed stream.
                                _writer = null;

                                _file.Close();
                                _file.Dispose();
                                _file = null;

                                initLogFile();
                            }
                        }
                        catch (Exception e)
                        {
                            DbgOut.WriteLineIf(0 != (_outputs & LogOutput.DbgOut), e.Message);
                            if (0 != (_outputs & LogOutput.Console))
                            {
                                Console.WriteLine(e.Message);
                            }
                        }
                    }
                }
            }
        }

        private static string GetLogfileFolder()
        {
            // Machine-wide folder, created on demand; the trailing backslash lets callers append
            // file names directly.
            string path = Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + @"\Dalrotia\SystemSpeedup\Logs\";
            if (!System.IO.Directory.Exists(path))
                System.IO.Directory.CreateDirectory(path);
            return path;
        }

        private static void initLogFile()
        {
            // Nothing is created unless file output is configured.
            if (0 != (_outputs & LogOutput.File))
            {
                string logPath = GetLogfileFolder();

                // Get list of existing log files
                string[] logfiles = System.IO.Directory.GetFiles(logPath, _processName + ".??.log");
                List<string> existingLogfiles = new List<string>();
                existingLogfiles.AddRange(logfiles);
                // With zero-padded indexes the list runs from .00 upward, so Last() is the highest
                // index.
                existingLogfiles.Sort();

                // Delete files so idx = MAX_LOGFILES maximum (necessary, because maybe MAX_LOGFILES has been dropped)
                while (existingLogfiles.Count() > _maxLogFileCount)
                {
                    // Deletes the highest indexes until at most 10 remain, and stops if a delete
                    // fails. Example: files .00 to .10 lose .10; after the renames and the new .00
                    // there are again 11.
                    try
                    {
                        System.IO.File.Delete(existingLogfiles.Last());
                        existingLogfiles.Remove(existingLogfiles.Last());
                    }
                    catch (Exception)
                    {
                        Error(LogModule.General, "Delete log file failed: " + existingLogfiles.Last());
                        break; // exit while loop
                    }
                }

                // Rename existing log files (and increase idx) - 'proc.03.log' -> 'proc.04.log'
                for (int i = existingLogfiles.Count; i > 0; --i)
                {
                    // Renames from the highest position down, so each target is already free. With
                    // .00, .01 and .02: i=3 moves .02 to .03, then .01 to .02, then .00 to .01.
                    // Gaps close, since targets come from list positions.
                    string new_path = logPath + _processName + "." + i.ToString("00") + ".log";
                    try
                    {
                        System.IO.File.Move(existingLogfiles[i - 1], new_path);
                    }
                    catch (Exception)
                    {
                        // A failed rename is logged and skipped. If .00.log itself stays in place,
                        // FileMode.Create below truncates it.
                        Error(LogModule.General, "Renaming log file failed: " + existingLogfiles[i - 1] + "->" + new_path);
                    }
                }

                // Create new logfile
                string new_logfile = logPath + _processName + ".00.log";
                {
                    try
                    {
                        // FileMode.Create creates the file or truncates an existing one; the
                        // writer encodes UTF-8.
                        _file = new System.IO.FileStream(new_logfile, FileMode.Create, System.IO.FileAccess.Write);
                        _writer = new System.IO.StreamWriter(_file, System.Text.Encoding.UTF8);
                    }
                    catch (Exception)
                    {
                        // If opening fails, _writer stays null and LogWrite skips file writes.
                        Error(LogModule.General, "Create log file failed: " + new_logfile);
                    }
                }
            }
        }

        static void AddToLogCache(string msg)
        {
            lock (_logHistoryCache)
            {
                // At 200 lines the oldest is removed before adding, so the list never exceeds 200.
                if (_logHistoryCache.Count >= _maxLogBufferLines)
                    _logHistoryCache.RemoveAt(0);
                _logHistoryCache.Add(msg);
            }
        }

        public static string[] GetLogLogHistory()
        {
            lock (_logHistoryCache)
            {
                // Returns a snapshot, oldest first, that later logging does not change.
                var log = new string[_logHistoryCache.Count];
                _logHistoryCache.CopyTo(log);
                return log;
            }
        }

        public static void DumpLogHistory()
        {
            List<string> logHistoryCache = new List<string>();
            lock (_logHistoryCache)
            {
                // The history is copied under the lock, and all file work happens outside it.
                logHistoryCache.AddRange(_logHistoryCache);
            }

            // Uses _processName and _processId set by Init; this method does not call Init itself.
            string logPath = GetLogfileFolder();

            // Get list of existing dmp.log files and add new one
            string[] dmplogfiles = System.IO.Directory.GetFiles(logPath, _processName + ".??.dmp.log");
            List<string> existingDmplogfiles = new List<string>();
            existingDmplogfiles.AddRange(dmplogfiles);
            existingDmplogfiles.Sort();

            // Delete files so idx = MAX_LOGFILES maximum (necessary, because maybe MAX_LOGFILES has been dropped)
            while (existingDmplogfiles.Count() > _maxLogFileCount)
            {
                // Same retention as initLogFile: delete down to 10, shift the rest up by one, then
                // create .00.dmp.log. The .??.dmp.log pattern does not match the plain .log files.
                try
                {
                    System.IO.File.Delete(existingDmplogfiles.Last());
                    existingDmplogfiles.Remove(existingDmplogfiles.Last());
                }
                catch (Exception)
                {
                    Error(LogModule.General, "Delete dm.log file failed: " + existingDmplogfiles.Last());
                    break; // exit while loop
                }
            }

            // Rename existing dmp.log files (and increase idx) - 'proc.03.dmp.log' -> 'proc.04.dmp.log'
            for (int i = existingDmplogfiles.Count; i > 0; --i)
            {
                string new_path = logPath + _processName + "." + i.ToString("00") + ".dmp.log";
                try
                {
                    System.IO.File.Move(existingDmplogfiles[i - 1], new_path);
                }
                catch (Exception)
                {
                    Error(LogModule.General, "Renaming dmp.log file failed: " + existingDmplogfiles[i - 1] + "->" + new_path);
                }
            }

            // Create new dmp.log file
            string new_dmplogfile = logPath + _processName + ".00.dmp.log";
            {
                try
                {
                    // Both the stream and the writer are disposed at the end of the block, which
                    // flushes the dump.
                    using (System.IO.FileStream stream = new FileStream(new_dmplogfile, FileMode.Create, System.IO.FileAccess.Write))
                    using (System.IO.StreamWriter writer = new System.IO.StreamWriter(stream))
                    {
                        // The first line gives the process name, file version and id.
                        writer.WriteLine(_processName + " " + Process.GetProcessById(_processId).MainModule.FileVersionInfo.FileVersion + " (" + _processId + ")");
                        // Lines are in the short form, oldest first, including filtered messages.
                        foreach (var line in logHistoryCache)
                        {
                            writer.WriteLine(line);
                        }
                    }
                }
                catch (Exception)
                {
                    // Any failure, including reading this process's file version, is logged and
                    // ends the dump.
                    Error(LogModule.General, "Create dmp file failed: " + new_dmplogfile);
                }
            }
        }

        //
        // Access to singleton [static log file stream]
        //

        private Log()
        {
            // Opens and rotates the file before the start lines so they reach it. Init has already
            // set _processName, so the Any calls below do not re-enter Init.
            initLogFile();

            var p = Process.GetCurrentProcess();
            // Logged at level Any under General|Startup, so these lines pass when some level is
            // enabled and either module is.
            Any(LogModule.General | LogModule.Startup, "------------------------------------------------------");
            Any(LogModule.General | LogModule.Startup, string.Format("log started: {0}, {1}, {2}, {3}", p.Id, p.ProcessName, p.MainModule.FileName, p.MainModule.FileVersionInfo.FileVersion));
            Any(LogModule.General | LogModule.Startup, "------------------------------------------------------");
        }
        ~Log()
        {
            // Disposes the shared static file stream when the singleton is finalized.
            if (_file != null)
                _file.Dispose();
        }
    }
}
