/*
 * Deletes the browser-cache files the user checked. DoExecute selects the checked
 * TracesBrowserCache rows and builds each file path from the Path and FileName columns. It deletes
 * the file with the inherited DeleteItem, passing the row's Attributes value, and then advances
 * progress; on cancellation it stops after the current file. The finally block removes the checked
 * rows and calls DynExclusions.Save for BrowserCache, even after cancellation or an error.
 * Escaping errors are logged and return false.
 */
#region

using System;
using System.Linq;
using Dalrotia.Optimizer.Common.Native;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.PrivacyPal.Core.Contracts;
using Dalrotia.PrivacyPal.Core.Contracts.Data;
using Dalrotia.PrivacyPal.Core.Database;
using Dalrotia.Optimizer.Infrastructure.Database; // PrivacyPal's own copy of this library is missing: the Optimizer one (034) serves
using System.Collections.Generic;
using System.IO;

#endregion

namespace Dalrotia.PrivacyPal.Core.DigitalTraces
{
    public class BrowserCacheCleaner : DigitalTracesCommandBase
    {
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
                    // The selection is held in _dbItems, but only this loop reads it.
                    _dbItems = DatabaseService.Select("TracesBrowserCache",
                        new Dictionary<string, string>
                        {
                            {CleanerResultTableBaseColumn.Checked.ToString(), TableHelper.FromBool(true)}
                        });
                    _progressMax = _dbItems.Count;

                    foreach (var dbItem in _dbItems)
                    {
                        var file =
                            System.IO.Path.Combine(dbItem[TracesBrowserCacheTableColumn.Path.ToString()],
                                dbItem[TracesBrowserCacheTableColumn.FileName.ToString()]);
                        var deleteAccessMask =
                            TableHelper.ToLong(dbItem[TracesBrowserCacheTableColumn.Attributes.ToString()], 0);
                        DeleteItem(file, deleteAccessMask);
                        UpdateProgress();
                        if (Cancelled)
                        {
                            break;
                        }
                        
                    }
                }
                finally
                {
                    // Removes every checked row, including rows left unprocessed because of
                    // cancellation or an exception in the loop.
                    DatabaseService.Delete("TracesBrowserCache",
                        new Dictionary<string, string>
                        {
                            {CleanerResultTableBaseColumn.Checked.ToString(), TableHelper.FromBool(true)}
                        });
                    DynExclusions.Save(MasterScannerScanner.BrowserCache);
                }
                return true;                
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Resources, "Unknown error while cleaning browser cache: " + ex.Message);
                return false;
            }
            
        }

        /// <summary>
        /// Counts one finished file and reports the rounded percentage only when it differs from
        /// the last value sent. With 3 rows the calls give 33, 67 and 100, and each is reported.
        /// With 300 rows the first call rounds to 0 and is not reported, and the second reaches 1.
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
    }
}
