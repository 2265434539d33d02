/*
 * Finds Skype chat databases for the session's user and records which chat tables in them hold
 * data. DoExecute first removes earlier Skype rows from TracesChatLogs, then AddDbFromPath walks
 * three profile roots recursively and gathers files ending in main.db or skype.db. ScanDbs opens
 * each file with SQLite, lists its tables and counts the rows of the known chat tables;
 * AddItemsToDb then inserts one row per non-empty table, holding a DELETE FROM statement for that
 * table. No rows are deleted from the Skype databases here; only the statements are stored.
 */
namespace Dalrotia.PrivacyPal.Core.DigitalTraces
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Data.SQLite;
    using System.Collections.Generic;

    using Dalrotia.Optimizer.Common.Tools;
    using Dalrotia.PrivacyPal.Core.Database;
    using Dalrotia.PrivacyPal.Core.CommonUtils;

    /// <summary>
    /// Handles Chat Logs for Skype
    /// </summary>
    public class ChatLogsSkypeScanner : DigitalTracesCommandBase
    {
        /// <summary>
        /// Names are compared with lowercased table names, so entries in this list must be
        /// lowercase.
        /// </summary>
        private readonly List<string> _tablesToClean = new List<string>
        {
            "calls",
            "chats",
            "smses",
            "sms_messages",
            "videomessages",
            "messages",
            "voicemails"
        };

        /// <summary>
        /// The scanning mechanism.
        /// </summary>
        /// <param name="sessionId">Id of session for SCM mode</param>
        protected override bool DoExecute(int sessionId)
        {
            try
            {   
                // Three roots are searched; a root that does not exist is simply skipped by
                // AddDbFromPath.
                string skypePath = Path.Combine(
                    new UserModeHelper(sessionId).GetEnvironmentVar("%appdata%") + @"\Skype");

                string skypeWindowsStorePath = Path.Combine(
                    new UserModeHelper(sessionId).GetEnvironmentVar("%localappdata%")
                    + @"\Packages\Microsoft.SkypeApp_kzf8qxf38zg5c\LocalState");

                string skypeOfflinePath = Path.Combine(
                    new UserModeHelper(sessionId).GetEnvironmentVar("%appdata%") + @"\Microsoft\Skype for Desktop");

                // Only rows in the cat_Skype category are removed, so other chat log rows stay in
                // the table.
                DatabaseService.Delete("TracesChatLogs", new Dictionary<string, string>
                {
                    { CleanerResultTableBaseColumn.Category.ToString(), "cat_Skype" }
                });

                var dbsToScan = new List<string>();

                AddDbFromPath(ref dbsToScan, skypePath);
                AddDbFromPath(ref dbsToScan, skypeWindowsStorePath);
                AddDbFromPath(ref dbsToScan, skypeOfflinePath);

                ScanDbs(dbsToScan);

                return true; 
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.MODULE_SCAN, "Unknown error while scanning for chat logs from skype: " + ex.Message);
                return false; 
            }
        }

        /// <summary>
        /// Recursive: for each subdirectory of path it collects the matching files and then
        /// descends into it, so files lying directly inside the starting root are never checked.
        /// </summary>
        private void AddDbFromPath(ref List<string> dbList, string path)
        {
            List<string> dirsToNotScan = new List<string>
            {
                @"coexistence",
                @"DataRv",
                @"DiagOutputDir",
                @"logs",
                @"SkypeRT",
                @"Tracing",
                @"Content",
                @"My SkypeReceived Files"
            };

            // Stays empty when the directory cannot be listed, so the loop below does nothing and
            // the walk continues with the caller's other directories.
            var dirs = new string[0];

            try
            {
                if (!Directory.Exists(path))
                    return;

                dirs = Directory.GetDirectories(path);
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.MODULE_SCAN, string.Format("Cannot access directory ({0}): {1}", ex.Message, path));
            }

            foreach (var dir in dirs)
            {
                if (dirsToNotScan.Any(d => dir.Contains(d)))
                    continue;

                var filesInDir = new string[0];

                try
                {
                    filesInDir = Directory.GetFiles(dir);
                }
                catch (Exception ex)
                {
                    Log.Error(LogModule.MODULE_SCAN, string.Format("Cannot access directory ({0}): {1}", ex.Message, dir));
                }

                foreach (var fiD in filesInDir) 
                {
                    // Case-sensitive suffix test on the full path, so a file named oldmain.db also
                    // matches.
                    if (!fiD.EndsWith("main.db") && !fiD.EndsWith("skype.db"))
                        continue;

                    dbList.Add(fiD);
                }

                // Descends after adding this directory's files, so parent databases come before
                // child databases in the list.
                AddDbFromPath(ref dbList, dir);
            }
        }

        /// <summary>
        /// Each database is handled in its own try block, so a file that cannot be opened or read
        /// is logged and the rest are still scanned.
        /// </summary>
        private void ScanDbs(List<string> dbList)
        {
            foreach (var db in dbList)
            {
                try
                {
                    var tablesFound = new List<string>();

                    using (var con = new SQLiteConnection(string.Format("Data Source={0}", db)))
                    {
                        con.Open();

                        SQLiteDataReader tableReader = new SQLiteCommand("SELECT name FROM sqlite_master WHERE type='table'", con).ExecuteReader();

                        while (tableReader != null && tableReader.Read())
                        {                     
                            // The test uses the lowercased name, but the original spelling is what
                            // gets recorded and later put in the query.
                            if (_tablesToClean.Contains(tableReader["name"].ToString().ToLower()))
                            {
                                var nrRows = new SQLiteCommand("Select Count(*) From " + tableReader["name"], con).ExecuteScalar().ToString();

                                int count;
                                // Only tables whose count parses as a positive number are
                                // recorded; empty tables produce no row.
                                if (Int32.TryParse(nrRows, out count) && count > 0)
                                {
                                    tablesFound.Add(tableReader["name"].ToString());
                                }
                            }
                        }
                    }

                    // Called after the using block has closed the connection, with an empty list
                    // when nothing was found.
                    AddItemsToDb(db, tablesFound);
                }
                catch (Exception ex)
                {
                    Log.Error(LogModule.MODULE_SCAN, "Unknown error while accessing skype db: " + ex.Message);
                }
            }
        }

        private void AddItemsToDb(string db, List<string> tables)
        {
            // Each table gives one row: table messages in C:\p\main.db gives path C:\p, file name
            // main.db, display name cat_ChatLogs_messages and query DELETE FROM messages.
            var entryList = new List<Dictionary<string, string>>();
            foreach (var table in tables)
            {
                entryList.Add(new Dictionary<string, string>
                    {
                        { CleanerResultTableBaseColumn.Checked.ToString(), TableHelper.FromBool(true) },
                        { CleanerResultTableBaseColumn.DefaultValue.ToString(), TableHelper.FromBool(true) },
                        { CleanerResultTableBaseColumn.Category.ToString(), "cat_Skype" },
                        { TracesChatLogsTableColumn.Path.ToString(), new FileInfo(db).DirectoryName },
                        { TracesChatLogsTableColumn.FileName.ToString(), new FileInfo(db).Name },
                        { TracesChatLogsTableColumn.DisplayName.ToString(), "cat_ChatLogs_" + table },
                        { TracesChatLogsTableColumn.Type.ToString(), "skype" },
                        { TracesChatLogsTableColumn.Query.ToString(), @"DELETE FROM " + table }
                    });
            }

            // Databases with no non-empty chat tables insert nothing.
            if (!entryList.Any())
                return;

            if (!DatabaseService.BulkInsert("TracesChatLogs", entryList))
            {
                Log.Error(LogModule.MODULE_SCAN, "could not bulk insert into TracesChatLogs");
            }
        }
    }
}
