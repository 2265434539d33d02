/*
 * Counts the files and total bytes matched by a list of folder rules, reporting each matching file
 * through the OnItemFound event. CalculateJunk walks the rules in order; ExpandWildCards turns "*"
 * path segments into real folders; Scan lists matching files per folder and recurses into
 * subfolders when the rule asks for it. Totals build up in instance fields during one call and are
 * copied to the caller only at the end. A busy flag refuses a second call while one is running on
 * the same instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Dalrotia.Optimizer.Analyzer.Scanners
{
    public class ScannerBase
    {
        public Action<string, bool> Log { get; set; }

        public void WriteLog(string s, bool error)
        {
            if (Log != null)
                Log(s, error);
        }

        public event ScannerOnItemFoundEventHandler OnItemFound;

        protected void NotifyItemFound(string location)
        {
            if (OnItemFound == null)
                return;
            OnItemFound(this, new ScannerOnItemFoundEventArgs() { Location = location });
        }
    }

    public class JunkScanner : ScannerBase
    {
        private long _numberOfFiles;
        private long _size;

        private bool _busy;

        public List<JunkSearchRule> Rules { get; set; }

        public JunkScanner()
        {
            Rules = JunkDefinitions.Rules;
        }

        /// <summary>
        /// Returns false without writing the ref outputs when a call is already running on this
        /// instance or Rules is null. Otherwise it returns true even if some rules failed, since
        /// each rule's errors are logged and the loop goes on.
        /// </summary>
        public bool CalculateJunk(ref long numberOfFiles, ref long size)
        {
            if (_busy)
                return false;

            _numberOfFiles = 0;
            _size = 0;

            if (Rules == null)
                return false;

            _busy = true;

            foreach (var rule in Rules)
            {
                try
                {
                    var resolvedPaths = ExpandWildCards(rule.Paths);
                    foreach (var resolvedPath in resolvedPaths)
                        Scan(resolvedPath, rule.Pattern, rule.Recursive);
                }
                catch (Exception e)
                {
                    WriteLog("Calculate Junk error: " + e.Message, true);
                }
            }

            _busy = false;

            numberOfFiles = _numberOfFiles;
            size = _size;

            return true;
        }

        /// <summary>
        /// Adds the count and byte size of the files matching the pattern directly in path,
        /// announces each one, then recurses when asked. A missing folder returns quietly. A folder
        /// whose files can't be listed is dropped together with its subfolders.
        /// </summary>
        private void Scan(string path, string pattern, bool recursive)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                WriteLog("Scan invalid path error", false);
                return;
            }

            DirectoryInfo di;
            try
            {
                di = new DirectoryInfo(path);
                if (!di.Exists)
                    return;
            }
            catch (Exception e)
            {
                WriteLog($"Scan check dir error ({path}): {e.Message}", true);
                return;
            }

            try
            {
                var files = di.GetFiles(pattern);
                _numberOfFiles += files.Length;
                _size += files.Sum(f => f.Length);
                foreach (var file in files)
                    NotifyItemFound(file.FullName);
            }
            catch (UnauthorizedAccessException e)
            {
                WriteLog($"Scan get files error ({pattern}): {e.Message}", false);
                return;
            }
            catch (Exception e)
            {
                WriteLog($"Scan get files error ({ pattern}): {e.Message}", false);
                return;
            }

            if (!recursive)
                return;

            try
            {
                var directories = Directory.GetDirectories(path);
                foreach (var directory in directories)
                {
                    Scan(directory, pattern, true);
                }
            }
            catch (UnauthorizedAccessException e)
            {
                WriteLog($"Can't get subdirectories for \"{path}\", error: {e.Message}", false);
            }
            catch (Exception e)
            {
                WriteLog($"Can't get subdirectories for \"{path}\", error: {e.Message}", true);
            }
        }

        /// <summary>
        /// Replaces each "*" segment with every existing subfolder at that spot, recursing for
        /// later stars. Example: "C:\P\*\AC" has starPos 5, so "C:\P" is listed, and its child
        /// "C:\P\A" plus the text after "*\" gives "C:\P\A\AC". A path with no star, or with a star
        /// in its first two characters, passes through unchanged. A star must be followed by a
        /// separator; a missing folder before the star drops that path with a non-error log.
        /// </summary>
        private List<string> ExpandWildCards(List<string> paths)
        {
            List<string> expandedPaths = new List<string>();

            foreach (string path in paths)
            {
                try
                {
                    var starPos = path.IndexOf('*');
                    if (starPos <= 1)
                        expandedPaths.Add(path);
                    else
                    {
                        var dirBefore = path.Substring(0, starPos - 1);
                        var dirsAfterPaths = Directory.GetDirectories(dirBefore).Select(dir => Path.Combine(dir, path.Substring(starPos + 2))).ToList();
                        expandedPaths.AddRange(ExpandWildCards(dirsAfterPaths));
                    }
                }
                catch (DirectoryNotFoundException e)
                {
                    WriteLog($"Can't ExpandWildCards for \"{path}\", error: {e.Message}", false);
                }
                catch (Exception e)
                {
                    WriteLog($"Can't ExpandWildCards for \"{path}\", error: {e.Message}", true);
                }
            }

            return expandedPaths;
        }
    }
}
