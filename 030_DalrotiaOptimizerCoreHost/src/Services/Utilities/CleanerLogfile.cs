/*
 * Writes a plain-text report of a cleaning run. Start opens the file and writes a header with the
 * running process's file version. Each LogItem call adds one line for a file, registry or database
 * item, and counts the successes. Stop writes a summary based on that count and closes the file.
 * Every write goes through AddLine, which does nothing while no file is open.
 */
using System;
using System.IO;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Services.Interface;
using Path = System.IO.Path;

namespace Dalrotia.Optimizer.Core.Host.Services.Utilities
{
    public class CleanerLogfile
    {
        private FileStream _file;
        private StreamWriter _writer;
        /// <summary>
        /// Counts only items logged as Success, whatever their type; reset by Start and read by
        /// Stop.
        /// </summary>
        private long _successEntries;
        
        /// <summary>
        /// Any kind other than Success or Failure yields an empty verb, giving lines such as "
        /// file: C:\x".
        /// </summary>
        private string KindToAction( CleanerLogKind kind )
        {
            switch(kind)
            {
                case CleanerLogKind.Success:
                    return "Removed";
                case CleanerLogKind.Failure:
                    return "Skipped";
            }
            return string.Empty;
        }
        

        private Tuple<string, string> GetFileDetails(CleanerLogKind kind, string filename, int attributes)
        {
            var desc = $"{KindToAction(kind)} file";
            // When bit 0x10 of the attributes is set, the entry is reported as a folder instead of
            // a file.
            if ( (attributes & 0x10 ) != 0 )
            {
                desc = $"{KindToAction(kind)} folder";
            }
            return new Tuple<string, string>(desc, filename);
        }

        private Tuple<string, string> GetRegistryDetails(CleanerLogKind kind, string key, string item) 
        {
            var name = key;
            string desc;
            // An empty or null item means the whole key was handled; otherwise the line names the
            // value within the key.
            if ( string.IsNullOrEmpty( item ) )
            {
                desc = $"{KindToAction(kind)} registry key";
                name = $"{name}: {key}";
            }
            else
            {
                desc = $"{KindToAction(kind)} registry value";
                name = $"{name}: {key}={item}";
            }
            return new Tuple<string, string>(desc,  name);
        }

        private Tuple<string, string> GetDatabaseDetails(CleanerLogKind kind, string database, string value, int flags) 
        {
            const int FlagEntireTableFpcEnabledOnVacuum = 0x4;

            string desc;
            string name;
            // The flag is compared for equality, not as a bit: flags 0x4 logs the whole database,
            // while 0x5 or 0x0 logs a single entry with its value.
            if ( flags == FlagEntireTableFpcEnabledOnVacuum )
            {
                desc = $"{KindToAction(kind)} database content";
                name = $"{database}";
            }
            else
            {
                desc = $"{KindToAction(kind)} database entry";
                name = $"{database}: {value}";
            }

            return new Tuple<string, string>(desc, name);
        }
        
        
        public void Start(string logfileName)
        {
            try
            {
                // A second Start while a file is open is ignored, so the running log is not
                // replaced.
                if ( _file == null && _writer == null )
                {
                    FileUtils.CreateDirectory( Path.GetDirectoryName( logfileName ));
                    // FileMode.Create truncates an existing file, so each run starts a fresh log.
                    _file = new FileStream( logfileName, FileMode.Create, FileAccess.Write );
                    _writer = new StreamWriter( _file );
                    
                    AddLine( "------------------------------------------------------" );
                    AddLine( $"Dalrotia Optimizer {System.Diagnostics.Process.GetCurrentProcess().MainModule.FileVersionInfo.FileVersion}" );
                    AddLine( "------------------------------------------------------" + Environment.NewLine );
                    _successEntries = 0;
                }
            }
            catch ( Exception )
            {
                // On any failure Stop(-1) closes whatever was opened; with a null writer its
                // summary lines are dropped.
                Stop(-1);
            }
           
        }
        
        

        public void Stop(long total)
        {
            // Example: 3 successes and total 10 give "Total: 3 (from 10)"; a negative total drops
            // the "from" part; 0 successes with total 5 give a blank line and "Nothing removed".
            if ( _successEntries > 0 )
            {
                if ( total >= 0 )
                {
                    AddLine( Environment.NewLine + $"Total: {_successEntries} (from {total})" );
                }
                else
                {
                    AddLine( Environment.NewLine + $"Total: {_successEntries}" );
                }
            }
            else
            {
                if ( total > 0 )
                {
                    AddLine( string.Empty );
                }
                AddLine( "Nothing removed" );
            }

            // The summary above must be written before this point, since the writer is closed and
            // set to null here.
            if ( _writer != null )
            {
                _writer.Close();
                _writer.Dispose();
                _writer = null;
            }
            
            if ( _file != null )
            {
                _file.Close();
                _file.Dispose();
                _file = null;
            }
            
          

        }

        
        public void AddLine( string line )
        {
            // Null-conditional, so logging before Start or after Stop is silently skipped.
            _writer?.WriteLine( line );
        }

        /// <summary>
        /// Dispatches on the runtime type; an item of any other type writes no line but still
        /// counts as a success if kind is Success.
        /// </summary>
        public void LogItem(CleanerLogKind kind, ICleanerItem item)
        {
            if ( item is FileCleanerItem )
            {
                LogItem( kind, (FileCleanerItem)item );
            }
            else if ( item is RegistryCleanerItem )
            {
                LogItem( kind, (RegistryCleanerItem)item );
            }
            else if ( item is DatabaseCleanerItem )
            {
                LogItem( kind, (DatabaseCleanerItem)item );
            }

            if ( kind == CleanerLogKind.Success )
            {
                _successEntries++;
            }
        }

        private void LogItem(CleanerLogKind kind, FileCleanerItem item)
        {
            var details = GetFileDetails(kind, item.FullFileName, item.Attributes);
            AddLine( $"{details.Item1}: {details.Item2}" );
        }
        
        private void LogItem(CleanerLogKind kind, RegistryCleanerItem item)
        {
            var details = GetRegistryDetails(kind, item.Key, item.Item);
            AddLine( $"{details.Item1}: {details.Item2}" );
        }
        
        private void LogItem(CleanerLogKind kind, DatabaseCleanerItem item)
        {
            var details = GetDatabaseDetails(kind, item.Database, item.Value, item.Flags);
            AddLine( $"{details.Item1}: {details.Item2}" );
        }
    }
}
