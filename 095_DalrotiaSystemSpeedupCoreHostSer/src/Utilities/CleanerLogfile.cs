/*
 * Writes a plain-text report of one cleaning run. Start creates the file, overwriting any existing
 * one, and writes a header with the running process's file version. LogItem then adds one "action
 * kind: detail" line per item and counts successes. Stop writes a total and closes the streams.
 * AddLine writes only while a writer is open, so lines sent before Start or after Stop are
 * dropped.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.Utilities
{
    public class CleanerLogfile
    {
        /// <summary>
        /// Both are null while no log is open; Start checks both before opening, and Stop resets
        /// them.
        /// </summary>
        private FileStream _file;
        private StreamWriter _writer;
        /// <summary>
        /// Successes counted since the last Start that opened a file; Stop uses it for the total
        /// line.
        /// </summary>
        private long _successEntries;

        /// <summary>
        /// Kinds other than Success and Failure give an empty action, so the line then starts with
        /// a space before "file", "folder" and so on.
        /// </summary>
        private string KindToAction(CleanerLogKind kind)
        {
            switch (kind)
            {
                case CleanerLogKind.Success:
                    return "Removed";
                case CleanerLogKind.Failure:
                    return "Skipped";
                default:
                    return String.Empty;
            }
        }

        private Tuple<string, string> GetFileDetails(CleanerLogKind kind, string filename, int attributes)
        {
            string part1 = String.Format("{0} file", KindToAction(kind));
            // An entry with the Directory attribute bit set is reported as a folder instead of a
            // file.
            if ((attributes & (int)FileAttributes.Directory) != 0)
            {
                part1 = String.Format("{0} folder", KindToAction(kind));
            }

            return new Tuple<string, string>(part1, filename);
        }

        private Tuple<string, string> GetRegistryDetails(CleanerLogKind kind, string key, string item)
        {
            var content = key;
            string part1;
            // An empty item name marks the entry as a registry key; otherwise it is a registry
            // value and "=item" is appended.
            if (String.IsNullOrEmpty(item))
            {
                part1 = String.Format("{0} registry key", KindToAction(kind));
                content = content + ": " + key;
            }
            else
            {
                part1 = String.Format("{0} registry value", KindToAction(kind));
                content = content + ": " +  key + "=" + item;
            }

            return new Tuple<string, string>(part1, content);
        }

        private Tuple<string, string> GetDatabaseDetails(CleanerLogKind kind, string database, string value, int flags)
        {
            string part1, part2;
            if (flags == 4) //PE_DATABASE_SECTION_FLAG_DATABASE
            {
                part1 = String.Format("{0} database content", KindToAction(kind));
                part2 = database;
            }
            else
            {
                part1 = String.Format("{0} database entry", KindToAction(kind));
                part2 = database + ": " + value;
            }
            return new Tuple<string, string>(part1, part2);
        }

        /// <summary>
        /// start logging
        /// </summary>
        /// <param name="logfileName"></param>
        public void Start(string logfileName)
        {
            try
            {
                // A second Start while a log is open does nothing and keeps the current file and
                // count.
                if ((_file == null) && (_writer == null))
                {
                    FileUtils.CreateDirectory(Path.GetDirectoryName(logfileName));

                    _file = new FileStream(logfileName, FileMode.Create, FileAccess.Write);

                    _writer = new StreamWriter(_file);

                    AddLine("------------------------------------------------------");
                    AddLine(String.Format("{0} {1}", "Dalrotia System Speedup",
                                              Process.GetCurrentProcess().MainModule.FileVersionInfo.FileVersion));
                    AddLine("------------------------------------------------------" +
                                            Environment.NewLine);

                    _successEntries = 0;
                }
            }
            catch (Exception)
            {
                // A failure while opening or writing the header closes whatever was already
                // opened. If the writer was never created, Stop's summary lines are dropped.
                Stop(-1);
            }
        }

        /// <summary>
        /// closses logging
        /// </summary>
        public void Stop(long total)
        {
            // Example: 3 successes with total 10 write "Total: 3 (from 10)", and a negative total
            // leaves out the "from" part. With no successes, "Nothing removed" is written, with a
            // blank line before it only when total is above zero.
            if(_successEntries > 0)
            {
                if (total >= 0)
                {
                    AddLine(Environment.NewLine + String.Format("Total: {0} (from {1})", _successEntries, total));
                }
                else
                {
                    AddLine(Environment.NewLine + String.Format("Total: {0}", _successEntries));
                }
            }
            else
            {
                if (total > 0)
                {
                    // Add empty line
                    AddLine(String.Empty);
                }
                AddLine("Nothing removed");
            }

            if (_writer != null)
            {
                // The writer is closed before the stream so its buffered text is flushed into the
                // stream first.
                _writer.Close();
                _writer.Dispose();
                _writer = null;
            }

            if (_file != null)
            {
                _file.Close();
                _file.Dispose();
                _file = null;
            }
        }

        /// <summary>
        /// adds line to logfile
        /// </summary>
        /// <param name="line"></param>
        public void AddLine(String line)
        {
            if (_writer != null)
            {
                _writer.WriteLine(line);
            }
        }

        /// <summary>
        /// Dispatches on the runtime type to the matching private overload. An item of any other
        /// type writes no line but still adds to the count when kind is Success.
        /// </summary>
        public void LogItem(CleanerLogKind kind, ICleanerItem item)
        {
            switch (item)
            {
                case FileCleanerItem _:
                    LogItem(kind, (FileCleanerItem)item);
                    break;
                case RegistryCleanerItem _:
                    LogItem(kind, (RegistryCleanerItem)item);
                    break;
                case DatabaseCleanerItem _:
                    LogItem(kind, (DatabaseCleanerItem)item);
                    break;
            }

            if (kind == CleanerLogKind.Success)
            {
                _successEntries++;
            }
        }

        private void LogItem(CleanerLogKind kind, FileCleanerItem item)
        {

            var tuple = GetFileDetails(kind, item.FullFileName, item.Attributes);

            AddLine(tuple.Item1 + ": " + tuple.Item2);
        }

        private void LogItem(CleanerLogKind kind, RegistryCleanerItem item)
        {
            var tuple = GetRegistryDetails(kind, item.Key, item.Item);
            AddLine(tuple.Item1 + ": " + tuple.Item2);
        }

        private void LogItem(CleanerLogKind kind, DatabaseCleanerItem item)
        {
            var tuple = GetDatabaseDetails(kind, item.Database, item.Value, item.Flags);
            AddLine(tuple.Item1 + ": " + tuple.Item2);
        }
    }
}
