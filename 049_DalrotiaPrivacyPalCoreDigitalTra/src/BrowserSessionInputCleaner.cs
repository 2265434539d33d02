/*
 * Cleans the browser session and input traces that the user selected earlier. It reads the checked
 * rows from the TracesBrowserSessionInput table and hands them one at a time to the browser
 * privacy cleaner through CleanCallback. File rows are deleted here through the base class.
 * Database and registry rows are copied into the scan item for the cleaner to handle. Progress is
 * reported as a percentage after each item. The checked rows are deleted and collected exclusions
 * are saved whether or not cleaning succeeded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Common.Native;
using Dalrotia.PrivacyPal.Core.Contracts;
using Dalrotia.PrivacyPal.Core.Database;
using Dalrotia.Optimizer.Infrastructure.Database; // PrivacyPal's own copy of this library is missing: the Optimizer one (034) serves

namespace Dalrotia.PrivacyPal.Core.DigitalTraces
{
    public class BrowserSessionInputCleaner : DigitalTracesCommandBase
    {
        /// <summary>
        /// Queue of rows still to hand out. CleanCallback takes rows from the front, so the queue
        /// must be filled before BrowserPrivacyV1Clean runs.
        /// </summary>
        private DatabaseBackendExecuteResults _dbItems;
        private int _progressMax;
        private int _progressCurrent;
        /// <summary>
        /// Last percentage sent, so that UpdateProgress only reports when the whole-number value
        /// changes.
        /// </summary>
        private int _progressLast;

        protected override bool DoExecute(int sessionId)
        {
            try
            {
                _progressCurrent = 0;
                _progressLast = 0;
                try
                {
                    // Only checked rows are selected, and the delete in the finally block uses the
                    // same filter.
                    _dbItems = DatabaseService.Select("TracesBrowserSessionInput",
                        new Dictionary<string, string>
                        {
                            {CleanerResultTableBaseColumn.Checked.ToString(), TableHelper.FromBool(true)}
                        });
                    // When there are no rows, CleanCallback returns false before UpdateProgress
                    // ever divides by this value.
                    _progressMax = _dbItems.Count;

                    ApiCommon.CommonV1SetApplication(3);
                    ApiSession.SessionV1Load("PrivacyPal", sessionId);

                    ApiPrivacy.BrowserPrivacyV1Clean(CleanCallback, ResultCallback);
                }
                finally
                {
                    // whatever happens => delete BrowserSessionInput content
                    DatabaseService.Delete("TracesBrowserSessionInput",
                        new Dictionary<string, string>
                        {
                            {CleanerResultTableBaseColumn.Checked.ToString(), TableHelper.FromBool(true)}
                        });
                    // Runs after the delete, so paths added to DynExclusions by DeleteItem or
                    // ResultCallback are stored even if cleaning threw.
                    DynExclusions.Save(MasterScannerScanner.BrowserSessionInput);
                }
                return true;
            }
            catch (Exception e)
            {
                Log.Error(LogModule.Cleaner, "Unknown error while cleaning browser session/input: " + e.Message);
                return false;
            }
        }

        private void UpdateProgress()
        {
            _progressCurrent++;
            // For example, with 3 of 8 items done, 100 * 0.375 = 37.5, and Convert.ToInt32 rounds
            // that to even, giving 38.
            int newProgress = Convert.ToInt32(Double.Parse("100") * ((Double.Parse(_progressCurrent.ToString())) / (Double.Parse(_progressMax.ToString()))));
            if (newProgress != _progressLast)
            {
                _progressLast = newProgress;
                UpdateProgress(newProgress);
            }
        }

        private bool CleanCallback(ref ApiPrivacy.BrowserPrivacyV1ScanItem item)
        {
            // Once every row has been handed out, this returns false without filling the item.
            if (!_dbItems.Any())
                return false;

            DatabaseBackendExecuteResultItem dbItem = _dbItems[0];
            _dbItems.Remove(dbItem);

            item.Browser = dbItem[CleanerResultTableBaseColumn.Category.ToString()];
            item.Checked = true;

            // A missing or unparsable Format value becomes 0. A value that matches no case still
            // counts toward progress, with only Browser and Checked set on the item.
            switch ((CleanerResultType) TableHelper.ToInt(dbItem[TracesBrowserSessionInputTableColumn.Format.ToString()], 0))
            {
                case CleanerResultType.Database:
                    item.Content = ApiPrivacy.CommonV1BrowserContent.Session;
                    item.DatabaseFormat =
                        (uint)
                            TableHelper.ToInt(dbItem[TracesBrowserSessionInputTableColumn.Attributes.ToString()], 0);
                    item.DatabaseName = dbItem[TracesBrowserSessionInputTableColumn.Location.ToString()];
                    item.DatabaseQuery = dbItem[TracesBrowserSessionInputTableColumn.Query.ToString()];
                    item.DatabaseTreatAsFile =
                        TableHelper.ToBool(dbItem[TracesBrowserSessionInputTableColumn.Flag.ToString()]);
                    item.DatabaseValue = dbItem[TracesBrowserSessionInputTableColumn.Value.ToString()];
                    Log.Verbose(LogModule.Cleaner, String.Format("Removing browser session/input db entry from {0}",  item.DatabaseName ));
                    break;

                // File rows are deleted here with DeleteItem instead of by the cleaner. If
                // Attributes has the directory flag without the reparse flag and the directory
                // exists, it is deleted recursively.
                case CleanerResultType.File:
                    item.Content = ApiPrivacy.CommonV1BrowserContent.Cache;
                    String fileName = Path.Combine(dbItem[TracesBrowserSessionInputTableColumn.Location.ToString()],
                        dbItem[TracesBrowserSessionInputTableColumn.Value.ToString()]);
                    uint flags = (uint)TableHelper.ToInt(dbItem[TracesBrowserSessionInputTableColumn.Attributes.ToString()],0);
                    DeleteItem(fileName, flags);
                    Log.Verbose(LogModule.Cleaner, String.Format("Deleting browser session/input file {0}", fileName));
                    break;

                case CleanerResultType.Registry:
                    item.Content = ApiPrivacy.CommonV1BrowserContent.Storage;
                    item.RegistryRoot = TableHelper.ToInt(dbItem[TracesBrowserSessionInputTableColumn.Attributes.ToString()], 0);
                    item.RegistryPath = dbItem[TracesBrowserSessionInputTableColumn.Location.ToString()];
                    item.RegistryKey = dbItem[TracesBrowserSessionInputTableColumn.Query.ToString()];
                    item.RegistryValue = dbItem[TracesBrowserSessionInputTableColumn.Value.ToString()];
                    item.RegistryIsKey =
                        TableHelper.ToBool(dbItem[TracesBrowserSessionInputTableColumn.Flag.ToString()]);
                    Log.Verbose(LogModule.Cleaner, String.Format("Deleting browser session/input registry value {0}\\{1}\\{2}: {3}", item.RegistryRoot, item.RegistryPath, item.RegistryKey, item.RegistryValue));
                    break;
            }
            UpdateProgress();
            // Cancellation is checked after each item, so any item already filled in is still
            // returned to the cleaner.
            return !Cancelled;
        }
    }
}
