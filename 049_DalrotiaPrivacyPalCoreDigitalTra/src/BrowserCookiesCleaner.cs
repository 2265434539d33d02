/*
 * Cleans the browser cookies the user checked by handing rows to ApiPrivacy.BrowserPrivacyV1Clean
 * through CleanCallback. DoExecute loads the checked TracesBrowserCookies rows into _dbItems, sets
 * the application and loads the session, and then starts the clean call. Each callback takes the
 * next row. It either describes a database entry on the item or deletes a cookie file directly.
 * Afterwards the finally block removes the checked rows and calls DynExclusions.Save for
 * BrowserCookies. Escaping errors are logged and return false.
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
    public class BrowserCookiesCleaner : DigitalTracesCommandBase
    {
        /// <summary>
        /// Shared with CleanCallback, which consumes it from the front. The list shrinks as rows
        /// are handed out, while _progressMax keeps the original count.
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
                    _dbItems = DatabaseService.Select("TracesBrowserCookies",
                        new Dictionary<string, string>
                        {
                            {CleanerResultTableBaseColumn.Checked.ToString(), TableHelper.FromBool(true)}
                        });
                    _progressMax = _dbItems.Count;
                    // The application and session are set up before the clean call starts invoking
                    // CleanCallback.
                    ApiCommon.CommonV1SetApplication(3);
                    ApiSession.SessionV1Load("PrivacyPal", sessionId);
                    ApiPrivacy.BrowserPrivacyV1Clean(CleanCallback, ResultCallback);
                }
                finally
                {
                    DatabaseService.Delete("TracesBrowserCookies",
                        new Dictionary<string, string>
                        {
                            {CleanerResultTableBaseColumn.Checked.ToString(), TableHelper.FromBool(true)}
                        });
                    DynExclusions.Save(MasterScannerScanner.BrowserCookies);
                }
                return true;                
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Resources, "Unknown error while cleaning browser cookies: " + ex.Message);
                return false;
            }
            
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
        

        /// <summary>
        /// Returns false without filling the item once no rows remain. Otherwise it handles one row
        /// and returns !Cancelled, so cancellation still lets the current row finish.
        /// </summary>
        private bool CleanCallback(ref ApiPrivacy.BrowserPrivacyV1ScanItem item)
        {
            if (!_dbItems.Any())
            {
                return false;
            }
            // Taking index 0 and then removing it hands out rows in selection order and never
            // gives out the same row twice.
            var dbItem = _dbItems[0];
            _dbItems.Remove(dbItem);
            item.Browser = dbItem[CleanerResultTableBaseColumn.Category.ToString()];
            item.Checked = true;
            // A Format value that matches neither case leaves the item with only Browser and
            // Checked set, but the row is still consumed and counted in progress.
            switch ((TracesBrowserCookiesContentType) TableHelper.ToInt(dbItem[TracesBrowserCookiesTableColumn.Format.ToString()], 0))
            {
                // Database rows are described on the item rather than deleted here. The database
                // file comes from Path and FileName, and Query, Size, TreatAsFile and Value are
                // copied onto the item as they are.
                case TracesBrowserCookiesContentType.Database:
                    item.Content = 3;
                    item.DatabaseFormat = 1;
                    item.DatabaseName =
                        System.IO.Path.Combine(dbItem[TracesBrowserCookiesTableColumn.Path.ToString()],
                            dbItem[TracesBrowserCookiesTableColumn.FileName.ToString()]);
                    item.DatabaseQuery = dbItem[TracesBrowserCookiesTableColumn.Query.ToString()];
                    item.DatabaseSize =
                        TableHelper.ToLong(dbItem[TracesBrowserCookiesTableColumn.Size.ToString()], 0);
                    item.DatabaseTreatAsFile =
                        TableHelper.ToBool(dbItem[TracesBrowserCookiesTableColumn.TreatAsFile.ToString()]);
                    item.DatabaseValue = dbItem[TracesBrowserCookiesTableColumn.Value.ToString()];
                    Log.Verbose(LogModule.Resources,
                        string.Format("Removing browser cookie db entry from {0}", item.DatabaseName));
                    break;
                case TracesBrowserCookiesContentType.File:
                    item.Content = 1;
                    var file =
                        System.IO.Path.Combine(dbItem[TracesBrowserCookiesTableColumn.Path.ToString()],
                            dbItem[TracesBrowserCookiesTableColumn.FileName.ToString()]);                    
                    // For file rows the Query column holds an integer. It is cast to uint and
                    // passed to DeleteItem, so the file is deleted here by this class, not by the
                    // clean call.
                    var deleteAccessMask =
                        (uint)
                        TableHelper.ToInt(
                            dbItem[TracesBrowserCookiesTableColumn.Query.ToString()],
                            0);
                    DeleteItem(file, deleteAccessMask);
                    Log.Verbose(LogModule.Resources, string.Format("Deleting browser cookie file {0}", file));
                    break;
            }
            UpdateProgress();
            return !Cancelled;
        }        
    }
}
