/*
 * Cleans checked Skype chat-log entries by running each row's stored SQL statement against its
 * SQLite file. DoExecute returns early while any process with skype in its name is running.
 * Otherwise it selects the checked cat_Skype rows of TracesChatLogs and runs DeleteItem on each,
 * stopping after the current row when cancelled. Rows are removed from the table only when every
 * selected entry was processed. A failing entry throws out of the loop, is logged by DoExecute and
 * yields false.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.PrivacyPal.Core.Contracts.Data;
using Dalrotia.PrivacyPal.Core.Database;
using Dalrotia.Optimizer.Infrastructure.Database; // PrivacyPal's own copy of this library is missing: the Optimizer one (034) serves
using System.Data.SQLite;

#endregion

namespace Dalrotia.PrivacyPal.Core.DigitalTraces
{
    public class ChatLogsSkypeCleaner : DigitalTracesCommandBase
    {
        private DatabaseBackendExecuteResults _dbItems;
        private int _progressCurrent;
        private int _progressLast;
        private int _progressMax;

        protected override bool DoExecute(int sessionId)
        {
            _progressCurrent = 0;
            _progressLast = 0;
            var cleanedAll = false;
            try
            {                
                try
                {
                    // Returning here still runs the finally block, but cleanedAll is still false.
                    // No rows are deleted, and the run reports success without cleaning anything.
                    if (SkypeIsRunning())
                    {
                        return true;
                    }

                    _dbItems = DatabaseService.Select("TracesChatLogs",
                        new Dictionary<string, string>
                        {
                            {CleanerResultTableBaseColumn.Checked.ToString(), TableHelper.FromBool(true)},
                            {CleanerResultTableBaseColumn.Category.ToString(), "cat_Skype" }
                        });
                    _progressMax = _dbItems.Count;

                    foreach (var item in _dbItems)
                    {
                        DeleteItem(item);
                        UpdateProgress();
                        if (Cancelled)
                        {
                            break;
                        }
                        
                    }
                    // Cancelling after the last entry still counts that entry, so cleanedAll is
                    // true. With zero rows, 0 equals 0 and the delete runs as well. Cancelling
                    // earlier leaves the counts unequal.
                    cleanedAll = _progressCurrent == _progressMax;
                }
                finally
                {
                    // Deletes the checked cat_Skype rows only once every selected entry was cleaned.
                    if (cleanedAll)
                    {
                        DatabaseService.Delete("TracesChatLogs", new Dictionary<string, string>
                            {
                                {CleanerResultTableBaseColumn.Checked.ToString(), TableHelper.FromBool(true)},
                                {CleanerResultTableBaseColumn.Category.ToString(), "cat_Skype" }
                            });
                    }
                }
                return true;           
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Service, "Unknown error while cleaning skype chat logs: " + ex.Message);
                return false;
            }

        }

        /// <summary>
        /// Matches any process whose name contains skype in any letter case, so other programs with
        /// that text in their name also block the run.
        /// </summary>
        private bool SkypeIsRunning()
        {
            return Process.GetProcesses().Any(p => p.ProcessName.ToLower().Contains("skype"));
        }

        private void UpdateProgress()
        {
            _progressCurrent++;
            var percentage = Convert.ToInt32(100.0*((double) _progressCurrent/(double) _progressMax));
            if (percentage == _progressLast)
            {
                return;
            }
            _progressLast = percentage;
            UpdateProgress(percentage);
        }

        private void DeleteItem(DatabaseBackendExecuteResultItem dbItem)
        {
            try
            {                
                // Path, FileName and Query are read by their literal column names. The Query text
                // is run unchanged as one non-query statement against that database file, and the
                // connection is closed when the using block ends.
                var file = Path.Combine(dbItem["Path"], dbItem["FileName"]);
                var query = dbItem["Query"];
                using (SQLiteConnection conn = new SQLiteConnection(string.Format("Data Source={0}", file)))
                {
                    conn.Open();
                    SQLiteCommand command = new SQLiteCommand(query, conn);
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Service, "Unknown error while cleaning skype chat log entry: " + ex.Message);
                // Rethrows after logging, so one failing entry stops the loop, leaves the rows for
                // a later run and makes DoExecute return false.
                throw;
            }
        }
    }
}
