/*
 * Writes leveled, per-module log lines to the debugger output, the console and a size-rotated
 * file, filtered by settings read from a registry key. Init must run first: it fixes the process
 * name, reads the settings, builds the column format and creates the single Log instance, whose
 * constructor queues the header lines. Every public logging call goes through Dbg. Dbg rereads the
 * settings at most about every ten seconds and records a short line in a 200-line history. If the
 * level, module and output filters pass, it hands the full line to LogWrite, which opens the file
 * and writes the header on the first record. DumpLogHistory shifts numbered dump files and writes
 * the history to a new one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Microsoft.Win32;

namespace Dalrotia.Optimizer.Common.Tools
{
    /// <summary>
    /// Used only through static members; the one instance is built by Init and held in _log.
    /// </summary>
    public class Log
    {
        /// <summary>
        /// Bits choosing the columns placed before the message; InitColumnFormat walks the
        /// single-bit values in ascending order, so the bit order fixes the column order, and Full
        /// turns every column on.
        /// </summary>
        [Flags]
        public enum LogColumns : uint
        {
            None = 0u,
            TimeStamp = 1u,
            LogLevel = 2u,
            ProcessId = 4u,
            ThreadId = 8u,
            MethodName = 16u,
            Full = 4294967295u
        }

        /// <summary>
        /// Single-bit levels plus cumulative masks: Errors (3) is Fatal|Error, Warnings (7) adds
        /// Warning, Infos (15) adds Info and Details (31) adds Verbose, so a registry Level of 7
        /// logs fatal, error and warning lines.
        /// </summary>
        [Flags]
        public enum LogLevel : uint
        {
            Fatal = 1u,
            Error = 2u,
            Warning = 4u,
            Info = 8u,
            Verbose = 16u,
            Spam = 32u,
            Errors = 3u,
            Warnings = 7u,
            Infos = 15u,
            Details = 31u,
            Any = 4294967295u
        }

        /// <summary>
        /// FileFlush (6) is File (2) plus bit 4, so choosing it also turns file output on.
        /// </summary>
        [Flags]
        public enum LogOutput : uint
        {
            None = 0u,
            DbgOut = 1u,
            File = 2u,
            FileFlush = 6u,
            Console = 8u,
            All = 4294967295u
        }

        /// <summary>
        /// Orders newest first: a file written later compares as smaller, so after sorting the
        /// oldest log files sit at the end of the list, where the cleanup deletes them.
        /// </summary>
        private class FileLastWriteComparer : IComparer<FileInfo>
        {
            public int Compare(FileInfo fileInfo1, FileInfo fileInfo2)
            {
                if (fileInfo1.LastWriteTime == fileInfo2.LastWriteTime)
                {
                    return 0;
                }

                if (!(fileInfo1.LastWriteTime < fileInfo2.LastWriteTime))
                {
                    return -1;
                }

                return 1;
            }
        }

        /// <summary>
        /// Shared by the thread counter and LogWrite, so counting and writing never interleave
        /// between threads.
        /// </summary>
        private const string LogLock = "a";
        /// <summary>
        /// 50 MiB (50 × 1024 × 1024); once the open file grows past it, LogWrite closes it and
        /// starts a new one.
        /// </summary>
        private const int MaxLogFileSize = 52428800;
        /// <summary>
        /// Capacity of the history kept by AddToLogCache; when a 201st line arrives, the oldest is
        /// dropped.
        /// </summary>
        private const int MaxLogBufferLines = 200;

        /// <summary>
        /// TickCount of the last settings reload, compared with the current tick in
        /// ReloadLogSettings to limit rereads.
        /// </summary>
        private static int _lastDbgReadLogSettings;
        /// <summary>
        /// The current log file and its UTF-8 writer; LogWrite skips file output while they are
        /// null, before InitLogFile succeeds and briefly during rotation.
        /// </summary>
        private static FileStream _file;
        private static StreamWriter _writer;

        /// <summary>
        /// Registry path with a {0} slot for the product, filled in by Init.
        /// </summary>
        private static readonly string LogSettingsTemplate = GetLogSettingsTemplate();
        /// <summary>
        /// A {0} slot for the folder name; the path ends in a backslash, which DumpLogHistory
        /// relies on when it appends file names by plain concatenation.
        /// </summary>
        private static readonly string LogDirTemplate = string.Concat(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "\\Dalrotia\\{0}\\Logs\\");
        private static string _logSettings = string.Empty;
        private static string _logDir = string.Empty;
        /// <summary>
        /// True until LogWrite handles its first line; that call opens the file and writes the
        /// queued header to each output.
        /// </summary>
        private static bool _firstRecord = true;
        private static int _threadCount = 0;
        private static readonly object CheckLogSettingsLock = new object();
        private static readonly object ReloadLogSettingsLock = new object();
        /// <summary>
        /// Built by InitColumnFormat. Argument indices are fixed (0 time, 1 level, 2 process, 3
        /// thread, 4 method, 5 message), and only the enabled ones appear.
        /// </summary>
        private static string _columnFormat = "";
        /// <summary>
        /// Null until Init runs. Dbg drops everything while it is null, and Init returns at once
        /// when it is not, so only the first Init call takes effect.
        /// </summary>
        private static string _processName = null;
        private static int _processId = 0;
        /// <summary>
        /// Number of log files and dump files kept; a registry value replaces it only when between
        /// 1 and 99, and a reload does not reset it.
        /// </summary>
        private static int MaxLogFileCount = 10;
        /// <summary>
        /// The filters are zero before Init; ReadLogSettings resets and sets them on every reload.
        /// </summary>
        private static LogLevel _levels = 0;
        private static LogModule _modules = 0;
        private static LogOutput _outputs = LogOutput.None;
        private static LogColumns _columns = LogColumns.None;
        private static readonly List<string> LogHistoryCache = new List<string>(MaxLogBufferLines);
        /// <summary>
        /// Filled by the constructor and LogHeadLine; LogWrite writes these lines with the first
        /// record and then clears the list.
        /// </summary>
        private static readonly List<string> LogHeader = new List<string>(8);
        private static Log _log = null;

        /// <summary>
        /// Lets the host take over console output: when a handler returns true, LogWrite skips its
        /// own colored Console.WriteLine for that line. With several handlers, only the last one's
        /// result counts, as with any delegate invocation list.
        /// </summary>
        public static event Func<LogLevel, string, bool> OnCustomConsoleLog;

        public static bool IsConsoleEnabled
        {
            get { return (_outputs & LogOutput.Console) != 0; }
        }

        /// <summary>
        /// On a 64-bit OS the key goes under Wow6432Node. The doubled braces survive string.Format
        /// as a literal {0}, giving for example Software\Wow6432Node\...\{0}\Logging, which Init
        /// fills with the product.
        /// </summary>
        private static string GetLogSettingsTemplate()
        {
            string wowNode = "";
            if (Environment.Is64BitOperatingSystem)
            {
                wowNode = "\\Wow6432Node";
            }

            return string.Format("Software{0}\\Dalrotia\\{{0}}\\Logging", wowNode);
        }

        /// <summary>
        /// Uses the product name for both the settings key and the log folder, with no extra header
        /// line.
        /// </summary>
        public static void Init(string productName)
        {
            Init(productName, productName, "");
        }

        public static void Init(string logSettingsPath, string logDirPath, string headerExtraLine = "")
        {
            if (_processName != null)
            {
                return;
            }

            try
            {
                Process process = Process.GetCurrentProcess();
                // Splitting at every invalid path character and rejoining removes those
                // characters, so the name can go into log file names.
                _processName = string.Concat(process.ProcessName.Split(Path.GetInvalidPathChars()));
                _processId = process.Id;
            }
            catch (Exception)
            {
                // If the name was read before the failure (the Id read comes after it), it is
                // kept; otherwise the name falls back to Unknown.
                if (_processName == null)
                {
                    _processName = "Unknown";
                }
            }

            _logSettings = string.Format(LogSettingsTemplate, logSettingsPath);
            _logDir = string.Format(LogDirTemplate, logDirPath);
            // False means the key is missing or unreadable, so the defaults (errors only, to a
            // flushed file) stay in force; the note goes to debugger output only if DbgOut is set.
            if (!ReadLogSettings() && (_outputs & LogOutput.DbgOut) != 0)
            {
                DbgOut.WriteLine("no log: " + _processName);
            }

            // Must follow ReadLogSettings, since the format depends on the chosen columns, and
            // precede the constructor, whose title line is formatted with it. Later reloads change
            // _columns but do not rebuild this format.
            InitColumnFormat();
            _log = new Log(headerExtraLine);
        }

        public static void Fatal(LogModule module, string msg)
        {
            Dbg(LogLevel.Fatal, module, msg, null, false);
        }

        public static void Error(LogModule module, string msg)
        {
            Dbg(LogLevel.Error, module, msg, null, false);
        }

        public static void Warning(LogModule module, string msg)
        {
            Dbg(LogLevel.Warning, module, msg, null, false);
        }

        /// <summary>
        /// force logs the line even when the level or module filter would drop it.
        /// </summary>
        public static void Info(LogModule module, string msg, bool force = false)
        {
            Dbg(LogLevel.Info, module, msg, null, force);
        }

        public static void Verbose(LogModule module, string msg)
        {
            Dbg(LogLevel.Verbose, module, msg, null, false);
        }

        public static void Spam(LogModule module, string msg)
        {
            Dbg(LogLevel.Spam, module, msg, null, false);
        }

        /// <summary>
        /// Level Any has every bit set, so it passes any non-zero level filter.
        /// </summary>
        public static void Any(LogModule module, string msg)
        {
            Dbg(LogLevel.Any, module, msg, null, false);
        }

        /// <summary>
        /// Returns before counting unless Spam and the Thread module are both enabled, so the
        /// counter only tracks threads started and ended while that logging is on.
        /// </summary>
        public static void LogThreadStart(string caller, string msg)
        {
            if ((_levels & LogLevel.Spam) == 0)
            {
                return;
            }

            if ((_modules & LogModule.Thread) == 0)
            {
                return;
            }

            // The counter change and its line happen under LogLock. Dbg then takes the same lock
            // in LogWrite on this thread, which a Monitor lock allows.
            lock (LogLock)
            {
                _threadCount++;
                Dbg(LogLevel.Spam, LogModule.Thread, "thread start (" + _threadCount + "): " + msg, caller, false);
            }
        }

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

            lock (LogLock)
            {
                _threadCount--;
                Dbg(LogLevel.Spam, LogModule.Thread, "thread end (" + _threadCount + "): " + msg, caller, false);
            }
        }

        /// <summary>
        /// Resets the filters to the defaults, then overrides them from the key. Complete = 1 turns
        /// every level on, and Level, Module, Output and Columns, read afterwards, still override
        /// it. Values are cast to int, so each must be a DWORD; any exception returns false,
        /// keeping whatever was set before it.
        /// </summary>
        private static bool ReadLogSettings()
        {
            _levels = LogLevel.Errors;
            _modules = LogModule.Any;
            _outputs = LogOutput.FileFlush;
            _columns = LogColumns.Full;
            try
            {
                // Opened read-only under HKLM; if the key is missing, the method returns false and
                // the defaults stay.
                RegistryKey key = Registry.LocalMachine.OpenSubKey(_logSettings);
                if (key == null)
                {
                    return false;
                }

                object value = key.GetValue("Complete");
                if (value != null && (int)value == 1)
                {
                    _levels = LogLevel.Any;
                    _modules = LogModule.Any;
                    _outputs = LogOutput.FileFlush;
                    _columns = LogColumns.Full;
                }

                value = key.GetValue("Level");
                if (value != null)
                {
                    _levels = (LogLevel)(int)value;
                }

                value = key.GetValue("Module");
                if (value != null)
                {
                    _modules = (LogModule)(int)value;
                }

                value = key.GetValue("Output");
                if (value != null)
                {
                    _outputs = (LogOutput)(int)value;
                }

                value = key.GetValue("Columns");
                if (value != null)
                {
                    _columns = (LogColumns)(int)value;
                }

                value = key.GetValue("MaxLogFileCount");
                if (value != null)
                {
                    int count = (int)value;
                    if (count > 0 && count < 100)
                    {
                        MaxLogFileCount = count;
                    }
                }

                key.Close();
                key.Dispose();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The first lock only checks and stamps the tick count, so callers within 10,000 ms of the
        /// last reload return at once. The second lock keeps two reloads from overlapping.
        /// </summary>
        private static void ReloadLogSettings()
        {
            lock (CheckLogSettingsLock)
            {
                if (Environment.TickCount - _lastDbgReadLogSettings < 10000)
                {
                    return;
                }

                _lastDbgReadLogSettings = Environment.TickCount;
            }

            lock (ReloadLogSettingsLock)
            {
                ReadLogSettings();
            }
        }

        private static void Dbg(LogLevel level, LogModule module, string msg, string caller = null, bool force = false)
        {
            if (_processName == null)
            {
                return;
            }

            ReloadLogSettings();
            // Messages longer than 1,048,576 characters are cut to that length.
            if (msg.Length > 1048576)
            {
                msg = msg.Remove(1048576);
            }

            string method;
            if (caller == null)
            {
                // Frame 2 skips Dbg and the public wrapper such as Error or Info, so this names
                // the method that called the wrapper, as Type.Method.
                MethodBase callerMethod = new StackFrame(2).GetMethod();
                if (callerMethod != null)
                {
                    if (callerMethod.ReflectedType != null)
                    {
                        method = callerMethod.ReflectedType.Name + "." + callerMethod.Name;
                    }
                    else
                    {
                        method = "unknown_type." + callerMethod.Name;
                    }
                }
                else
                {
                    method = "Program";
                }
            }
            else
            {
                method = caller;
            }

            // Eight hex digits; for example Error becomes 00000002 and Any becomes FFFFFFFF.
            string levelText = ((uint)level).ToString("X8");
            string threadId = Thread.CurrentThread.ManagedThreadId.ToString("X8");
            string shortLog = string.Format("{0}\t{1}\t{2}\t{3}", DateTime.Now.ToString("HH:mm:ss.fff"), threadId, method, msg);
            // The short line goes into the history before any filter, so a dump holds every
            // message, including those below the configured level.
            AddToLogCache(shortLog);
            // Unless forced, the level and module must each share a bit with the settings and some
            // output must be on.
            if (!force)
            {
                if ((level & _levels) == 0)
                {
                    return;
                }

                if (_outputs == LogOutput.None)
                {
                    return;
                }

                if ((_modules & module) == 0)
                {
                    return;
                }
            }

            // With full columns, the line holds datetime, level, process id (also hex), thread id,
            // method and message, separated by tabs.
            string line = string.Format(_columnFormat, DateTime.Now.ToString("yyyyMMdd/HH:mm:ss.fff", CultureInfo.InvariantCulture), levelText, _processId.ToString("X8"), threadId, method, msg);
            LogWrite(level, line, shortLog);
        }

        /// <summary>
        /// Counts the set bits over 32 positions and reports more than one: 4 and 0 give false, 7
        /// and Full give true.
        /// </summary>
        private static bool IsCombined(uint value)
        {
            int bits = 0;
            for (int bit = 0; bit < 32; bit++)
            {
                if (((1L << bit) & value) != 0L)
                {
                    bits++;
                }
            }

            return bits > 1;
        }

        private static void InitColumnFormat()
        {
            _columnFormat = "";
            int index = 0;
            // Enum.GetValues yields None, TimeStamp, LogLevel, ProcessId, ThreadId, MethodName,
            // Full in ascending unsigned order. None takes index 0 but never matches a mask, hence
            // index - 1: TimeStamp gets {0} and MethodName {4}. The loop stops at Full with index
            // 6, so the message gets {5}. Full columns give {0}\t{1}\t{2}\t{3}\t{4}\t{5}, and None
            // gives {5} alone.
            foreach (LogColumns column in Enum.GetValues(typeof(LogColumns)))
            {
                if (IsCombined((uint)column))
                {
                    break;
                }

                if ((column & _columns) != 0)
                {
                    if (!"".Equals(_columnFormat))
                    {
                        _columnFormat += "\t";
                    }

                    _columnFormat += string.Format("{{{0}}}", index - 1);
                }

                index++;
            }

            if (!"".Equals(_columnFormat))
            {
                _columnFormat += "\t";
            }

            _columnFormat += string.Format("{{{0}}}", index - 1);
        }

        /// <summary>
        /// The history gets titles for its time, thread, method, message layout. The header gets
        /// the column format with doubled tabs, filled with the six titles, so titles of unused
        /// columns drop out too.
        /// </summary>
        private static void LogHeadLine()
        {
            AddToLogCache(string.Format("{0}\t\t{1}\t\t{2}\t\t{3}", "Time", "Thread", "Method", "Msg"));
            string headLine = string.Format(_columnFormat.Replace("\t", "\t\t"), "Datetime", "Level", "Process", "Thread", "Method", "Msg");
            LogHeader.Add(headLine);
        }

        /// <summary>
        /// Runs under LogLock, so lines from different threads never interleave and the
        /// first-record work happens once.
        /// </summary>
        private static void LogWrite(LogLevel level, string line, string shortLog)
        {
            lock (LogLock)
            {
                if (_firstRecord)
                {
                    InitLogFile();
                }

                if ((_outputs & LogOutput.DbgOut) != 0)
                {
                    if (_firstRecord)
                    {
                        foreach (string header in LogHeader)
                        {
                            DbgOut.WriteLine(header);
                        }
                    }

                    DbgOut.WriteLine(line);
                }

                if ((_outputs & LogOutput.Console) != 0)
                {
                    // Invoking an event with no handler yields null, which is not true, so the
                    // built-in console write runs when nothing is attached.
                    if (OnCustomConsoleLog?.Invoke(level, shortLog) != true)
                    {
                        if (_firstRecord)
                        {
                            foreach (string header in LogHeader)
                            {
                                Console.WriteLine(header);
                            }
                        }

                        // Picks the color from the most severe bit set, so a combined level such
                        // as Any shows in magenta.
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
                        Console.ResetColor();
                    }
                }

                if ((_outputs & LogOutput.File) != 0)
                {
                    if (_writer != null)
                    {
                        try
                        {
                            if (_firstRecord)
                            {
                                foreach (string header in LogHeader)
                                {
                                    _writer.WriteLine(header);
                                }
                            }

                            _writer.WriteLine(line);
                            // FileFlush contains the File bit, so this test holds whenever file
                            // output is on, and each line is flushed at once.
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
                            // Past 50 MiB, the writer and file are closed and nulled, and
                            // InitLogFile creates a new timestamped file and reruns the old-file
                            // cleanup.
                            if (_file.Length > MaxLogFileSize)
                            {
                                if (_writer != null)
                                {
                                    _writer.Close();
                                    _writer.Dispose();
                                    _writer = null;
                                }

                                _file.Close();
                                _file.Dispose();
                                _file = null;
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

                // Cleared only after every output has had the header, so it is written once per
                // process and a rotated file starts without it.
                if (_firstRecord)
                {
                    _firstRecord = false;
                    LogHeader.Clear();
                }
            }
        }

        /// <summary>
        /// Creates the folder if missing and returns it with its trailing backslash.
        /// </summary>
        private static string GetLogfileFolder()
        {
            string folder = _logDir;
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            return folder;
        }

        /// <summary>
        /// Does nothing unless file output is on; otherwise starts the cleanup and opens a fresh
        /// file.
        /// </summary>
        private static void InitLogFile()
        {
            if ((_outputs & LogOutput.File) == 0)
            {
                return;
            }

            string path = GetLogfileFolder();
            FileSystemSecurityHelper.SecurePath(path, Process.GetCurrentProcess().ProcessName + "*.log");
            // The cleanup runs on its own lowest-priority thread. It lists this process's .log
            // files except dumps, sorts them newest first and deletes from the end. Its Warning
            // and Error calls wait for LogLock, which the caller holds, instead of re-entering
            // LogWrite.
            new Thread(() =>
            {
                try
                {
                    DirectoryInfo directory = new DirectoryInfo(path);
                    List<FileInfo> files = directory.GetFiles(_processName + "*.log", SearchOption.TopDirectoryOnly)
                        .Where(f => !f.Name.EndsWith(".dmp.log", StringComparison.OrdinalIgnoreCase))
                        .ToList();
                    files.Sort(new FileLastWriteComparer());
                    // Example: with MaxLogFileCount 10 and 12 files, the two oldest go. A failed
                    // delete is logged, and the file still leaves the list so the loop ends.
                    while (files.Count > MaxLogFileCount)
                    {
                        try
                        {
                            File.Delete(Path.Combine(path, files.Last().Name));
                        }
                        catch (Exception ex)
                        {
                            Warning(LogModule.General, string.Format("Delete log file failed: {0} ({1})", files.Last(), ex.Message));
                        }

                        files.Remove(files.Last());
                    }
                }
                catch (Exception ex)
                {
                    Error(LogModule.General, "Cleanup log files failed: " + ex.Message);
                }
            })
            {
                Priority = ThreadPriority.Lowest
            }.Start();

            // Named process name, start time as ddMMyyyyHHmmssfff, process id and .log;
            // FileMode.Create replaces a file of the same name. If the stream cannot be opened,
            // _file stays null and LogWrite skips file output.
            string fileName = Path.Combine(path, _processName + "." + DateTime.Now.ToString("ddMMyyyyHHmmssfff") + "." + _processId + ".log");
            try
            {
                _file = new FileStream(fileName, FileMode.Create, FileAccess.Write);
                _writer = new StreamWriter(_file, Encoding.UTF8);
            }
            catch (Exception)
            {
                DbgOut.WriteLine("Create log file failed: " + fileName);
            }
        }

        /// <summary>
        /// At 200 lines, the oldest is removed before the new one is added, under a lock on the
        /// list that GetLogLogHistory and DumpLogHistory also take.
        /// </summary>
        private static void AddToLogCache(string msg)
        {
            lock (LogHistoryCache)
            {
                if (LogHistoryCache.Count >= MaxLogBufferLines)
                {
                    LogHistoryCache.RemoveAt(0);
                }

                LogHistoryCache.Add(msg);
            }
        }

        /// <summary>
        /// Returns a copy taken under the lock, so callers can use it while logging continues.
        /// </summary>
        public static string[] GetLogLogHistory()
        {
            lock (LogHistoryCache)
            {
                string[] history = new string[LogHistoryCache.Count];
                LogHistoryCache.CopyTo(history);
                return history;
            }
        }

        /// <summary>
        /// Existing processName*.dmp.log files are sorted by name, and those past MaxLogFileCount
        /// are deleted from the end. The rest move up one number, and the history goes into a new
        /// .00 file.
        /// </summary>
        public static void DumpLogHistory()
        {
            string folder = GetLogfileFolder();
            string[] dumpFiles = Directory.GetFiles(folder, _processName + "*.dmp.log");
            List<string> files = new List<string>();
            files.AddRange(dumpFiles);
            files.Sort();
            while (files.Count > MaxLogFileCount)
            {
                try
                {
                    File.Delete(files.Last());
                }
                catch (Exception)
                {
                    Error(LogModule.General, "Delete dm.log file failed: " + files.Last());
                }

                files.Remove(files.Last());
            }

            // Renames from the highest index down, so no target name is still taken: with .00 and
            // .01 present, .01 becomes .02 first, then .00 becomes .01, which frees .00.
            for (int i = files.Count; i > 0; i--)
            {
                string newName = folder + _processName + "." + i.ToString("00") + ".dmp.log";
                try
                {
                    File.Move(files[i - 1], newName);
                }
                catch (Exception)
                {
                    Error(LogModule.General, "Renaming dmp.log file failed: " + files[i - 1] + "->" + newName);
                }
            }

            string dumpFile = folder + _processName + ".00.dmp.log";
            try
            {
                using (FileStream stream = new FileStream(dumpFile, FileMode.Create, FileAccess.Write))
                {
                    using (StreamWriter writer = new StreamWriter(stream))
                    {
                        // The first line names the process, its file version and its id; the
                        // history follows, read under its lock.
                        writer.WriteLine(_processName + " " + Process.GetProcessById(_processId).MainModule.FileVersionInfo.FileVersion + " (" + _processId + ")");
                        lock (LogHistoryCache)
                        {
                            foreach (string entry in LogHistoryCache)
                            {
                                writer.WriteLine(entry);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                Error(LogModule.General, "Create dmp file failed: " + dumpFile);
            }
        }

        /// <summary>
        /// Keeps only the first and last characters with dots between, for example Admin gives
        /// A...n, so the header holds no full user or domain name.
        /// </summary>
        private static string Scramble(string strToScramble)
        {
            return string.Concat(strToScramble.First().ToString(), new string('.', Math.Max(0, strToScramble.Length - 2)), strToScramble.Last().ToString());
        }

        /// <summary>
        /// Queues header lines between dashed rules: start time, OS and runtime, process and
        /// binary, command line, user session with masked names and an optional extra line. It then
        /// copies them into the history and adds the column title line; nothing is written until
        /// the first LogWrite.
        /// </summary>
        private Log(string headerExtraLine)
        {
            Process process;
            try
            {
                process = Process.GetCurrentProcess();
            }
            catch (Exception)
            {
                process = null;
            }

            LogHeader.Add("------------------------------------------------------");
            LogHeader.Add("Log started at " + DateTime.Now.ToString("yyyyMMdd/HH:mm:ss.fff", CultureInfo.InvariantCulture));
            LogHeader.Add(string.Format("OS: {0} (64bit {1}) Runtime {2} Current directory: {3}", Environment.OSVersion, Environment.Is64BitOperatingSystem, Environment.Version, Environment.CurrentDirectory));
            LogHeader.Add(process != null
                ? string.Format("Process: {0} (64bit {1}), {2}\r\nBinary: {3}, {4}", process.Id, Environment.Is64BitProcess, process.ProcessName, process.MainModule.FileName, process.MainModule.FileVersionInfo.FileVersion)
                : "Unknown process");
            LogHeader.Add("Commandline: " + Environment.CommandLine);
            LogHeader.Add(string.Format("User session:{0}, name:{1}\\{2}{3}", process.SessionId, Scramble(Environment.UserDomainName), Scramble(Environment.UserName), Environment.UserInteractive ? " interactive" : ""));
            if (!string.IsNullOrEmpty(headerExtraLine))
            {
                LogHeader.Add(headerExtraLine);
            }

            LogHeader.Add("------------------------------------------------------");
            foreach (string header in LogHeader)
            {
                AddToLogCache(header);
            }

            LogHeadLine();
        }

        /// <summary>
        /// Setting the stamp to int.MaxValue makes TickCount minus the stamp negative for any
        /// non-negative tick count, which stops further reloads; then the file stream is disposed.
        /// </summary>
        ~Log()
        {
            _lastDbgReadLogSettings = int.MaxValue;
            if (_file != null)
            {
                _file.Dispose();
            }
        }
    }

    /// <summary>
    /// Matched against the Module setting: Any sets all bits, so it passes every filter, and every
    /// module passes an Any filter. Many names equal an earlier value, so enabling UserInterface
    /// also enables every name that equals it.
    /// </summary>
    [Flags]
    public enum LogModule : uint
    {
        General = 1u,
        Startup = 2u,
        Communication = 4u,
        Unity = 8u,
        Settings = 16u,
        License = 32u,
        Service = 64u,
        Mixpanel = 128u,
        Application = 256u,
        PrivacyProfile = 512u,
        Thread = 1024u,
        DigitalTraces = 2048u,
        Shredder = 4096u,
        DeviceOptimization = 8192u,
        Defrag = 16384u,
        Search = 32768u,
        // used by the code, declared nowhere
        Core = 65536u,
        Unknown = 131072u,
        Database = 262144u,
        Optimizer = 524288u,
        LogModuleServices = 1048576u,
        ServiceStartupControl = 2097152u,
        UI = Application,
        // used by the real-time optimizer (128) and the starter (109), declared nowhere
        RealTimeOptimizer = 4194304u,
        RTO = RealTimeOptimizer,
        Optimization = RealTimeOptimizer,
        Sensors = RealTimeOptimizer,
        ModuleId = RealTimeOptimizer,
        Security = 8388608u,
        COMMON_STARTER = Startup,
        GENERAL_INIT = Startup,
        GENERAL = General,
        Default = General,
        ALL = Any,
        // used by the maintenance program (085), declared nowhere
        Maintenance = 16777216u,
        MNT = Maintenance,
        GEN = General,
        Speedup = Service,
        Common = General,
        CoreStarter = Startup,
        CoreService = Service,
        CoreExceptionModule = Startup,
        // used by the SystemSpeedup UI (140, 107, 077) and its tray and popup (080, 094), declared nowhere
        UserInterface = 33554432u,
        Tray = 67108864u,
        All = Any,
        BootOptimizer = Optimizer,
        FileSearch = Search,
        Repair = Optimizer,
        SystemSpeedup = General,
        Activating = UserInterface,
        AdvancedCleaner = UserInterface,
        ApplicationModule = UserInterface,
        CloseBrowsersDialogViewModel = UserInterface,
        ComponentUICommon = UserInterface,
        Container = UserInterface,
        DalrotiaOptimizerSpeedup = UserInterface,
        DesktopUI = UserInterface,
        Dev = UserInterface,
        Framework = UserInterface,
        FrontendCommon = UserInterface,
        GUI = UserInterface,
        LogModuleOSC = UserInterface,
        MGui = UserInterface,
        MGuiSystemSpeedUp = UserInterface,
        MajorPit = UserInterface,
        Monomyth = UserInterface,
        Msi = UserInterface,
        Other = UserInterface,
        OtherViewModels = UserInterface,
        ProcessSpeedup = UserInterface,
        SpeedupUI = UserInterface,
        Speedup_UI = UserInterface,
        SsuiCommon = UserInterface,
        SsuiDashboard = UserInterface,
        SystemCare = UserInterface,
        Tools = UserInterface,
        UIViewModel = UserInterface,
        Ui = UserInterface,
        ComponentUISystray = Tray,
        IssuesWindow = Tray,
        Launcher = Tray,
        Launching = Tray,
        LicenseWatcher = Tray,
        Popup = Tray,
        PopupDispatcher = Tray,
        SpeedupTray = Tray,
        SystemRestartInstances = Tray,
        Systray = Tray,
        SystrayMain = Tray,
        TRAY = Tray,
        TrayLogic = Tray,
        Acp = Communication, // the ACP resources (117)
        // used by the host's real-time optimizer service (095), declared nowhere
        SpotLight = Service,
        Registry = Service,
        RealTimeOptimizerService = RealTimeOptimizer,
        Any = 4294967295u
    }
}
