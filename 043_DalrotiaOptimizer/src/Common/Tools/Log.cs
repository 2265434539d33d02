namespace Dalrotia.Optimizer.Common.Tools
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Threading;

    using Microsoft.Win32;

    /// <summary>
    /// Provides logging functionality via registry and file.
    /// </summary>
    public class Log
    {
        /// <summary>
        /// File last write comparer.
        /// </summary>
        private class FileLastWriteComparer : IComparer<FileInfo>
        {
            /// <summary>
            /// Compares file last write time
            /// </summary>
            /// <param name="fileInfo1">first file</param>
            /// <param name="fileInfo2">second file</param>
            /// <returns>-1 for after, 0 for equal otherwise before</returns>
            public int Compare(FileInfo fileInfo1, FileInfo fileInfo2)
            {
                if (fileInfo1.LastWriteTime == fileInfo2.LastWriteTime)
                {
                    return 0;
                }
                // Sorts newest first: the later write time yields -1. The oldest file is therefore
                // always at the end of a sorted list, which the cleanup loop relies on when it
                // removes Last().
                return fileInfo1.LastWriteTime < fileInfo2.LastWriteTime ? 1 : -1;
            }
        }

        /// <summary>
        /// Log level for enabling logging of functions
        /// </summary>
        [Flags]
        public enum LogLevel : uint
        {
            Fatal = 0x00000001,
            Error = 0x00000002,
            Warning = 0x00000004,
            Info = 0x00000008,
            Verbose = 0x00000010,
            Spam = 0x00000020,
            /// <summary>
            /// The combined levels are cumulative. For example, Infos = 0x1|0x2|0x4|0x8 = 0x0F, so
            /// choosing a level in the registry enables it and everything more severe.
            /// </summary>
            Errors = Fatal | Error,
            Warnings = Errors | Warning,
            Infos = Warnings | Info,
            Details = Infos | Verbose,
            Any = 0xFFFFFFFF
        }

        /// <summary>
        /// Defines output mechanisms for logging
        /// </summary>
        [Flags]
        public enum LogOutput : uint
        {
            None = 0x00000000,
            DbgOut = 0x00000001,
            File = 0x00000002,
            /// <summary>
            /// FileFlush contains the File bit (0x4 + 0x2 = 0x6), so selecting FileFlush alone also
            /// enables file output.
            /// </summary>
            FileFlush = 0x00000004 + File,
            Console = 0x00000008,
            All = 0xFFFFFFFF
        }

        /// <summary>
        /// Defines log columns
        /// </summary>
        [Flags]
        public enum LogColumns : uint
        {
            None = 0x00000000,
            TimeStamp = 0x00000001,
            LogLevel = 0x00000002,
            ProcessId = 0x00000004,
            ThreadId = 0x00000008,
            MethodName = 0x00000010,
            /// <summary>
            /// Full has more than one bit set. InitColumnFormat stops enumerating at the first
            /// combined value, so new single columns must stay below it in value.
            /// </summary>
            Full = 0xFFFFFFFF
        }

        /// <summary>
        /// Combined log setting path.
        /// </summary>
        private const string LogSettingsTemplate = @"Software\Dalrotia\{0}\Logging";

        /// <summary>
        /// Lock object for writing log output and counting threads.
        /// </summary>
        private const string LogLock = "a";
        
        /// <summary>
        /// Combined log directory.
        /// </summary>
        private static readonly string LogDirTemplate = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Dalrotia\{0}\Logs\";

        /// <summary>
        /// Combined log setting path.
        /// </summary>
        private static string _logSettings = string.Empty;

        /// <summary>
        /// Combined log directory.
        /// </summary>
        private static string _logDir = string.Empty;

        /// <summary>
        /// Max log file size
        /// </summary>
        private const int MaxLogFileSize = 50 * 1024 * 1024; // Max 50 MB

        /// <summary>
        /// Max count of log lines retained in memory, used for dumps.
        /// </summary>
        private const int MaxLogBufferLines = 200;

        /// <summary>
        /// Max count of log files
        /// </summary>
        private static int MaxLogFileCount = 10;

        /// <summary>
        /// Counter for active threads.
        /// </summary>
        private static int _threadCount = 0;

        /// <summary>
        /// Avoid to many registry settings load when calling Dbg() twice within a 1000 ticks (ms)
        /// </summary>
        private static int _lastDbgReadLogSettings = 0;

        /// <summary>
        /// The reload log settings lock
        /// </summary>
        private static readonly object ReloadLogSettingsLock = new object();

        /// <summary>
        /// Initialized file and directory info.
        /// </summary>
        /// <param name="productName">Application (process) name (<c>e.g.\ OptimizerDesktop</c>).</param>
        public static void Init(string productName)
        {
            Init(productName, productName, true);
        }

        /// <summary>
        /// Initialized file and directory info.
        /// </summary>
        /// <param name="logSettingsPath">Application name (<c>e.g.\ OptimizerDesktop</c>).</param>
        /// <param name="logDirPath">Log directory (<c>e.g.\ OptimizerDesktop</c>).</param>
        /// <param name="writeHeadLine">Flag for writing header line.</param>
        public static void Init(string logSettingsPath, string logDirPath, bool writeHeadLine = true)
        {
            // _processName doubles as the "initialized" flag, so only the first Init call has any
            // effect, and Dbg drops every message until this point.
            if (_processName != null)
            {
                // Initialize already once
                return;
            }

            try
            {
                Process currentProcess = Process.GetCurrentProcess();
                _processName = currentProcess.ProcessName;
                _processId = currentProcess.Id;
            }
            catch (Exception)
            {
                // Not the main application process, e.g. windows service
                if (_processName == null)
                {
                    _processName = "Unknown";
                }
            }

            // Combine all path properly once
            _logSettings = string.Format(LogSettingsTemplate, logSettingsPath);
            _logDir = string.Format(LogDirTemplate, logDirPath);

            if (!ReadLogSettings())
            {
                DbgOut.WriteLine("no log: " + _processName);
            }

            // Initialize _columnFormat
            InitColumnFormat();

            // The constructor opens the log file and writes the banner lines. LogHeadLine then
            // adds the column header after them.
            _log = new Log(writeHeadLine);

            if (writeHeadLine)
            {
                LogHeadLine();
            }
        }

        /// <summary>
        /// Log with fatal level
        /// </summary>
        /// <param name="module">The log module.</param>
        /// <param name="msg">The message to log</param>
        public static void Fatal(LogModule module, string msg)
        {
            Dbg(LogLevel.Fatal, module, msg);
        }

        /// <summary>
        /// Log with error level
        /// </summary>
        /// <param name="module">The log module</param>
        /// <param name="msg">The message to log</param>
        public static void Error(LogModule module, string msg)
        {
            Dbg(LogLevel.Error, module, msg);
        }

        /// <summary>
        /// Log with warning level
        /// </summary>
        /// <param name="module">The log module</param>
        /// <param name="msg">The message to log</param>
        public static void Warning(LogModule module, string msg)
        {
            Dbg(LogLevel.Warning, module, msg);
        }

        /// <summary>
        /// Log with info level
        /// </summary>
        /// <param name="module">The log module</param>
        /// <param name="msg">The message to log</param>
        /// <param name="force">Force logging for besonders start the product for first startup logging.</param>
        public static void Info(LogModule module, string msg, bool force = false)
        {
            Dbg(LogLevel.Info, module, msg, null, force);
        }

        /// <summary>
        /// Log with verbose level
        /// </summary>
        /// <param name="module">The log module</param>
        /// <param name="msg">The message to log</param>
        public static void Verbose(LogModule module, string msg)
        {
            Dbg(LogLevel.Verbose, module, msg);
        }

        /// <summary>
        /// Log with spam level
        /// </summary>
        /// <param name="module">The log module</param>
        /// <param name="msg">The message to log</param>
        public static void Spam(LogModule module, string msg)
        {
            Dbg(LogLevel.Spam, module, msg);
        }

        /// <summary>
        /// Log with any level
        /// </summary>
        /// <param name="module">The log module</param>
        /// <param name="msg">The message to log</param>
        public static void Any(LogModule module, string msg)
        {
            Dbg(LogLevel.Any, module, msg);
        }

        /// <summary>
        /// Logs new (external) thread started.
        /// </summary>
        /// <param name="caller">Caler string (thread lineage).</param>
        /// <param name="msg">The log message.</param>
        public static void LogThreadStart(string caller, string msg)
        {
            // These checks come before taking the lock, so thread tracking costs nothing when Spam
            // or the Thread module is disabled. The counter then only counts threads started while
            // both are enabled.
            if ((_levels & LogLevel.Spam) == 0)
            {
                return;
            }

            if ((_modules & LogModule.Thread) == 0)
            {
                return;
            }

            lock (LogLock)
            {
                _threadCount++;
                // The caller is passed explicitly so that Dbg does not walk the stack, whose depth
                // differs on this path.
                Dbg(LogLevel.Spam, LogModule.Thread, "thread start (" + _threadCount + "): " + msg, caller);
            }
        }

        /// <summary>
        /// Logs thread terminating.
        /// </summary>
        /// <param name="caller">Caler string (thread lineage).</param>
        /// <param name="msg">The log message.</param>
        public static void LogThreadEnd(string caller, string msg)
        {
            if ((_levels & LogLevel.Spam) == 0)
            {
                return;
            }

            if ((_modules & LogModule.Thread) == 0)
            {
                return;
            }

            // Operations on _threadCount may not be atomic... this other AFAIK.
            lock (LogLock)
            {
                _threadCount--;
                Dbg(LogLevel.Spam, LogModule.Thread, "thread end (" + _threadCount + "): " + msg, caller);
            }
        }

        /// <summary>
        /// Reads setting from local system registry.
        /// </summary>
        /// <returns>The flag for success.</returns>
        private static bool ReadLogSettings()
        {
            // Defaults are reset on every read, so deleting a registry value reverts it to these
            // settings on the next reload.
            _levels = LogLevel.Errors;
            _modules = LogModule.Any;
            _outputs = LogOutput.FileFlush;
            _columns = LogColumns.Full;

            try
            {
                RegistryKey regKey = Registry.LocalMachine.OpenSubKey(_logSettings);

                if (regKey == null)
                {
                    // Without the key, logging keeps the defaults above: errors only, to flushed
                    // files.
                    return false;
                }

                object val = regKey.GetValue("Complete");
                // Values are cast directly to int, so they must be REG_DWORD. A value of any other
                // type throws, and the settings already applied before it stay in effect.
                if (val != null && (int)val == 1)
                {
                    // force all log outputs, adjust log settings
                    _levels = LogLevel.Any;
                    _modules = LogModule.Any;
                    _outputs = LogOutput.FileFlush;
                    _columns = LogColumns.Full;
                }

                // Level, Module, Output and Columns are read after "Complete", so explicit values
                // override what "Complete" forces.
                val = regKey.GetValue("Level");
                if (val != null)
                {
                    _levels = (LogLevel)(int)val;
                }

                val = regKey.GetValue("Module");
                if (val != null)
                {
                    _modules = (LogModule)(int)val;
                }

                val = regKey.GetValue("Output");
                if (val != null)
                {
                    _outputs = (LogOutput)(int)val;
                }

                val = regKey.GetValue("Columns");
                if (val != null)
                {
                    _columns = (LogColumns)(int)val;
                }

                val = regKey.GetValue("MaxLogFileCount");
                if (val != null)
                {
                    var count = (int)val;
                    // Only counts from 1 to 99 are accepted. Anything else keeps the previous
                    // MaxLogFileCount, which starts at 10.
                    if (count > 0 && count < 100)
                    {
                        MaxLogFileCount = count;
                    }
                }

                regKey.Close();
                regKey.Dispose();
                return true;
            }
            catch (Exception)
            {
                // Log not installed → 'quiet' operation.
                return false;
            }
        }

        /// <summary>
        /// Reload log settings once per 1000 ticks.
        /// </summary>
        private static void ReloadLogSettings()
        {
            lock (ReloadLogSettingsLock)
            {
                // The subtraction is done in int, so it still gives the elapsed time when
                // TickCount wraps around. After the finalizer sets the stamp to int.MaxValue, the
                // difference is normally negative and reloading stops.
                if (Environment.TickCount - _lastDbgReadLogSettings >= 1000)
                {
                    ReadLogSettings();
                    // The stamp is taken after the read, so the interval of at least 1000 ms is
                    // measured from when the read finished.
                    _lastDbgReadLogSettings = Environment.TickCount;
                }
            }
        }

        /// <summary>
        /// Basic logging method.
        /// </summary>
        /// <param name="level">The log level.</param>
        /// <param name="module">The log module.</param>
        /// <param name="msg">The log massage.</param>
        /// <param name="caller">Optional calling method name.</param>
        /// <param name="force">Indicates that the log will created anyway.</param>
        private static void Dbg(LogLevel level, LogModule module, string msg, string caller = null, bool force = false)
        {
            // If _processName not present, Log init wasn't called. Returning silently.
            if (_processName == null)
            {
                return;
            }

            ReloadLogSettings();

            // The limit is 1024 * 1024 = 1,048,576 characters. A null msg throws here.
            if (msg.Length > 1024 * 1024)
            {
                // Clamp message to max size, to avoid possible crashes
                msg = msg.Remove(1024 * 1024);
            }

            string callerStr;

            if (caller == null)
            {
                // find caller
                var stackFrame = new StackFrame(2);
                var methode = stackFrame.GetMethod();

                if (methode != null)
                {
                    if (methode.ReflectedType != null)
                    {
                        callerStr = methode.ReflectedType.Name + "." + methode.Name;
                    }
                    else
                    {
                        callerStr = "unknown_type." + methode.Name;
                    }
                }
                else
                {
                    callerStr = "Program";
                }
            }
            else
            {
                callerStr = caller;
            }

            // build stream
            string sLevel = ((int)level).ToString("X8");
            int managedThreadId = Thread.CurrentThread.ManagedThreadId;
            string threadId = managedThreadId.ToString("X8");
            string shortLog = string.Format("{0}\t{1}\t{2}\t{3}", DateTime.Now.ToString("HH:mm:ss.fff"), threadId, callerStr, msg);
            // The short line goes into the history cache before any filtering, so dumps also
            // contain messages that the current settings suppress.
            AddToLogCache(shortLog);
            // force bypasses the level, output and module filters, but each output is still
            // checked again in LogWrite.
            if (!force)
            {
                // No log, if level isn't enabled
                if ((level & _levels) == 0)
                {
                    return;
                }

                // No log, if no output is enabled.
                if (_outputs == LogOutput.None)
                {
                    return;
                }

                // No log, if module isn't enabled.
                if ((_modules & module) == 0)
                {
                    return;
                }
            }

            // The argument order must match the placeholder indexes built in InitColumnFormat: 0
            // timestamp, 1 level, 2 process, 3 thread, 4 method, 5 message.
            string logLine = string.Format(
                _columnFormat,
                DateTime.Now.ToString("yyyyMMdd/HH:mm:ss.fff"),
                sLevel,
                _processId.ToString("X8"),
                threadId,
                callerStr,
                msg);

            // possibility to write in file, console, and standard debug channel
            LogWrite(level, logLine, shortLog);
        }

        /// <summary>
        /// Tests if a given value is a mask of two or more flags.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns><c>true</c>, if combined.</returns>
        private static bool IsCombined(uint value)
        {
            // Counts the set bits. For example, Full (0xFFFFFFFF) has 32, and TimeStamp (0x1) has
            // one.
            int ones = 0;
            for (int i = 0; i < 32; i++)
            {
                if (((1 << i) & value) != 0)
                {
                    ones++;
                }
            }

            return ones > 1;
        }

        /// <summary>
        /// Creates column format based on runtime information.
        /// </summary>
        private static void InitColumnFormat()
        {
            _columnFormat = string.Empty;

            int index = 0;
            // Enum.GetValues returns the values sorted by unsigned magnitude: None, then the
            // single columns, then Full.
            foreach (LogColumns col in Enum.GetValues(typeof(LogColumns)))
            {
                // The loop stops at Full, so index ends up counting None plus the five single
                // columns.
                if (IsCombined((uint)col))
                {
                    break;
                }

                if (((uint)col & (uint)_columns) > 0)
                {
                    if (!string.Empty.Equals(_columnFormat))
                    {
                        _columnFormat += "\t";
                    }

                    // index - 1 compensates for None at position 0. For example, TimeStamp at
                    // index 1 becomes "{0}" and MethodName at index 5 becomes "{4}".
                    _columnFormat += string.Format("{{{0}}}", index - 1);
                }

                index++;
            }

            if (!string.Empty.Equals(_columnFormat))
            {
                _columnFormat += "\t";
            }

            // The message placeholder is always appended last, with index 6 - 1 = 5. With Columns
            // = TimeStamp|MethodName, the format is "{0}\t{4}\t{5}".
            _columnFormat += string.Format("{{{0}}}", index - 1);
        }

        /// <summary>
        /// Logs header "lines".
        /// </summary>
        private static void LogHeadLine()
        {
            string shortLog = string.Format("{0}\t\t{1}\t\t{2}\t\t{3}", "Time", "Thread", "Method", "Msg");

            // Tabs are doubled only in the header, to spread out the column titles. The arguments
            // follow the same order as in Dbg.
            string line = string.Format(_columnFormat.Replace("\t", "\t\t"), "Datetime", "Level", "Process", "Thread", "Method", "Msg");

            LogWrite(LogLevel.Any, line, shortLog);
        }

        /// <summary>
        /// Logs to file and/or console.
        /// </summary>
        /// <param name="level">The log level.</param>
        /// <param name="line">The log line.</param>
        /// <param name="shortLog">The log line for console.</param>
        private static void LogWrite(LogLevel level, string line, string shortLog)
        {
            // One lock covers all outputs, so console colour changes and writes from different
            // threads cannot interleave.
            lock (LogLock)
            {
                DbgOut.WriteLineIf((_outputs & LogOutput.DbgOut) != 0, line);
                if ((_outputs & LogOutput.Console) != 0)
                {
                    if ((level & LogLevel.Fatal) != 0)
                    {
                        Console.ForegroundColor = ConsoleColor.Magenta;
                    }
                    else if ((level & LogLevel.Error) != 0)
                    {
                        Console.ForegroundColor = ConsoleColor.Red;
                    }
                    else if ((level & LogLevel.Warning) != 0)
                    {
                        Console.ForegroundColor = ConsoleColor.Yellow;
                    }
                    else if ((level & LogLevel.Info) != 0)
                    {
                        Console.ForegroundColor = ConsoleColor.White;
                    }
                    else if ((level & LogLevel.Verbose) != 0)
                    {
                        Console.ForegroundColor = ConsoleColor.Gray;
                    }
                    else if ((level & LogLevel.Spam) != 0)
                    {
                        Console.ForegroundColor = ConsoleColor.DarkGray;
                    }

                    Console.WriteLine(shortLog);
                    // The colour is reset after every line, so unrelated console output keeps the
                    // default colour.
                    Console.ResetColor();
                }

                if ((_outputs & LogOutput.File) != 0)
                {
                    if (_writer != null)
                    {
                        try
                        {
                            _writer.WriteLine(line);
                            // Without flushing, lines stay in the StreamWriter buffer until it
                            // fills or is closed.
                            if ((_outputs & LogOutput.FileFlush) != 0)
                            {
                                _writer.Flush();
                            }
                        }
                        catch (Exception ex)
                        {
                            DbgOut.WriteLineIf((_outputs & LogOutput.DbgOut) != 0, ex.Message);
                            if ((_outputs & LogOutput.Console) != 0)
                            {
                                Console.WriteLine(ex.Message);
                            }
                        }
                    }

                    if (_file != null)
                    {
                        try
                        {
                            // Rotation is checked after writing, so a file can grow past 50 * 1024
                            // * 1024 = 52,428,800 bytes by the last line written.
                            if (_file.Length > MaxLogFileSize)
                            {
                                // create new
                                if (_writer != null)
                                {
                                    // Closing the writer also closes the underlying stream. _file
                                    // is closed again afterwards before it is dropped.
                                    _writer.Close();
                                    _writer.Dispose();
                                    _writer = null;
                                }

                                _file.Close();
                                _file.Dispose();
                                _file = null;

                                // This runs inside LogLock, so no other line can be written while
                                // the new file and its cleanup thread are being set up.
                                InitLogFile();
                            }
                        }
                        catch (Exception ex)
                        {
                            DbgOut.WriteLineIf((_outputs & LogOutput.DbgOut) != 0, ex.Message);
                            if ((_outputs & LogOutput.Console) != 0)
                            {
                                Console.WriteLine(ex.Message);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Format of a log line built from the enabled columns.
        /// </summary>
        private static string _columnFormat = string.Empty;

        /// <summary>
        /// process identifier for the logging
        /// </summary>
        private static string _processName = null;

        /// <summary>
        /// Logging process numeric id.
        /// </summary>
        private static int _processId = 0;

        /// <summary>
        /// File handle for logging file mechanism 
        /// </summary>
        private static FileStream _file;

        /// <summary>
        /// The stream writer for buffering
        /// </summary>
        private static StreamWriter _writer;

        /// <summary>
        /// log levels , default setting: error level
        /// </summary>
        private static LogLevel _levels = (LogLevel)0;

        /// <summary>
        /// log modules, default setting: any module
        /// </summary>
        private static LogModule _modules = (LogModule)0;

        /// <summary>
        /// log output mechanisms, default setting: file with flushing
        /// </summary>
        private static LogOutput _outputs = LogOutput.None;

        /// <summary>
        /// Log file column defines
        /// </summary>
        private static LogColumns _columns = LogColumns.None;

        /// <summary>
        /// Log history cache (last lines).
        /// </summary>
        private static readonly List<string> LogHistoryCache =
            new List<string>(MaxLogBufferLines);

        /// <summary>
        /// log object to keep settings and functions outside
        /// </summary>
        private static Log _log = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="Log" /> class for non static private initialize
        /// </summary>
        /// <param name="writeHeadLine">if set to <c>true</c> [write head line].</param>
        private Log(bool writeHeadLine)
        {
            // The file is opened before the banner is logged, so the banner lines go into it.
            InitLogFile();
            Process proc;
            try
            {
                proc = Process.GetCurrentProcess();
            }
            catch (Exception)
            {
                proc = null;
            }

            if (!writeHeadLine)
            {
                return;
            }

            // The banner is logged with level Any, so it passes every level filter. It still needs
            // General or Startup to be an enabled module.
            Any(LogModule.General | LogModule.Startup, "------------------------------------------------------");
            if (proc != null)
            {
                Any(
                    LogModule.General | LogModule.Startup,
                    string.Format(
                        "log started: {0}, {1}, {2}, {3}",
                        proc.Id,
                        proc.ProcessName,
                        proc.MainModule.FileName,
                        proc.MainModule.FileVersionInfo.FileVersion));
            }
            else
            {
                Any(LogModule.General | LogModule.Startup, "log started: Unknown process");
            }

            Any(LogModule.General | LogModule.Startup, "------------------------------------------------------");
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="Log" /> class.
        /// </summary>
        ~Log()
        {
            // Pushes the reload stamp far ahead, so later Dbg calls skip re-reading the registry
            // during shutdown.
            _lastDbgReadLogSettings = int.MaxValue;
            if (_file != null)
            {
                _file.Dispose();
            }
        }

        /// <summary>
        /// Gets the logfile folder by determining special registry path and creating a folder if needed.
        /// </summary>
        /// <returns>
        /// Logfile folder path.
        /// </returns>
        private static string GetLogfileFolder()
        {
            var folder = _logDir;

            if (!Directory.Exists(folder))
            {
                // CreateDirectory also creates any missing parent folders under the common
                // application data path.
                Directory.CreateDirectory(folder);
            }

            return folder;
        }

        /// <summary>
        /// Initiallize and create the log files (current and compleate) 
        /// </summary>
        private static void InitLogFile()
        {
            if ((_outputs & LogOutput.File) != 0)
            {
                // cleanup thread
                var folder = GetLogfileFolder();
                // Old files are pruned on a separate low-priority thread, so opening the log is
                // not delayed. The new file may or may not exist yet when the thread lists the
                // folder.
                var cleanupThread = new Thread(() =>
                {
                    try
                    {
                        var di = new DirectoryInfo(folder);

                        // Get list of files sorted by LastWriteTime
                        var fileList = di.GetFiles(_processName + "*.log", SearchOption.TopDirectoryOnly)
                            .Where(f => !f.Name.EndsWith(".dmp.log", StringComparison.OrdinalIgnoreCase))
                            .ToList();
                        fileList.Sort(new FileLastWriteComparer());

                        // With a newest-first sort, the end of the list is the oldest file. Each
                        // pass removes it from the list even when deleting fails, so the loop
                        // always terminates.
                        while (fileList.Count() > MaxLogFileCount)
                        {
                            try
                            {
                                // Delete oldest
                                File.Delete(Path.Combine(folder, fileList.Last().Name));
                            }
                            catch (Exception ex)
                            {
                                Warning(
                                    LogModule.General,
                                    string.Format("Delete log file failed: {0} ({1})", fileList.Last(), ex.Message));
                            }

                            fileList.Remove(fileList.Last());
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors are reported through the logger itself. They take LogLock in
                        // LogWrite, which the cleanup thread does not hold at this point.
                        Error(LogModule.General, "Cleanup log files failed: " + ex.Message);
                    }
                })
                {
                    Priority = ThreadPriority.Lowest
                };
                cleanupThread.Start();

                // initialize log handles
                var logFilename = folder
                    + _processName + "."
                    + DateTime.Now.ToString("ddMMyyyyHHmmssfff") + "."
                    + _processId + ".log";

                try
                {
                    // FileMode.Create overwrites a file of the same name. If this fails, _file and
                    // _writer stay null, and LogWrite then skips file output.
                    _file = new FileStream(logFilename, FileMode.Create, FileAccess.Write);
                    _writer = new StreamWriter(_file, Encoding.UTF8);
                }
                catch (Exception)
                {
                    Error(LogModule.General, "Create log file failed: " + logFilename);
                }
            }
        }

        /// <summary>
        /// Adds log message to the log cache
        /// </summary>
        /// <param name="msg">Log message to add</param>
        private static void AddToLogCache(string msg)
        {
            lock (LogHistoryCache)
            {
                // Remove first
                if (LogHistoryCache.Count >= MaxLogBufferLines)
                {
                    LogHistoryCache.RemoveAt(0);
                }

                // Add to the end
                LogHistoryCache.Add(msg);
            }
        }

        /// <summary>
        /// Gets the log log history for logging
        /// </summary>
        /// <returns>Log entries as string arr</returns>
        public static string[] GetLogLogHistory()
        {
            lock (LogHistoryCache)
            {
                // Get the log entries
                var res = new string[LogHistoryCache.Count];
                // Copies under the lock, so callers get a snapshot that later log calls cannot
                // change.
                LogHistoryCache.CopyTo(res);
                return res;
            }
        }

        /// <summary>
        /// Writes a dump from the log.
        /// Deletes old dumps and keep unwanted but probably important files.
        /// </summary>
        public static void DumpLogHistory()
        {
            var folder = GetLogfileFolder();

            var fileList = Directory.GetFiles(folder, _processName + "*.dmp.log");
            var filesToDelete = new List<string>();
            filesToDelete.AddRange(fileList);
            // Sorted by ordinal name, so ".00." comes first and the highest number, which is the
            // oldest dump, comes last.
            filesToDelete.Sort();

            // Trims to MaxLogFileCount existing dumps. With the new one written below, up to
            // MaxLogFileCount + 1 dumps remain.
            while (filesToDelete.Count() > MaxLogFileCount)
            {
                try
                {
                    // Delete oldest
                    File.Delete(filesToDelete.Last());
                }
                catch (Exception)
                {
                    Error(LogModule.General, "Delete dm.log file failed: " + filesToDelete.Last());
                }

                filesToDelete.Remove(filesToDelete.Last());
            }

            // Rename old ones
            for (var i = filesToDelete.Count; i > 0; i--)
            {
                var newFileName = folder + _processName + "." + i.ToString("00") + ".dmp.log";
                try
                {
                    File.Move(filesToDelete[i - 1], newFileName);
                }
                catch (Exception)
                {
                    Error(LogModule.General, "Renaming dmp.log file failed: " + filesToDelete[i - 1] + "->" + newFileName);
                }
            }

            // Write new one
            var logFilename = folder + _processName + ".00.dmp.log";

            try
            {
                using (var writer = new FileStream(logFilename, FileMode.Create, FileAccess.Write))
                {
                    using (var sw = new StreamWriter(writer))
                    {
                        // This reads the version from the process by id. If that throws, the catch
                        // below reports a failed dump, and the file may be left with only partial
                        // content.
                        sw.WriteLine(_processName + " " + Process.GetProcessById(_processId).MainModule.FileVersionInfo.FileVersion + " (" + _processId + ")");
                        // The cache lock is held while writing to disk, so logging threads wait in
                        // AddToLogCache until the dump is finished.
                        lock (LogHistoryCache)
                        {
                            foreach (var line in LogHistoryCache)
                            {
                                sw.WriteLine(line);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                Error(LogModule.General, "Create dmp file failed: " + logFilename);
            }
        }
    }
}
