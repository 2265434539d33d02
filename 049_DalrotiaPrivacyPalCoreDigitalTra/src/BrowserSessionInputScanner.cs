/*
 * Scans browser session and input traces through a native privacy API and stages them as rows for
 * the TracesBrowserSessionInput table. DoExecute loads the file and cookie exclusion lists and the
 * dynamic exclusions, clears the table, and then runs two scans that hand items one by one to
 * ScanCallback. The callback drops excluded items, turns each kept item into a dictionary of
 * column values and appends it to NewDbItems. The finally block bulk-inserts whatever was
 * collected and unloads the file and cookie lists, even if a scan throws.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Dalrotia.Optimizer.Common.Native;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.PrivacyPal.Core.Contracts;
using Dalrotia.PrivacyPal.Core.CommonUtils;
using Dalrotia.PrivacyPal.Core.Database;
using System.IO;
using Microsoft.Practices.Prism.Events;

namespace Dalrotia.PrivacyPal.Core.DigitalTraces
{
    internal enum ExclusionListAction
    {
        Load = 0,
        Unload
    }

    /// <summary>
    /// Selects which static exclusion list StatExclusions loads, matches against or unloads; this
    /// scanner uses only File and Cookies.
    /// </summary>
    public enum ExclusionType
    {
        File = 0,
        RegKey,
        Cookies
    }

    /// <summary>
    /// Offers the business logic for scanning browser session/input history
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1001")]
    public class BrowserSessionInputScanner : BrowserScannerBase
    {
        /// <summary>
        /// Last percentage passed to the base UpdateProgress, kept so the same rounded value is not
        /// sent twice in a row.
        /// </summary>
        private int LastProgress;

        /// <summary>
        /// Rows gathered during one run, each mapping a column name to a string value, written
        /// together in one bulk insert.
        /// </summary>
        private List<Dictionary<string, string>> NewDbItems;
        
        protected override bool DoExecute(int sessionId)
        {
            try
            {
                if (false == base.DoExecute(sessionId))
                {
                    return false;
                }

                // Both fields are reset on every run, so rows and progress left over from an
                // earlier run are not reused.
                LastProgress = 0;
                NewDbItems = new List<Dictionary<string, string>>();

                try
                {
                    StatExclusions.Load(ExclusionType.File, sessionId);
                    StatExclusions.Load(ExclusionType.Cookies, sessionId);
                    DynExclusions.Load(MasterScannerScanner.BrowserSessionInput);

                    // The table is cleared before scanning, so after the insert it holds only this
                    // run's rows.
                    DatabaseService.Clear("TracesBrowserSessionInput");
                    // Both scans feed the same callback, so their rows end up in one list; the
                    // callback returns !Cancelled after every item.
                    ApiPrivacy.BrowserPrivacyV1Scan(4, ScanCallback);
                    ApiPrivacy.BrowserPrivacyV1Scan(5, ScanCallback);
                }
                finally
                {
                    // Rows collected before an exception are still inserted; the exception then
                    // reaches the outer catch, which logs it and returns false.
                    DatabaseService.BulkInsert("TracesBrowserSessionInput", NewDbItems);
                    StatExclusions.Unload(ExclusionType.File);
                    StatExclusions.Unload(ExclusionType.Cookies);
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Cleaner, "Unknown error while scanning browser session/input: " + ex.Message);
                return false;
            }
        }

        private void UpdateProgress(int maxValue, int currentValue)
        {
            // Progress is logarithmic in the item count, so early items move it fastest: with
            // maxValue 50000, a count of 10 gives 21, 224 gives 50 and 50000 gives 100.
            int progress = Convert.ToInt32(Math.Log(currentValue) / Math.Log(maxValue) * 100);
            if (LastProgress == progress)
            {
                return;
            }
            UpdateProgress(progress);
            LastProgress = progress;
        }

        private bool ScanCallback(ApiPrivacy.BrowserPrivacyV1ScanItem item)
        {
            // Content 1 carries file fields, 3 carries database fields and 2 carries registry
            // fields; any other code is logged and skipped without stopping the scan.
            if (item.Content != 1 &&
                item.Content != 3 &&
                item.Content != 2)
            {
                Log.Warning(LogModule.Cleaner, "Unsupported scan item content: " + item.Content);
                return !Cancelled;
            }

            switch (item.Content)
            {
                case 1:
                    // A file is skipped if it matches the static file list or the dynamic
                    // exclusions.
                    if (StatExclusions.Match(ExclusionType.File, item.FileName) ||
                        DynExclusions.IsExcluded(item.FileName))
                    {
                        return !Cancelled;
                    }
                    break;
                case 3:
                    // The cookie-value check applies only when the database entry is not treated
                    // as a file; the database name is then checked like a file path.
                    if (!item.DatabaseTreatAsFile &&
                        StatExclusions.Match(ExclusionType.Cookies, item.DatabaseValue))
                    {
                        return !Cancelled;
                    }

                    if (StatExclusions.Match(ExclusionType.File, item.DatabaseName) ||
                        DynExclusions.IsExcluded(item.DatabaseName))
                    {
                        return !Cancelled;
                    }
                    break;
            }

            // DefaultValue and Checked both start from item.Checked, and the category is the
            // browser prefixed with "cat_".
            var addObj = new Dictionary<string, string>{
                { CleanerResultTableBaseColumn.DefaultValue.ToString(), TableHelper.FromBool(item.Checked) },
                { CleanerResultTableBaseColumn.Checked.ToString(), TableHelper.FromBool(item.Checked) },
                { CleanerResultTableBaseColumn.Category.ToString(), "cat_"+item.Browser },
            };

            switch (item.Content)
            {
                case 1:
                    Log.Verbose(LogModule.Cleaner, String.Format("New found item for {0}: {1}", item.Browser, item.FileName));
                    // The path is split across columns, so C:\a\b.txt is stored with Location C:\a
                    // and Value b.txt.
                    addObj.Add(TracesBrowserSessionInputTableColumn.Format.ToString(), "1");
                    addObj.Add(TracesBrowserSessionInputTableColumn.Location.ToString(), Path.GetDirectoryName(item.FileName));
                    addObj.Add(TracesBrowserSessionInputTableColumn.Attributes.ToString(), item.FileAttributes.ToString());
                    addObj.Add(TracesBrowserSessionInputTableColumn.Query.ToString(), String.Empty);
                    addObj.Add(TracesBrowserSessionInputTableColumn.Value.ToString(), Path.GetFileName(item.FileName));
                    addObj.Add(TracesBrowserSessionInputTableColumn.Flag.ToString(), TableHelper.FromBool(false));
                    break;
                case 3:
                    Log.Verbose(LogModule.Cleaner, String.Format("New found item for {0}: {1} ({2})", item.Browser, item.DatabaseName, item.DatabaseValue));
                    // Format codes do not follow content codes: content 3 is stored as Format 2,
                    // and content 2 as Format 3.
                    addObj.Add(TracesBrowserSessionInputTableColumn.Format.ToString(), "2");
                    addObj.Add(TracesBrowserSessionInputTableColumn.Location.ToString(), item.DatabaseName);
                    addObj.Add(TracesBrowserSessionInputTableColumn.Attributes.ToString(), item.DatabaseFormat.ToString());
                    addObj.Add(TracesBrowserSessionInputTableColumn.Query.ToString(), item.DatabaseQuery);
                    addObj.Add(TracesBrowserSessionInputTableColumn.Value.ToString(), item.DatabaseValue);
                    addObj.Add(TracesBrowserSessionInputTableColumn.Flag.ToString(), TableHelper.FromBool(item.DatabaseTreatAsFile));
                    break;
                case 2:
                    Log.Verbose(LogModule.Cleaner, String.Format("New found item for {0}: {1} ({2})", item.Browser, item.RegistryPath, item.RegistryValue));
                    addObj.Add(TracesBrowserSessionInputTableColumn.Format.ToString(), "3");
                    addObj.Add(TracesBrowserSessionInputTableColumn.Location.ToString(), item.RegistryPath);
                    addObj.Add(TracesBrowserSessionInputTableColumn.Attributes.ToString(), item.RegistryRoot.ToString());
                    addObj.Add(TracesBrowserSessionInputTableColumn.Query.ToString(), item.RegistryKey);
                    addObj.Add(TracesBrowserSessionInputTableColumn.Value.ToString(), item.RegistryValue);
                    addObj.Add(TracesBrowserSessionInputTableColumn.Flag.ToString(), TableHelper.FromBool(item.RegistryIsKey));
                    break;
            }
            
            NewDbItems.Add(addObj);
            // Progress is measured against a fixed 50000, so larger counts report more than 100.
            UpdateProgress(50000, NewDbItems.Count);
            return !Cancelled;
        }
    }
}
