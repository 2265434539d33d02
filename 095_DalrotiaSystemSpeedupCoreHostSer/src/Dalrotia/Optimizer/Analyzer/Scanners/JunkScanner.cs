/*
 * Counts files and their total size for a list of folder rules. CalculateJunk takes each rule and
 * expands the '*' segments in its paths with ExpandWildCards. Each resulting folder goes to Scan,
 * which adds matching files to shared counters and raises OnItemFound for each file. Scan descends
 * into subfolders when the rule asks. Errors are logged and skip only the path or rule they hit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Dalrotia.Optimizer.Analyzer.Scanners
{
    public class JunkScanner : ScannerBase, IJunkScanner
    {
        #region Private members

        private long _numberOfFiles;
        private long _size;

        private bool _busy;
        #endregion
        
        #region Public properties

        /// <summary>
        /// Filled from JunkDefinitions.GetRules() by the constructor. Callers may assign another
        /// list before CalculateJunk, as PrivacyScanner does.
        /// </summary>
        public List<JunkSearchRule> Rules { get; set; }
        #endregion

        #region Public methods

        public JunkScanner()
        {
            Rules = JunkDefinitions.GetRules();
        }

        /// <summary>
        /// A failing rule is logged and the run continues, so this returns true whenever it starts.
        /// False means the scanner was already running or had no rules; the ref outputs are then
        /// left untouched.
        /// </summary>
        public bool CalculateJunk(ref long numberOfFiles, ref long size)
        {
            if (_busy)
            {
                return false;
            }

            _numberOfFiles = 0;
            _size = 0;

            if (Rules == null)
            {
                return false;
            }

            _busy = true;

            foreach (var item in Rules)
            {
                try
                {
                    foreach (var searchPath in ExpandWildCards(item.Paths))
                    {
                        Scan(searchPath, item.Pattern, item.Recursive);
                    }
                }
                catch (Exception ex)
                {
                    WriteLog($"Calculate Junk error: {ex.Message}", true);
                }
            }

            _busy = false;

            numberOfFiles = _numberOfFiles;
            size = _size;
            return true;
        }
        #endregion

        #region Private methods

        private void Scan(string path, string pattern, bool recursive)
        {
            // PrivacyDefinitions can produce an empty path; it is logged and skipped.
            if (string.IsNullOrEmpty(path))
            {
                WriteLog("Scan invalid path error", false);
                return;
            }

            DirectoryInfo d;
            try
            {
                d = new DirectoryInfo(path);

                if (!d.Exists)
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                WriteLog($"Scan check dir error ({path}): {ex.Message}", true);
                return;
            }

            try
            {
                // Files are counted before the subfolder walk. If listing files fails, the
                // folder's subfolders are not visited either.
                var fs = d.GetFiles(pattern);
                _numberOfFiles += fs.Length;
                _size += fs.Sum(f => f.Length);

                foreach (var f in fs)
                {
                    NotifyItemFound(f.FullName);
                }
            }
            catch (UnauthorizedAccessException e)
            {
                WriteLog($"Scan get files error ({pattern}): {e.Message}", false);
                return;
            }
            catch (Exception ex)
            {
                WriteLog($"Scan get files error ({pattern}): {ex.Message}", false);
                return;
            }

            if (!recursive) return;

            try
            {
                var ds = Directory.GetDirectories(path);

                foreach (var d2 in ds)
                {
                    Scan(d2, pattern, true);
                }
            }
            catch (UnauthorizedAccessException uex)
            {
                WriteLog($"Can't get subdirectories for \"{path}\", error: {uex.Message}", false);
            }
            catch (Exception ex)
            {
                WriteLog($"Can't get subdirectories for \"{path}\", error: {ex.Message}", true);
            }
        }

        /// <summary>
        /// Replaces the first '*' segment with each subfolder of the folder before it, then expands
        /// the results again, so several wildcards multiply out. Example: "C:\Data\*\Cache" has '*'
        /// at index 8. It lists the folders of "C:\Data" and yields "C:\Data\A\Cache" and so on. A
        /// path whose parent folder is missing is logged and dropped.
        /// </summary>
        private List<string> ExpandWildCards(List<string> paths)
        {
            var expanded = new List<string>();

            foreach (var path in paths)
            {
                try
                {
                    var asterixPos = path.IndexOf('*');
                    // Requires a parent before the backslash. A '*' at index 0 or 1 leaves the
                    // path unchanged.
                    if (asterixPos > 1)
                    {
                        var tmpPaths = Directory.GetDirectories(path.Substring(0, asterixPos - 1))
                            .Select(dir => Path.Combine(dir, path.Substring(asterixPos + 2))).ToList();
                        expanded.AddRange(ExpandWildCards(tmpPaths));
                    }
                    else
                    {
                        expanded.Add(path);
                    }
                }
                catch (DirectoryNotFoundException ex)
                {
                    WriteLog($"Can't ExpandWildCards for \"{path}\", error: {ex.Message}", false);    
                }
                catch (Exception ex)
                {
                    WriteLog($"Can't ExpandWildCards for \"{path}\", error: {ex.Message}", true);
                }
            }

            return expanded;
        }
        #endregion
    }
}
