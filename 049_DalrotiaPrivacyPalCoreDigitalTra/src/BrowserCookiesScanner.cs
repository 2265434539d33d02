/*
 * Collects browser cookies reported by the native privacy scan into the TracesBrowserCookies
 * table, accepting both cookie files and entries inside cookie databases. DoExecute loads the
 * static file and cookie exclusions plus the dynamic cookie exclusions, empties the table, and
 * runs BrowserPrivacyV1Scan for the BrowserCookies scanner. In a finally block it bulk-inserts the
 * buffered rows and then unloads both exclusion sets. ScanCallback filters each item and builds a
 * row whose columns depend on whether the item came from a file or a database. The stored value
 * goes through NormalizeDomain; for files it is first read by GetValueFromFile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dalrotia.Optimizer.Common.Native;
using Dalrotia.PrivacyPal.Core.Contracts;
using Dalrotia.PrivacyPal.Core.Database;
using Dalrotia.Optimizer.Common.Tools;

namespace Dalrotia.PrivacyPal.Core.DigitalTraces
{
    /// <summary>
    /// Scans the browser cookies
    /// </summary>
    public class BrowserCookiesScanner : BrowserScannerBase
    {
        #region Members

        private List<Dictionary<string, string>> _newDbItems;
        private int _lastProgress;

        #endregion

        #region Constructor

        public BrowserCookiesScanner()
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Performs scan for cookie detection
        /// </summary>
        /// <param name="sessionId">Current session</param>
        /// <returns>true | false</returns>
        protected override bool DoExecute(int sessionId)
        {
            try
            {
                if (!base.DoExecute(sessionId))
                {
                    return false;
                }

                // Progress state and the row buffer are reset per run, so rows from an earlier run
                // are never inserted again.
                _lastProgress = 0;
                _newDbItems = new List<Dictionary<string, string>>();

                try
                {
                    StatExclusions.Load(ExclusionType.File, sessionId);
                    // Cookie exclusions are matched against database cookie values in
                    // ScanCallback, while file exclusions are matched against file and database
                    // paths.
                    StatExclusions.Load(ExclusionType.Cookies, sessionId);
                    DynExclusions.Load(MasterScannerScanner.BrowserCookies);

                    DatabaseService.Clear("TracesBrowserCookies");
                    ApiPrivacy.BrowserPrivacyV1Scan(
                        (int) MasterScannerScanner.BrowserCookies, ScanCallback);
                }
                finally
                {
                    // Runs even when the scan throws, so partial results are stored and both
                    // static exclusion sets are released.
                    DatabaseService.BulkInsert("TracesBrowserCookies", _newDbItems);
                    StatExclusions.Unload(ExclusionType.File);
                    StatExclusions.Unload(ExclusionType.Cookies);
                }

                return true;
            }
            catch (Exception e)
            {
                Log.Error(LogModule.Scanner, "Unknown error while scanning browser cookies: " + e.Message);
                return false;
            }
        }

        private void UpdateProgress(int maxValue, int currentValue)
        {
            // Same log scale as progress elsewhere: with maxValue 50000, 1 row gives 0, 10 rows
            // give 21, and about 224 rows give 50.
            int value = Convert.ToInt32(Math.Log(currentValue) / Math.Log(maxValue) * 100);

            if (_lastProgress == value)
                return;

            UpdateProgress(value);
            _lastProgress = value;
        }

        /// <summary>
        /// Returns the trimmed third line of an existing .txt or .cookie file, with the extension
        /// checked case-insensitively. For any other file, a file with fewer than three lines, or a
        /// read error (which is logged), it falls back to the bare file name.
        /// </summary>
        private string GetValueFromFile(string fileName)
        {
            try
            {
                if (File.Exists(fileName))
                {
                    if (fileName.EndsWith(".txt", StringComparison.InvariantCultureIgnoreCase)
                        || fileName.EndsWith(".cookie", StringComparison.InvariantCultureIgnoreCase))
                    {
                        var lines = File.ReadAllLines(fileName);
                        if (lines.Count() >= 3)
                        {
                            return lines[2].Trim();
                        }
                    }
                }
            }
            catch(Exception e)
            {
                Log.Error(LogModule.Scanner, String.Format("Cannot get value from file {0}: {1}", fileName, e.Message));
            }
            
            return Path.GetFileName(fileName);
        }

        /// <summary>
        /// Strips one leading dot and all trailing slashes: ".example.com/" becomes "example.com"
        /// and "a.org//" becomes "a.org". Other text is returned unchanged.
        /// </summary>
        private string NormalizeDomain(string domain)
        {
            if (domain.StartsWith("."))
            {
                domain = domain.Substring(1);
            }

            if (domain.EndsWith("/"))
            {
                domain = domain.TrimEnd('/');
            }

            return domain;
        }

        private bool ScanCallback(ApiPrivacy.BrowserPrivacyV1ScanItem item)
        {
            // Only file and database items pass. Others are logged and skipped without stopping
            // the scan.
            if (item.Content != (int) MasterScannerItemContent.File 
                && item.Content != (int) MasterScannerItemContent.Database)
            {
                Log.Warning(LogModule.Scanner, "Unsupported scan item content: " + item.Content);
                return !Cancelled;
            }

            switch (item.Content)
            {
                case (int) MasterScannerItemContent.File:
                    if (StatExclusions.Match(ExclusionType.File, item.FileName) 
                        || DynExclusions.IsExcluded(item.FileName))
                    {
                        return !Cancelled;
                    }
                    break;
                case (int) MasterScannerItemContent.Database:
                    // Cookie-value exclusions apply only to database entries not marked
                    // TreatAsFile. The file-exclusion check on the database path below applies to
                    // both kinds.
                    if (!item.DatabaseTreatAsFile && StatExclusions.Match(ExclusionType.Cookies, item.DatabaseValue))
                    {
                        return !Cancelled;
                    }

                    if (StatExclusions.Match(ExclusionType.File, item.DatabaseName)
                        || DynExclusions.IsExcluded(item.DatabaseName))
                    {
                        return !Cancelled;
                    }
                    break;
            }

            // Columns common to both item kinds. The switch below adds the same set of
            // kind-specific column names in either case, so every row has identical keys.
            var row = new Dictionary<string, string>
                {
                    {CleanerResultTableBaseColumn.DefaultValue.ToString(), TableHelper.FromBool(item.Checked)},
                    {CleanerResultTableBaseColumn.Checked.ToString(), TableHelper.FromBool(item.Checked)},
                    {CleanerResultTableBaseColumn.Category.ToString(), "cat_" + item.Browser},
                };
            switch (item.Content)
            {
                case (int) MasterScannerItemContent.File:
                    Log.Verbose(LogModule.Scanner, String.Format(
                                "New found item for {0}: {1}",
                                item.Browser, item.FileName));                 
                    
                    // File items get the fixed format "99" and TreatAsFile true, and their Query
                    // column carries the file attributes rather than a query.
                    row.Add(TracesBrowserCookiesTableColumn.Format.ToString(), "99");
                    row.Add(TracesBrowserCookiesTableColumn.FileName.ToString(), Path.GetFileName(item.FileName));
                    row.Add(TracesBrowserCookiesTableColumn.Path.ToString(), Path.GetDirectoryName(item.FileName));
                    row.Add(TracesBrowserCookiesTableColumn.Query.ToString(), item.FileAttributes.ToString());
                    row.Add(TracesBrowserCookiesTableColumn.Size.ToString(), item.FileSize.ToString());
                    row.Add(TracesBrowserCookiesTableColumn.TreatAsFile.ToString(), TableHelper.FromBool(true));
                    // The value is read from the file content when possible and then normalized;
                    // for example, a third line ".example.com/" is stored as "example.com".
                    row.Add(TracesBrowserCookiesTableColumn.Value.ToString(),
                            NormalizeDomain(GetValueFromFile(item.FileName)));
                    break;
                case (int) MasterScannerItemContent.Database:
                    Log.Verbose(LogModule.Scanner, String.Format(
                                "New found item for {0}: {1} ({2})",
                                item.Browser, item.DatabaseName, item.DatabaseValue));
                    
                    // Database items carry their own format, query, size and TreatAsFile flag.
                    // FileName and Path are split from the database path.
                    row.Add(TracesBrowserCookiesTableColumn.Format.ToString(), item.DatabaseFormat.ToString());
                    row.Add(TracesBrowserCookiesTableColumn.FileName.ToString(), Path.GetFileName(item.DatabaseName));
                    row.Add(TracesBrowserCookiesTableColumn.Path.ToString(), Path.GetDirectoryName(item.DatabaseName));
                    row.Add(TracesBrowserCookiesTableColumn.Query.ToString(), item.DatabaseQuery);
                    row.Add(TracesBrowserCookiesTableColumn.Size.ToString(), item.DatabaseSize.ToString());
                    row.Add(TracesBrowserCookiesTableColumn.TreatAsFile.ToString(), TableHelper.FromBool(item.DatabaseTreatAsFile));
                    row.Add(TracesBrowserCookiesTableColumn.Value.ToString(), NormalizeDomain(item.DatabaseValue));
                    break;
            }
            _newDbItems.Add(row);

            // Progress advances only for rows actually stored.
            UpdateProgress(50000, _newDbItems.Count);

            return !Cancelled;
        }

        #endregion
    }
}
