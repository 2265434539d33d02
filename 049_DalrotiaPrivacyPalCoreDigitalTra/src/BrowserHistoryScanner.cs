/*
 * Collects browser history traces for the cleaner. After the base step succeeds, it loads the file
 * and cookie exclusions and the dynamic exclusions for browser history, empties the
 * TracesBrowserHistory table and starts the native privacy scan. The scan hands each found item to
 * ScanCallback, which drops excluded items, turns the rest into a column-name-to-value row in
 * _newDbItems and reports progress on a logarithmic scale. The finally block then writes all
 * collected rows in one bulk insert and unloads the exclusions, so rows gathered before a failure
 * are still stored.
 */
namespace Dalrotia.PrivacyPal.Core.DigitalTraces
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Collections.Generic;
    using Dalrotia.Optimizer.Common.Native;
    using Dalrotia.Optimizer.Common.Tools;
    using Dalrotia.PrivacyPal.Core.Database;

    /// <summary>
    /// Handles Browser History Traces
    /// </summary>
    public class BrowserHistoryScanner : BrowserScannerBase
    {
        /// <summary>
        /// Rows built by ScanCallback during one run, keyed by column name; recreated at the start
        /// of each DoExecute and written only in the finally block.
        /// </summary>
        private List<Dictionary<string, string>> _newDbItems;

        /// <summary>
        /// Last percentage sent to the base UpdateProgress, so the same value is not reported again
        /// for every item.
        /// </summary>
        private int _lastProgress;

        /// <summary>
        /// The scanning mechanism.
        /// </summary>
        /// <param name="sessionId">Id of session for SCM mode</param>
        protected override bool DoExecute(int sessionId)
        {
            try
            {
                // When the base step fails, nothing is loaded or cleared and the table keeps its
                // previous rows.
                if (!base.DoExecute(sessionId))
                {
                    return false;
                }

                _lastProgress = 0;
                _newDbItems = new List<Dictionary<string, string>>();

                try
                {
                    StatExclusions.Load(ExclusionType.File, sessionId);
                    StatExclusions.Load(ExclusionType.Cookies, sessionId);
                    DynExclusions.Load(Contracts.MasterScannerScanner.BrowserHistory);

                    // The table is emptied before scanning, so after the bulk insert it holds only
                    // this run's findings.
                    DatabaseService.Clear("TracesBrowserHistory");
                 
                    // Each item reported by the native scan goes through ScanCallback; every path
                    // of the callback returns !Cancelled, so a cancellation is passed back on the
                    // next item.
                    ApiPrivacy.BrowserPrivacyV1Scan(2, ScanCallback);
                }
                finally 
                { 
                    // Runs even if loading or scanning throws, so partial results are kept; the
                    // exception then reaches the outer catch, which logs it and returns false.
                    DatabaseService.BulkInsert("TracesBrowserHistory", _newDbItems);

                    StatExclusions.Unload(ExclusionType.File);
                    StatExclusions.Unload(ExclusionType.Cookies);
                }

                return true;
            }                    
            catch (Exception ex) 
            {
                Log.Error(LogModule.MODULE_BROWSER, "Unknown error while scanning browser history: " + ex.Message);
                return false;
            }
        }

        private void UpdateProgress(int maxValue, int currentValue)
        {
            // Logarithmic scale, so early items move the bar quickly: with maxValue 50000, one
            // item gives ln 1 / ln 50000 = 0, 224 items give about 0.5, or 50, and 50000 items
            // give 100.
            var currentProgress = Convert.ToInt32(Math.Log(currentValue) / Math.Log(maxValue) * 100);

            if (_lastProgress == currentProgress)
                return;

            UpdateProgress(currentProgress);

            _lastProgress = currentProgress;
        }

        private bool ScanCallback(ApiPrivacy.BrowserPrivacyV1ScanItem item)
        {
            // Items that are neither files nor databases are logged and skipped, but the scan goes
            // on.
            if (item.Content != (uint)ApiPrivacy.Content.File && item.Content != (uint)ApiPrivacy.Content.Database)
            {
                Log.Warning(LogModule.MODULE_BROWSER, "Unsupported scan item content: " + item.Content);

                return !Cancelled;
            }

            switch (item.Content)
            {
                case (uint)ApiPrivacy.Content.File:
                    if (StatExclusions.Match(ExclusionType.File, item.FileName))
                        return !Cancelled;

                    if (DynExclusions.IsExcluded(item.FileName))
                        return !Cancelled;

                    break;

                case (uint)ApiPrivacy.Content.Database:
                    // The cookie exclusion is tested against the stored value only for database
                    // items not treated as files; every database item is also tested by its
                    // database name against the file and dynamic exclusions.
                    if (!item.DatabaseTreatAsFile && StatExclusions.Match(ExclusionType.Cookies, item.DatabaseValue))
                        return !Cancelled;
                    
                    if (StatExclusions.Match(ExclusionType.File, item.DatabaseName))
                        return !Cancelled;

                    if (DynExclusions.IsExcluded(item.DatabaseName))
                        return !Cancelled;

                    break;
            }

            // Checked and DefaultValue both take item.Checked, and the category is the browser
            // name prefixed with cat_.
            var newItem = new Dictionary<string, string> 
            {
                { CleanerResultTableBaseColumn.Checked.ToString(), TableHelper.FromBool(item.Checked) },
                { CleanerResultTableBaseColumn.DefaultValue.ToString(), TableHelper.FromBool(item.Checked) },
                { CleanerResultTableBaseColumn.Category.ToString(), "cat_" + item.Browser }
            };

            switch (item.Content)
            {
                case (uint)ApiPrivacy.Content.File:
                    Log.Verbose(LogModule.MODULE_BROWSER, string.Format("New found item for {0}: {1}", item.Browser, item.FileName));

                    // File rows get the fixed format 99 and an empty value, carry the file
                    // attributes in the Query column and always have TreatAsFile true; database
                    // rows carry the item's own format, query, value and flag.
                    newItem.Add(TracesBrowserHistoryTableColumn.Format.ToString(), "99");
                    // The full path is split into name and directory, so C:\a\b.db gives b.db and
                    // C:\a.
                    newItem.Add(TracesBrowserHistoryTableColumn.FileName.ToString(), Path.GetFileName(item.FileName));
                    newItem.Add(TracesBrowserHistoryTableColumn.Path.ToString(), Path.GetDirectoryName(item.FileName));
                    newItem.Add(TracesBrowserHistoryTableColumn.Query.ToString(), item.FileAttributes.ToString());
                    newItem.Add(TracesBrowserHistoryTableColumn.Size.ToString(), item.FileSize.ToString());
                    newItem.Add(TracesBrowserHistoryTableColumn.TreatAsFile.ToString(), TableHelper.FromBool(true));
                    newItem.Add(TracesBrowserHistoryTableColumn.Value.ToString(), string.Empty);
                    break;

                case (uint)ApiPrivacy.Content.Database:
                    Log.Verbose(LogModule.MODULE_BROWSER, string.Format("New found item for {0}: {1} ({2})", item.Browser, item.DatabaseName, item.DatabaseValue));

                    newItem.Add(TracesBrowserHistoryTableColumn.Format.ToString(), item.DatabaseFormat.ToString());
                    newItem.Add(TracesBrowserHistoryTableColumn.FileName.ToString(), Path.GetFileName(item.DatabaseName));
                    newItem.Add(TracesBrowserHistoryTableColumn.Path.ToString(), Path.GetDirectoryName(item.DatabaseName));
                    newItem.Add(TracesBrowserHistoryTableColumn.Query.ToString(), item.DatabaseQuery);
                    newItem.Add(TracesBrowserHistoryTableColumn.Size.ToString(), item.DatabaseSize.ToString());
                    newItem.Add(TracesBrowserHistoryTableColumn.TreatAsFile.ToString(), TableHelper.FromBool(item.DatabaseTreatAsFile));
                    newItem.Add(TracesBrowserHistoryTableColumn.Value.ToString(), item.DatabaseValue);
                    break;
            }

            _newDbItems.Add(newItem);

            // Progress is measured against 50000 rows, passing the current row count through the
            // logarithmic scale above.
            UpdateProgress(50 * 1000, _newDbItems.Count);
            
            return !Cancelled;
        }
    }
}
