/*
 * Collects browser cache files found by the native privacy scan into the TracesBrowserCache table.
 * DoExecute runs the base setup, loads the static file exclusions and the dynamic exclusions for
 * the cache scanner, empties the table, and then starts ApiPrivacy.BrowserPrivacyV1Scan, which
 * hands each found item to ScanCallback. The callback drops non-file items and excluded paths,
 * turns the rest into column-name/value rows buffered in _newDbItems, and reports log-scaled
 * progress. The buffered rows are bulk-inserted once the scan returns or throws, and the static
 * exclusions are unloaded at the same point.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Dalrotia.Optimizer.Common.Native;
using Dalrotia.PrivacyPal.Core.Contracts;
using Dalrotia.PrivacyPal.Core.Database;
using Dalrotia.Optimizer.Common.Tools;

namespace Dalrotia.PrivacyPal.Core.DigitalTraces
{
    /// <summary>
    /// Scans the browser caches
    /// </summary>
    public class BrowserCacheScanner : BrowserScannerBase
    {
        #region Members

        /// <summary>
        /// Rows for the current run, keyed by column name; recreated on every DoExecute and written
        /// in a single bulk insert at the end.
        /// </summary>
        private List<Dictionary<string, string>> _newDbItems;
        /// <summary>
        /// Last percentage passed to the base UpdateProgress, so an unchanged value is not reported
        /// again; reset to 0 at the start of each run.
        /// </summary>
        private int _lastProgress;

        #endregion

        #region Constructor

        public BrowserCacheScanner()
        {
        }
        
        #endregion

        #region Methods

        /// <summary>
        /// Performs scan for cache detection
        /// </summary>
        /// <param name="sessionId">Current session</param>
        protected override bool DoExecute(int sessionId)
        {
            try
            {
                // If the base setup fails, the method returns before touching exclusions or the
                // table, so the previous table contents remain.
                if (!base.DoExecute(sessionId))
                {
                    return false;
                }

                _lastProgress  = 0;
                _newDbItems = new List<Dictionary<string, string>>();

                try
                {
                    StatExclusions.Load(ExclusionType.File, sessionId);
                    DynExclusions.Load(MasterScannerScanner.BrowserCache);

                    // Emptying the table first means that after the final insert it holds only
                    // items from this run.
                    DatabaseService.Clear("TracesBrowserCache");
                    // The native scan calls ScanCallback for each found item, and the callback's
                    // !Cancelled result passes a cancel request back to it.
                    ApiPrivacy.BrowserPrivacyV1Scan(
                        3, ScanCallback);
                }
                finally
                {
                    // This is in a finally block so rows gathered before an exception are still
                    // stored and the file exclusions loaded above are released. The exception
                    // still reaches the outer catch, which yields false.
                    DatabaseService.BulkInsert("TracesBrowserCache", _newDbItems);
                    StatExclusions.Unload(ExclusionType.File);
                }

                return true;
            }
            catch (Exception e)
            {
                Log.Error(LogModule.Scanner, "Unknown error while scanning browser cache: " + e.Message);
                return false;
            }
        }

        private void UpdateProgress(int maxValue, int currentValue)
        {
            // Log scale: with maxValue 50000, 10 items give ln 10 / ln 50000 ≈ 0.21, so 21. About
            // 224 items give 50, and the first item gives 0 because ln 1 is 0.
            int value = Convert.ToInt32(Math.Log(currentValue) / Math.Log(maxValue) * 100);

            if (_lastProgress == value)
                return;
            
            UpdateProgress(value);
            _lastProgress = value;
        }

        private bool ScanCallback(ApiPrivacy.BrowserPrivacyV1ScanItem item)
        {
            // Only file items are stored. Any other content type is logged and skipped, and the
            // scan continues unless it has been cancelled.
            if (item.Content != (int) MasterScannerItemContent.File)
            {
                Log.Warning(LogModule.Scanner, "Unsupported scan item content: " + item.Content);
                return !Cancelled;
            }

            // Ignore file system exclusions.
            if (StatExclusions.Match(ExclusionType.File, item.FileName) 
                || DynExclusions.IsExcluded(item.FileName))
            {
                return !Cancelled;
            }

            Log.Verbose(LogModule.Scanner, String.Format(
                "New found item for {0}: {1}",
                item.Browser, item.FileName));

            // DefaultValue and Checked both start from item.Checked. The full path is split into
            // the FileName and Path columns, and the category is "cat_" plus the browser value.
            var row = new Dictionary<string, string>
                {
                    {CleanerResultTableBaseColumn.DefaultValue.ToString(), TableHelper.FromBool(item.Checked)},
                    {CleanerResultTableBaseColumn.Checked.ToString(), TableHelper.FromBool(item.Checked)},
                    {CleanerResultTableBaseColumn.Category.ToString(), "cat_" + item.Browser},
                    {TracesBrowserCacheTableColumn.FileName.ToString(), Path.GetFileName(item.FileName)},
                    {TracesBrowserCacheTableColumn.Path.ToString(), Path.GetDirectoryName(item.FileName)},
                    {TracesBrowserCacheTableColumn.Attributes.ToString(), item.FileAttributes.ToString()},
                    {TracesBrowserCacheTableColumn.Size.ToString(), item.FileSize.ToString()},
                    {TracesBrowserCacheTableColumn.Created.ToString(), ToDateTime(item.FileCreated)},
                    {TracesBrowserCacheTableColumn.Modified.ToString(), ToDateTime(item.FileModified)},
                    {TracesBrowserCacheTableColumn.Accessed.ToString(), ToDateTime(item.FileAccessed)},
                    {TracesBrowserCacheTableColumn.KeepNotExisting.ToString(), TableHelper.FromBool(item.FileKeepNotExisting)},
                };
            _newDbItems.Add(row);

            // Progress follows the number of stored rows, so excluded or skipped items do not
            // advance it.
            UpdateProgress(50000, _newDbItems.Count);

            return !Cancelled;
        }
        
        #endregion
    }
}
