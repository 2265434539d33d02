/*
 * Cleans the browser history the user checked by handing rows to ApiPrivacy.BrowserPrivacyV1Clean
 * through CleanCallback. DoExecute selects the checked TracesBrowserHistory rows, sets the
 * application and loads the session, and then starts the clean call. Each callback consumes one
 * row. A history database entry is copied onto the item, while a history file is deleted on the
 * spot. The finally block removes the checked rows and calls DynExclusions.Save for
 * BrowserHistory. Escaping errors are logged and turned into false.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dalrotia.Optimizer.Common.Native;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.PrivacyPal.Core.BackendInterfaces;
using Dalrotia.PrivacyPal.Core.Contracts;
using Dalrotia.PrivacyPal.Core.Database;
using Dalrotia.PrivacyPal.Core.Contracts.Data;
using Dalrotia.Optimizer.Infrastructure.Database; // PrivacyPal's own copy of this library is missing: the Optimizer one (034) serves

#endregion

namespace Dalrotia.PrivacyPal.Core.DigitalTraces
{
    public class BrowserHistoryCleaner : DigitalTracesCommandBase
    {
        /// <summary>
        /// Filled in DoExecute and emptied by CleanCallback one row per call. _progressMax stays at
        /// the original row count while this list shrinks.
        /// </summary>
        private DatabaseBackendExecuteResults _dbItems;
        private int _progressMax;
        private int _progressCurrent;
        private int _progressLast;

        protected override bool DoExecute(int sessionId)
        {
            try
            {
                _progressCurrent = 0;
                _progressLast = 0;
                try
                {
                    _dbItems = DatabaseService.Select("TracesBrowserHistory",
                        new Dictionary<string, string>
                        {
                            {CleanerResultTableBaseColumn.Checked.ToString(), TableHelper.FromBool(true)}
                        });
                    _progressMax = _dbItems.Count;
                    ApiCommon.CommonV1SetApplication(3);
                    ApiSession.SessionV1Load("PrivacyPal", sessionId);
                    // Only the first delegate, CleanCallback, is defined in this class; it is the
                    // sole source of rows for the clean call.
                    ApiPrivacy.BrowserPrivacyV1Clean(CleanCallback, ResultCallback);
                }
                finally
                {
                    DatabaseService.Delete("TracesBrowserHistory", new Dictionary<string, string>
                    {
                        {CleanerResultTableBaseColumn.Checked.ToString(), TableHelper.FromBool(true)}
                    });
                    DynExclusions.Save(MasterScannerScanner.BrowserHistory);
                }
                return true;                
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Resources, "Unknown error while cleaning browser history: " + ex.Message);
                return false;
            }
            
        }

        /// <summary>
        /// Reports progress only when the rounded percentage changes. With 4 rows the calls give
        /// 25, 50, 75 and 100. With 1000 rows the first four calls round to 0 and the fifth reaches
        /// 1.
        /// </summary>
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
        

        /// <summary>
        /// An empty list returns false before the item is touched. Otherwise one row is consumed
        /// and the result is !Cancelled, so the row in progress always completes.
        /// </summary>
        private bool CleanCallback(ref ApiPrivacy.BrowserPrivacyV1ScanItem item)
        {
            if (!_dbItems.Any())
            {
                return false;
            }

            // Removing index 0 after reading it returns rows in selection order, each row once.
            var dbItem = _dbItems[0];
            _dbItems.Remove(dbItem);

            item.Browser = dbItem[CleanerResultTableBaseColumn.Category.ToString()];
            item.Checked = true;
            switch ((TracesBrowserHistoryContentType) TableHelper.ToInt(dbItem[TracesBrowserHistoryTableColumn.Format.ToString()], 0))
            {
                // Database rows are not deleted here. The file path, query, size, TreatAsFile flag
                // and value are copied onto the item for the clean call to act on.
                case TracesBrowserHistoryContentType.Database:
                    item.Content = 3;
                    item.DatabaseFormat = 1;
                    item.DatabaseName =
                        System.IO.Path.Combine(dbItem[TracesBrowserHistoryTableColumn.Path.ToString()],
                            dbItem[TracesBrowserHistoryTableColumn.FileName.ToString()]);
                    item.DatabaseQuery = dbItem[TracesBrowserHistoryTableColumn.Query.ToString()];
                    item.DatabaseSize =
                        TableHelper.ToLong(dbItem[TracesBrowserHistoryTableColumn.Size.ToString()], 0);
                    item.DatabaseTreatAsFile =
                        TableHelper.ToBool(dbItem[TracesBrowserHistoryTableColumn.TreatAsFile.ToString()]);
                    item.DatabaseValue = dbItem[TracesBrowserHistoryTableColumn.Value.ToString()];
                    Log.Verbose(LogModule.Resources,
                        string.Format("Removing browser history db entry from {0}", item.DatabaseName));
                    break;
                case TracesBrowserHistoryContentType.File:
                    item.Content = 1;
                    var file =
                        System.IO.Path.Combine(dbItem[TracesBrowserHistoryTableColumn.Path.ToString()],
                            dbItem[TracesBrowserHistoryTableColumn.FileName.ToString()]);
                    // File rows keep an integer in the Query column. It is cast to uint and passed
                    // to the inherited DeleteItem together with the joined Path and FileName.
                    var deleteAccessMask =
                        (uint)
                        TableHelper.ToInt(
                            dbItem[TracesBrowserHistoryTableColumn.Query.ToString()],
                            0);
                    DeleteItem(file, deleteAccessMask);
                    Log.Verbose(LogModule.Resources, string.Format("Deleting browser history file {0}", file));
                    break;
            }
            UpdateProgress();
            return !Cancelled;
        }
    }
}
