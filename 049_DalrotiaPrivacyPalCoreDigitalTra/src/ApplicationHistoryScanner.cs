/*
 * Collects traces of recent application use for one user session and buffers them as rows for the
 * shared usage table. DoExecute first runs the base setup, which loads exclusions, deletes earlier
 * rows for this scanner and creates the session helper. It then walks the cache, cookie and
 * history folders of each folder under the local application data Packages directory, and then
 * reads the registry locations in a fixed entry list. Every hit goes through PushDbItem, and
 * FlushDbItems in a finally block writes the buffer even when a scan throws. The folder pass
 * reports progress in the lower half and the registry pass in the upper half.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.PrivacyPal.Core.BackendInterfaces;
using Dalrotia.PrivacyPal.Core.CommonUtils;
using Dalrotia.PrivacyPal.Core.Contracts;
using Dalrotia.PrivacyPal.Core.Database;
using Dalrotia.Optimizer.Infrastructure.Database; // PrivacyPal's own copy of this library is missing: the Optimizer one (034) serves
using Microsoft.Practices.Unity;

namespace Dalrotia.PrivacyPal.Core.DigitalTraces
{
    public class ApplicationHistoryScanner : ApplicationUsageScannerBase
    {
        /// <summary>
        /// Describes one registry location to read. Name becomes the row category, and RootKey and
        /// SubKey give the key. Value names a single value and is read only in SingleValue mode.
        /// Mode picks which of the three reads ScanOtherApps performs.
        /// </summary>
        private class OtherAppItem
        {
            public string Name;
            public string RootKey;
            public string SubKey;
            public string Value;
            public OtherAppItemMode Mode;
        }

        /// <summary>
        /// SingleValue entry: ScanOtherApps records the named value only if it exists under the
        /// key.
        /// </summary>
        private class OtherAppItemValue : OtherAppItem
        {
            public OtherAppItemValue(string name, string rootKey, string subKey, string value)
            {
                Name = name;
                RootKey = rootKey;
                SubKey = subKey;
                Value = value;
                Mode = OtherAppItemMode.SingleValue;
            }
        }

        /// <summary>
        /// AllValues entry: every value name under the key becomes a row, so Value is left empty.
        /// </summary>
        private class OtherAppItemValues : OtherAppItem
        {
            public OtherAppItemValues(string name, string rootKey, string subKey)
            {
                Name = name;
                RootKey = rootKey;
                SubKey = subKey;
                Value = string.Empty;
                Mode = OtherAppItemMode.AllValues;
            }
        }

        /// <summary>
        /// AllKeys entry: every subkey name under the key becomes a row and is stored in the value
        /// column.
        /// </summary>
        private class OtherAppItemKeys : OtherAppItem
        {
            public OtherAppItemKeys(string name, string rootKey, string subKey)
            {
                Name = name;
                RootKey = rootKey;
                SubKey = subKey;
                Value = string.Empty;
                Mode = OtherAppItemMode.AllKeys;
            }
        }

        private enum OtherAppItemMode
        {
            SingleValue,
            AllValues,
            AllKeys
        }

        public ApplicationHistoryScanner()
        {
            // Must be non-empty, since the base DoExecute throws otherwise. It tags every row this
            // scanner pushes and selects which existing rows are deleted at start. The text equals
            // the base OtherAppsScanId constant.
            ScannerId = "2";
        }

        protected override bool DoExecute(int sessionId)
        {
            try
            {
                try
                {
                    // Runs first because it loads the exclusion lists that PushDbItem and
                    // ScanWindowsApps consult, and it creates _umh, which both scans use to
                    // resolve environment variables. Its return value is not checked.
                    base.DoExecute(sessionId);
                    
                    // Each name is a path relative to a package folder, and each is searched
                    // recursively for files.
                    ScanWindowsApps(new[] { "AC\\INetCache", "AC\\INetCookies", "AC\\INetHistory" });

                    ScanOtherApps(GetOtherAppsList());
                }
                finally
                {
                    // Runs even when a scan throws, so rows gathered before the failure are still
                    // written and the static exclusions are unloaded. Any exception then reaches
                    // the outer catch, which logs it and returns false.
                    FlushDbItems();
                }
                
                return true;
            }
            catch (Exception e)
            {
                Log.Error(LogModule.ModuleDigitalTraces, "Unknown error while scanning for application history: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Builds the fixed entry list in scan order, which also sets the order of progress steps
        /// and of buffered rows. The loops expand one pattern into one entry per version number in
        /// an inclusive range, and an entry is produced whether or not the key exists. The same
        /// Name can appear on several entries, and each entry gives its own rows.
        /// </summary>
        private List<OtherAppItem> GetOtherAppsList()
        {
            var apps = new List<OtherAppItem>();

            #region Media Player

            apps.Add(new OtherAppItemValues("Media Player", "HKEY_CURRENT_USER", @"Software\Microsoft\MediaPlayer\Player\RecentFileList"));
            apps.Add(new OtherAppItemValues("Media Player", "HKEY_CURRENT_USER", @"Software\Microsoft\MediaPlayer\Player\RecentURLList"));
            apps.Add(new OtherAppItemValues("Media Player", "HKEY_CURRENT_USER", @"Software\Microsoft\MediaPlayer\Radio\MRUList"));

            #endregion Media Player

            #region WinRAR

            apps.Add(new OtherAppItemValues("WinRAR", "HKEY_CURRENT_USER", @"Software\WinRAR\ArcHistory"));
            apps.Add(new OtherAppItemValues("WinRAR", "HKEY_CURRENT_USER", @"Software\WinRAR\DialogEditHistory\ArcName"));
            apps.Add(new OtherAppItemValues("WinRAR", "HKEY_CURRENT_USER", @"Software\WinRAR\DialogEditHistory\ExtrPath"));
            apps.Add(new OtherAppItemValues("WinRAR", "HKEY_CURRENT_USER", @"Software\WinRAR SFX"));
            // The trailing backslash stays in the stored location. PushDbItem trims it only when
            // building the exclusion path, so this entry is matched as ...\General\LastFolder.
            apps.Add(new OtherAppItemValue("WinRAR", "HKEY_CURRENT_USER", @"Software\WinRAR\General\", "LastFolder"));

            #endregion WinRAR

            #region Adobe Photoshop etc.

            apps.Add(new OtherAppItemKeys("Adobe Photoshop", "HKEY_CURRENT_USER", @"Software\Adobe\MediaBrowser\MRU\Photoshop\FileList"));
            // The inclusive range 6 to 30 gives 25 passes of four entries, 100 in all. Each
            // pattern places the number differently: i = 6 gives a "6.0" segment in the first
            // pattern, a " 6" suffix in the next two and a plain "6" segment in the last.
            for (var i = 6; i <= 30; i++)
            {
                apps.Add(new OtherAppItemValues("Adobe Photoshop", "HKEY_CURRENT_USER", string.Format(@"Software\Adobe\Photoshop\{0}.0\VisitedDirs", i)));
                apps.Add(new OtherAppItemValues("Adobe Dreamweaver", "HKEY_CURRENT_USER", string.Format(@"Software\Adobe\Dreamweaver {0}\Recent File List", i)));
                apps.Add(new OtherAppItemValues("Adobe Dreamweaver", "HKEY_CURRENT_USER", string.Format(@"Software\Adobe\Dreamweaver {0}\Temp File List", i)));
                apps.Add(new OtherAppItemValues("Adobe Fireworks", "HKEY_CURRENT_USER", string.Format(@"Software\Adobe\Fireworks\{0}\ini\Recent File List", i)));
            }

            #endregion Adobe Photoshop etc.

            #region Microsoft Visual Studio

            for (var i = 4; i <= 20; i++)
            {
                apps.Add(new OtherAppItemValues("Microsoft Visual Studio", "HKEY_CURRENT_USER", string.Format(@"Software\Microsoft\VisualStudio\{0}.0\FileMRUList", i)));
                apps.Add(new OtherAppItemValues("Microsoft Visual Studio", "HKEY_CURRENT_USER", string.Format(@"Software\Microsoft\VisualStudio\{0}.0\ProjectMRUList", i)));
                apps.Add(new OtherAppItemValues("Microsoft Visual Studio", "HKEY_CURRENT_USER", string.Format(@"Software\Microsoft\VisualStudio\{0}.0\Find", i)));
            }

            #endregion Microsoft Visual Studio

            #region ExamDiff Pro

            apps.Add(new OtherAppItemValues("ExamDiff Pro", "HKEY_CURRENT_USER", @"Software\PrestoSoft\ExamDiff Pro\Recent Binary Find Strings"));
            apps.Add(new OtherAppItemValues("ExamDiff Pro", "HKEY_CURRENT_USER", @"Software\PrestoSoft\ExamDiff Pro\Recent Find Strings Bin"));
            apps.Add(new OtherAppItemValues("ExamDiff Pro", "HKEY_CURRENT_USER", @"Software\PrestoSoft\ExamDiff Pro\Recent Left Directories"));
            apps.Add(new OtherAppItemValues("ExamDiff Pro", "HKEY_CURRENT_USER", @"Software\PrestoSoft\ExamDiff Pro\Recent Left Files"));
            apps.Add(new OtherAppItemValues("ExamDiff Pro", "HKEY_CURRENT_USER", @"Software\PrestoSoft\ExamDiff Pro\Recent Right Directories"));
            apps.Add(new OtherAppItemValues("ExamDiff Pro", "HKEY_CURRENT_USER", @"Software\PrestoSoft\ExamDiff Pro\Recent Right Files"));

            #endregion ExamDiff Pro

            apps.Add(new OtherAppItemKeys("TortoiseSVN", "HKEY_CURRENT_USER", @"Software\TortoiseSVN\History"));
            apps.Add(new OtherAppItemKeys("Ebook2", "HKEY_CURRENT_USER", @"Software\JWCJ\Ebook2"));
            apps.Add(new OtherAppItemKeys("Ebook2", "HKEY_CURRENT_USER", @"Software\HuapengSoft\Ebook2"));
            apps.Add(new OtherAppItemValues("WinZip", "HKEY_CURRENT_USER", @"Software\Nico Mak Computing\WinZip\FileMenu"));
            apps.Add(new OtherAppItemValues("Media Player Classic", "HKEY_CURRENT_USER", @"Software\Gabest\Media Player Classic\Recent File List"));
            apps.Add(new OtherAppItemValues("Media Player Classic", "HKEY_CURRENT_USER", @"Software\Gabest\Media Player Classic\Recent Dub List"));
            apps.Add(new OtherAppItemValues("Foxit Reader", "HKEY_CURRENT_USER", @"Software\Foxit Software\Foxit Reader\Recent File List"));
            apps.Add(new OtherAppItemValues("Foxit Reader", "HKEY_CURRENT_USER", @"Software\Local AppWizard-Generated Applications\Foxit PDF Reader\Recent File List"));
            apps.Add(new OtherAppItemValues("7-ZIP", "HKEY_CURRENT_USER", @"SOFTWARE\7-ZIP\Compression\ArcHistory"));
            apps.Add(new OtherAppItemValues("7-ZIP", "HKEY_CURRENT_USER", @"SOFTWARE\7-ZIP\Extraction\PathHistory"));
            apps.Add(new OtherAppItemValue("Linguist", "HKEY_CURRENT_USER", @"Software\Trolltech\Linguist\4.5\", "RecentlyOpenedFiles"));
            // The same subkey is listed under both roots. Only the HKEY_CURRENT_USER copy is
            // redirected to the user's hive in ScanOtherApps; the machine-wide copy is read as
            // given.
            apps.Add(new OtherAppItemValues("Quick Time", "HKEY_LOCAL_MACHINE", @"Software\Apple Computer, Inc.\QuickTime\Recent Movies"));
            apps.Add(new OtherAppItemValues("Quick Time", "HKEY_CURRENT_USER", @"Software\Apple Computer, Inc.\QuickTime\Recent Movies"));
            apps.Add(new OtherAppItemValues("Inno Setup", "HKEY_LOCAL_MACHINE", @"Software\Jordan Russell\Inno Setup\ScriptFileHistoryNew"));

            #region Borland Delphi

            for (var i = 4; i <= 12; i++)
            {
                apps.Add(new OtherAppItemValues("Borland Delphi", "HKEY_CURRENT_USER", string.Format(@"Software\Borland\Delphi\{0}.0\Closed Files", i)));
                apps.Add(new OtherAppItemValues("Borland Delphi", "HKEY_CURRENT_USER", string.Format(@"Software\Borland\Delphi\{0}.0\Closed Projects", i)));
                apps.Add(new OtherAppItemValues("Borland Delphi", "HKEY_CURRENT_USER", string.Format(@"Software\Borland\Delphi\{0}.0\History Lists\hlFileMasks", i)));
                apps.Add(new OtherAppItemValues("Borland Delphi", "HKEY_CURRENT_USER", string.Format(@"Software\Borland\Delphi\{0}.0\History Lists\hlReplaceText", i)));
                apps.Add(new OtherAppItemValues("Borland Delphi", "HKEY_CURRENT_USER", string.Format(@"Software\Borland\Delphi\{0}.0\History Lists\hlSearchReplaceText", i)));
                apps.Add(new OtherAppItemValues("Borland Delphi", "HKEY_CURRENT_USER", string.Format(@"Software\Borland\Delphi\{0}.0\History Lists\hlSearchText", i)));
            }

            #endregion Borland Delphi

            #region CodeGear RAD Studio

            for (var i = 5; i <= 12; i++)
            {
                apps.Add(new OtherAppItemValues("CodeGear RAD Studio", "HKEY_CURRENT_USER", string.Format(@"Software\CodeGear\BDS\{0}.0\Closed Files", i)));
                apps.Add(new OtherAppItemValues("CodeGear RAD Studio", "HKEY_CURRENT_USER", string.Format(@"Software\CodeGear\BDS\{0}.0\Closed Projects", i)));
                apps.Add(new OtherAppItemValues("CodeGear RAD Studio", "HKEY_CURRENT_USER", string.Format(@"Software\CodeGear\BDS\{0}.0\History Lists\hlFileMasks", i)));
                apps.Add(new OtherAppItemValues("CodeGear RAD Studio", "HKEY_CURRENT_USER", string.Format(@"Software\CodeGear\BDS\{0}.0\History Lists\hlReplaceText", i)));
                apps.Add(new OtherAppItemValues("CodeGear RAD Studio", "HKEY_CURRENT_USER", string.Format(@"Software\CodeGear\BDS\{0}.0\History Lists\hlSearchReplaceText", i)));
                apps.Add(new OtherAppItemValues("CodeGear RAD Studio", "HKEY_CURRENT_USER", string.Format(@"Software\CodeGear\BDS\{0}.0\History Lists\hlSearchText", i)));
            }

            #endregion CodeGear RAD Studio

            #region Embarcadero RAD Studio

            for (var i = 8; i <= 30; i++)
            {
                apps.Add(new OtherAppItemValues("Embarcadero RAD Studio", "HKEY_CURRENT_USER", string.Format(@"Software\Embarcadero\BDS\{0}.0\Closed Files", i)));
                apps.Add(new OtherAppItemValues("Embarcadero RAD Studio", "HKEY_CURRENT_USER", string.Format(@"Software\Embarcadero\BDS\{0}.0\Closed Projects", i)));
                apps.Add(new OtherAppItemValues("Embarcadero RAD Studio", "HKEY_CURRENT_USER", string.Format(@"Software\Embarcadero\BDS\{0}.0\History Lists\hlFileMasks", i)));
                apps.Add(new OtherAppItemValues("Embarcadero RAD Studio", "HKEY_CURRENT_USER", string.Format(@"Software\Embarcadero\BDS\{0}.0\History Lists\hlReplaceText", i)));
                apps.Add(new OtherAppItemValues("Embarcadero RAD Studio", "HKEY_CURRENT_USER", string.Format(@"Software\Embarcadero\BDS\{0}.0\History Lists\hlSearchReplaceText", i)));
                apps.Add(new OtherAppItemValues("Embarcadero RAD Studio", "HKEY_CURRENT_USER", string.Format(@"Software\Embarcadero\BDS\{0}.0\History Lists\hlSearchText", i)));
            }

            #endregion Embarcadero RAD Studio

            #region Microangelo

            apps.Add(new OtherAppItemValues("Microangelo", "HKEY_CURRENT_USER", @"Software\Impact\Microangelo\Animator\MRU List"));
            apps.Add(new OtherAppItemValues("Microangelo", "HKEY_CURRENT_USER", @"Software\Impact\Librarian\Animator\MRU List"));
            apps.Add(new OtherAppItemValues("Microangelo", "HKEY_CURRENT_USER", @"Software\Impact\Studio\Animator\MRU List"));
            apps.Add(new OtherAppItemValues("Microangelo", "HKEY_CURRENT_USER", @"Software\Eclipsit\Microangelo\Toolset 6\Animator\MRU List"));
            apps.Add(new OtherAppItemValues("Microangelo", "HKEY_CURRENT_USER", @"Software\Eclipsit\Microangelo\Toolset 6\Librarian\MRU List"));
            apps.Add(new OtherAppItemValues("Microangelo", "HKEY_CURRENT_USER", @"Software\Eclipsit\Microangelo\Toolset 6\Studio\MRU List"));

            #endregion Microangelo

            apps.Add(new OtherAppItemValues("Kodak Imaging", "HKEY_CURRENT_USER", @"Software\Kodak\Imaging\Recent File List"));
            apps.Add(new OtherAppItemValues("SWiSH", "HKEY_CURRENT_USER", @"Software\DJJ Holdings\SWiSH\Recent File List"));
            apps.Add(new OtherAppItemValues("Swiff Player", "HKEY_CURRENT_USER", @"Software\GlobFX Technologies\Swiff Player\Recent File List"));
            apps.Add(new OtherAppItemValues("Ulead GIF Animator", "HKEY_CURRENT_USER", @"Software\Ulead Systems\Ulead GIF Animator\5.0\Recent File List"));

            #region Kingsoft Office

            for (var i = 6; i <= 10; i++)
            {
                apps.Add(new OtherAppItemValues("Kingsoft Office", "HKEY_CURRENT_USER", string.Format(@"Software\Kingsoft\Office\{0}.0\wps\RecentFiles\files", i)));
            }

            #endregion Kingsoft Office

            #region Artweaver

            for (var i = 1; i <= 10; i++)
            {
                apps.Add(new OtherAppItemValues("Artweaver Free", "HKEY_CURRENT_USER", string.Format(@"Software\Artweaver Free\{0}.0\MRU", i)));
                apps.Add(new OtherAppItemValues("Artweaver Plus", "HKEY_CURRENT_USER", string.Format(@"Software\Artweaver Plus\{0}.0\MRU", i)));
            }

            #endregion Artweaver

            return apps;
        }

        /// <summary>
        /// Enumerates each folder under the Packages directory and recursively lists files in those
        /// of the given subfolders that exist. It pushes each file that is not excluded as a File
        /// row, with the category taken from the package folder name. It returns without output if
        /// Packages is missing.
        /// </summary>
        private void ScanWindowsApps(string[] subDirs)
        {
            var fs = Container.Resolve<IFileSystemBackend>();
            // %localappdata% is resolved through the helper created for this session, so the base
            // DoExecute must have run first.
            var localAppDataDir = Path.Combine(_umh.GetEnvironmentVar("%localappdata%"), "Packages");
            if (!fs.DirectoryExists(localAppDataDir))
                return;

            var winAppDirs = fs.GetDirectories(localAppDataDir);

            for (var i = 0; i < winAppDirs.Count(); i++)
            {
                foreach (var subDirPath in subDirs)
                {
                    var fullPath = Path.Combine(winAppDirs[i].FullName, subDirPath);
                    if (!fs.DirectoryExists(fullPath))
                        continue;

                    // Dynamic exclusions are tested here on the full file path. Static exclusions
                    // are tested later in PushDbItem, on the directory plus the file name.
                    foreach (var file in fs.GetFiles(fullPath, "*", SearchOption.AllDirectories))
                    {
                        if (DynExclusions.IsExcluded(file.FullName))
                            continue;
                        PushDbItem(ExtractWindowsAppName(winAppDirs[i].FullName), file.DirectoryName, file.Name, AppHistoryFormat.File);
                    }
                }
                // Progress after package i stays below 50. With 4 packages, i = 2 gives (int)(12.5
                // * 2) = 25, and the last package, i = 3, gives 37. An empty directory list skips
                // the loop, so the division never runs with a zero count.
                UpdateProgress((int)(50d / winAppDirs.Count() * i));
            }
        }

        /// <summary>
        /// Turns a package folder path into a category. It takes the last path segment and, if that
        /// segment contains an underscore, drops everything from the last underscore and turns dots
        /// into spaces. For example, ...\Packages\Vendor.App_abc123 becomes "Vendor App". A name
        /// without an underscore is kept as it is, dots included.
        /// </summary>
        private string ExtractWindowsAppName(string value)
        {
            // Trimming a trailing separator first keeps GetFileName from returning an empty
            // string.
            var result = Path.GetFileName(value.TrimEnd(Path.DirectorySeparatorChar));
            if (result.Contains("_"))
            {
                result = result.Substring(0, result.LastIndexOf('_')).Replace('.', ' ');
            }
            return result;
        }

        /// <summary>
        /// Reads each registry entry for the session user. It pushes one Registry row per value or
        /// subkey found, with the entry's category and the full key path as the location.
        /// </summary>
        private void ScanOtherApps(List<OtherAppItem> apps)
        {
            if (!apps.Any()) return;

            var reg = Container.Resolve<IRegistryBackend>();
            // The SID for the session's user name is used to reach that user's hive under
            // HKEY_USERS, because HKEY_CURRENT_USER as seen by the scanning process need not be
            // that user's hive.
            var basicSid = reg.GetSidByUserName(_umh.GetEnvironmentVar("%username%"));

            for (var i = 0; i < apps.Count; i++)
            {
                var app = apps[i];

                string hive = app.RootKey;
                var path = app.SubKey;

                // The match is case-insensitive, and any other root, such as HKEY_LOCAL_MACHINE,
                // passes through unchanged. For example, SubKey Software\X becomes hive HKEY_USERS
                // with path <sid>\Software\X.
                if (app.RootKey.Equals("HKEY_CURRENT_USER", StringComparison.InvariantCultureIgnoreCase))
                {
                    hive = "HKEY_USERS";
                    path = Path.Combine(basicSid, app.SubKey);
                }

                // SingleValue checks that the value exists before pushing one row. The other two
                // modes push one row per returned name, and none for an empty list. The existence
                // check takes the joined path, while the listing calls take hive and path
                // separately.
                switch (app.Mode)
                {
                    case OtherAppItemMode.SingleValue:
                        if (reg.ValueExists(Path.Combine(hive, path), app.Value, false))
                        {
                            PushDbItem(app.Name, Path.Combine(hive, path), app.Value, AppHistoryFormat.Registry);
                        }
                        break;
                    case OtherAppItemMode.AllValues:
                        foreach (var value in reg.GetValueNames(hive, path, false))
                        {
                            PushDbItem(app.Name, Path.Combine(hive, path), value, AppHistoryFormat.Registry);
                        }
                        break;
                    case OtherAppItemMode.AllKeys:
                        foreach (var value in reg.GetSubKeyNames(hive, path, false))
                        {
                            PushDbItem(app.Name, Path.Combine(hive, path), value, AppHistoryFormat.Registry);
                        }
                        break;
                }

                // Progress in the upper half: with 200 entries, i = 199 gives 50 + (int)(0.25 *
                // 199) = 99. The early return on an empty list keeps the count from being zero
                // here.
                UpdateProgress(50 + (int)(50d / apps.Count() * i));
            }
        }
    }
}
