/*
 * Finds Office recent-file and similar history values in the current user's registry hive and
 * hands them to the base class as application history items. ScanRegistry resolves the user's SID,
 * then for each entry of _regKeys and each Office version from 8 to 16 builds a path under
 * HKEY_USERS, expands a \*\ segment over the existing subkeys and keeps the value names that match
 * the entry's StartsWith prefix. AddItemsToDb turns each path into its full HKEY_USERS form,
 * pushes one item per value and flushes them. Progress runs from 0 to 100 across all entry and
 * version pairs.
 */
namespace Dalrotia.PrivacyPal.Core.DigitalTraces
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Collections.Generic;

    using Microsoft.Practices.Unity;

    using Dalrotia.Optimizer.Common.Tools;
    using Dalrotia.PrivacyPal.Core.Database;
    using Dalrotia.PrivacyPal.Core.CommonUtils;
    using Dalrotia.PrivacyPal.Core.BackendInterfaces;

    /// <summary>
    /// Handles MS Office History Traces
    /// </summary>
    public class MSOfficeHistoryScanner : ApplicationUsageScannerBase
    {
        /// <summary>
        /// Class to hold registry path and display name when searching for these keys in reestr
        /// </summary>
        private class RegKeyEntry
        {
            /// <summary>
            /// Registry path
            /// </summary>
            public string Path;

            /// <summary>
            /// Display Name
            /// </summary>
            public string DisplayName;

            /// <summary>
            /// Values starts with names
            /// </summary>
            public string StartsWith;
        }

        /// <summary>
        /// Registry keys to scan
        /// </summary>
        private readonly List<RegKeyEntry> _regKeys = new List<RegKeyEntry>
        {
            new RegKeyEntry { 
                // Each Path is a format string whose {0} receives the Office major version, so 16
                // gives Software\Microsoft\Office\16.0\...; a \*\ segment stands for every subkey
                // found at that spot, and a StartsWith prefix keeps only value names beginning
                // with it, while entries without one keep all values. DisplayName holds no
                // placeholder, so formatting it with the version leaves it unchanged.
                DisplayName = "Microsoft_Excel",
                Path = @"Software\Microsoft\Office\{0}.0\Excel\Rencent Files"
            },
            new RegKeyEntry { 
                DisplayName = "Microsoft_Excel",
                Path = @"Software\Microsoft\Office\{0}.0\Excel\Recent Files"
            },
            new RegKeyEntry { 
                DisplayName = "Microsoft_Excel",
                Path = @"Software\Microsoft\Office\{0}.0\Excel\File MRU"
            },

            new RegKeyEntry { 
                DisplayName = "Microsoft_PowerPoint",
                Path = @"Software\Microsoft\Office\{0}.0\PowerPoint\Rencent Files"
            },
            new RegKeyEntry { 
                DisplayName = "Microsoft_PowerPoint",
                Path = @"Software\Microsoft\Office\{0}.0\PowerPoint\Recent Files"
            },
            new RegKeyEntry { 
                DisplayName = "Microsoft_PowerPoint",
                Path = @"Software\Microsoft\Office\{0}.0\PowerPoint\File MRU"
            },

            new RegKeyEntry { 
                DisplayName = "Microsoft_Word",
                Path = @"Software\Microsoft\Office\{0}.0\Word\Rencent Files"
            },
            new RegKeyEntry { 
                DisplayName = "Microsoft_Word",
                Path = @"Software\Microsoft\Office\{0}.0\Word\Recent Files"
            },
            new RegKeyEntry { 
                DisplayName = "Microsoft_Word",
                Path = @"Software\Microsoft\Office\{0}.0\Word\File MRU"
            },

            new RegKeyEntry { 
                DisplayName = "Microsoft_Office",
                Path = @"Software\Microsoft\Office\{0}.0\Query\Data Sources"
            },

            new RegKeyEntry { 
                DisplayName = "Microsoft_Publisher",
                Path = @"Software\Microsoft\Office\{0}.0\Publisher\Recent File List",
            },
            new RegKeyEntry { 
                DisplayName = "Microsoft_Publisher",
                Path = @"Software\Microsoft\Office\{0}.0\Publisher\File MRU",
            },

            new RegKeyEntry { 
                DisplayName = "Microsoft_Access",
                Path = @"Software\Microsoft\Office\{0}.0\Access\Rencent Files",
            },
            new RegKeyEntry { 
                DisplayName = "Microsoft_Access",
                Path = @"Software\Microsoft\Office\{0}.0\Access\Recent Files",
            },
            new RegKeyEntry { 
                DisplayName = "Microsoft_Access",
                Path = @"Software\Microsoft\Office\{0}.0\Access\File MRU",
            },
            new RegKeyEntry { 
                DisplayName = "Microsoft_Access",
                Path = @"Software\Microsoft\Office\{0}.0\Access\Settings",
                StartsWith = "MRU"
            },

            new RegKeyEntry { 
                DisplayName = "Microsoft_Outlook",
                Path = @"Software\Microsoft\Office\{0}.0\Outlook\Office Finder",
                StartsWith = "MRU"
            },

            new RegKeyEntry { 
                DisplayName = "Microsoft_Visio",
                Path = @"Software\Microsoft\Office\{0}.0\Visio\Application",
                StartsWith = "LastFile"
            },

            new RegKeyEntry {
                DisplayName = "Microsoft_Office",
                Path = @"Software\Microsoft\Office\{0}.0\Common\Open Find\Microsoft Office Word\Settings\另存为\File Name MRU"
            },
            new RegKeyEntry {
                DisplayName = "Microsoft_Office",
                Path = @"Software\Microsoft\Office\{0}.0\Common\Open Find\Microsoft Office Word\Settings\saveas\File Name MRU"
            },
            new RegKeyEntry {
                DisplayName = "Microsoft_Office",
                Path = @"Software\Microsoft\Office\{0}.0\Common\Open Find\Microsoft Office Word\Settings\save as\File Name MRU"
            },
            new RegKeyEntry {
                DisplayName = "Microsoft_Office",
                Path = @"Software\Microsoft\Office\{0}.0\Common\Open Find\Microsoft Access\Settings\Open\File Name MRU"
            },

            new RegKeyEntry {
                DisplayName = "Microsoft_Office",
                Path = @"Software\Microsoft\Office\{0}.0\Common\Internet\Server Cache"
            },

            new RegKeyEntry {
                DisplayName = "Microsoft_Office",
                Path = @"Software\Microsoft\Office\{0}.0\Common\Open Find\Microsoft PowerPoint\Settings\Open\File Name MRU"
            },
            new RegKeyEntry {
                DisplayName = "Microsoft_Office",
                Path = @"Software\Microsoft\Office\{0}.0\Common\Open Find\Microsoft PowerPoint\Settings\Save As\File Name MRU"
            },

            new RegKeyEntry { 
                DisplayName = "Microsoft_FrontPage",
                Path = @"Software\Microsoft\FrontPad\FrontPage Editor\Recent File List",
            },
            new RegKeyEntry { 
                DisplayName = "Microsoft_FrontPage",
                Path = @"Software\Microsoft\FrontPage\Explorer\FrontPage Explorer\Recent File List",
            },
            new RegKeyEntry { 
                DisplayName = "Microsoft_FrontPage",
                Path = @"Software\Microsoft\FrontPage\Explorer\FrontPage Explorer\Recent Page List",
            },
            new RegKeyEntry { 
                DisplayName = "Microsoft_FrontPage",
                Path = @"Software\Microsoft\FrontPage\Explorer\FrontPage Explorer\Recent Web List"
            },

            new RegKeyEntry {
                DisplayName = "Microsoft_Outlook",
                Path = @"Software\Microsoft\Office\{0}.0\Outlook\User MRU\*\File MRU"
            },
            new RegKeyEntry {
                DisplayName = "Microsoft_Outlook",
                Path = @"Software\Microsoft\Office\{0}.0\Outlook\User MRU\*\Place MRU"
            },
            new RegKeyEntry {
                DisplayName = "Microsoft_Word",
                Path = @"Software\Microsoft\Office\{0}.0\Word\User MRU\*\File MRU"
            },
            new RegKeyEntry {
                DisplayName = "Microsoft_Word",
                Path = @"Software\Microsoft\Office\{0}.0\Word\User MRU\*\Place MRU"
            },
            new RegKeyEntry {
                DisplayName = "Microsoft_PowerPoint",
                Path = @"Software\Microsoft\Office\{0}.0\PowerPoint\User MRU\*\File MRU"
            },
            new RegKeyEntry {
                DisplayName = "Microsoft_PowerPoint",
                Path = @"Software\Microsoft\Office\{0}.0\PowerPoint\User MRU\*\Place MRU"
            },
            new RegKeyEntry {
                DisplayName = "Microsoft_Access",
                Path = @"Software\Microsoft\Office\{0}.0\Access\User MRU\*\File MRU"
            },
            new RegKeyEntry {
                DisplayName = "Microsoft_Access",
                Path = @"Software\Microsoft\Office\{0}.0\Access\User MRU\*\Place MRU"
            },
            new RegKeyEntry {
                DisplayName = "Microsoft_Excel",
                Path = @"Software\Microsoft\Office\{0}.0\Excel\User MRU\*\File MRU"
            },
            new RegKeyEntry {
                DisplayName = "Microsoft_Excel",
                Path = @"Software\Microsoft\Office\{0}.0\Excel\User MRU\*\Place MRU"
            },
        };

        /// <summary>
        /// Constructor
        /// </summary>
        public MSOfficeHistoryScanner()
        {
            ScannerId = "1";
        }

        
        /// <summary>
        /// The scanning mechanism.
        /// </summary>
        /// <param name="sessionId">Id of session for SCM mode</param>
        protected override bool DoExecute(int sessionId)
        {
            try
            {
                // The base step runs before the registry walk, which relies on the inherited _umh
                // and Container members.
                base.DoExecute(sessionId);

                ScanRegistry();

                return true;
            }
            catch (Exception ex) 
            { 
                Log.Error(LogModule.MODULE_SCAN, "Unknown error while scanning for MS office history: " + ex.Message);
                return false;
            }
        }      

        /// <summary>
        /// Here we scan the content of the entries in the registry
        /// </summary>
        private void ScanRegistry()
        {
            UpdateProgress(0);

            // All registry reads below go through this backend and address the HKEY_USERS hive.
            var regBackend = Container.Resolve<IRegistryBackend>();

            // Versions 8 to 16 inclusive, so nine versions are tried for every entry.
            var verFrom = 8;
            var verTo = 16;

            var i = 0;
            // Total number of steps: with the 39 entries above, 9 times 39 gives 351.
            var maxVal = (verTo - verFrom + 1) * _regKeys.Count;

            // The session user's SID becomes the first segment of every path, so only that user's
            // hive is read.
            var userSid = regBackend.GetSidByUserName(_umh.GetEnvironmentVar("%username%"));

            // Outer loop over entries and inner loop over versions, so i counts entry and version
            // pairs in entry-major order.
            foreach (var key in _regKeys)
            {
                for (var ver = verFrom; ver <= verTo; ver++)
                {
                    // With SID S, the Word File MRU entry and version 16, this gives
                    // S\Software\Microsoft\Office\16.0\Word\File MRU.
                    var fixedPath = Path.Combine(userSid, string.Format(key.Path, ver));

                    if (fixedPath.Contains(@"\*\"))
                    {
                        // parts[0] is everything before the asterisk, such as
                        // S\Software\Microsoft\Office\16.0\Word\User MRU\, whose child keys are
                        // listed next.
                        var parts = fixedPath.Split('*');

                        foreach (var subKey in regBackend.GetSubKeyNames("HKEY_USERS", parts[0], false))
                        {
                            // Each child name replaces the asterisk, so child K gives ...\User
                            // MRU\K\File MRU; when the parent has no children, nothing is added
                            // for this version.
                            var subKeyPath = fixedPath.Replace("*", subKey);

                            // The StartsWith filter is case-sensitive; for the Visio entry, a
                            // value named LastFile1 is kept and values under Application without
                            // that prefix are dropped.
                            AddItemsToDb(userSid, string.Format(key.DisplayName, ver), subKeyPath, regBackend.GetValueNames("HKEY_USERS", subKeyPath, false).Where(v => string.IsNullOrWhiteSpace(key.StartsWith) || v.StartsWith(key.StartsWith)));
                        }
                    }
                    else
                    {
                        // Entries without a wildcard read the values of that single key.
                        AddItemsToDb(userSid, string.Format(key.DisplayName, ver), fixedPath, regBackend.GetValueNames("HKEY_USERS", fixedPath, false).Where(v => string.IsNullOrWhiteSpace(key.StartsWith) || v.StartsWith(key.StartsWith)));
                    }

                    // Pre-increment with integer division, so after 100 of 351 steps 10000 / 351
                    // gives 28.
                    UpdateProgress(++i * 100 / maxVal);
                }
            }

            UpdateProgress(100);
        }

        /// <summary>
        /// Add extracted items to db
        /// </summary>
        private void AddItemsToDb(string userSid, string displayName, string path, IEnumerable<string> values)
        {
            // An empty value list returns before any push or flush, so keys holding no matching
            // values add nothing.
            if (!values.Any())
                return;

            // The path begins with the SID segment from Path.Combine; Remove drops everything
            // before the first backslash, and the hive and SID are put back in front, so
            // S\Software\X becomes HKEY_USERS\S\Software\X.
            path = "HKEY_USERS\\" + userSid + path.Remove(0, path.IndexOf('\\'));

            // One item per value name, with category cat_ plus the display name, such as
            // cat_Microsoft_Word, and the Registry format.
            foreach (var value in values)
                PushDbItem("cat_" + displayName, path, value, AppHistoryFormat.Registry);

            // Flushed once per key path that had matching values, after all of its values have
            // been pushed.
            FlushDbItems();
        }


    }
}
