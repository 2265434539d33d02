using Dalrotia.Optimizer.Analyzer;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Dalrotia.Optimizer.Analyzer.Scanners
{
    /// <summary>
    /// The class that provides the methods of calculating the junk files
    /// </summary>
    public class JunkScanner : ScannerBase
    {
        /// <summary>
        /// Gets the rules used for searching. By default the class is using <see cref="JunkDefinitions"/>,
        /// but this property can be changed to use custom rules
        /// </summary>
        public List<JunkSearchRule> Rules { get; set; }

        /// <summary>
        /// The class constructor
        /// </summary>
        public JunkScanner()
        {
            // Shares the static list, so a caller that changes the list changes it for every
            // scanner.
            Rules = JunkDefinitions.Rules;
        }

        #region Calculate Junk methods

        private long _numberOfFiles;

        private long _size;

        private bool _busy;

        /// <summary>
        /// The method that calls the scan for each rule
        /// </summary>
        /// <param name="numberOfFiles">Output parameter: The number of files found</param>
        /// <param name="size">Output parameter: The total size of all files found</param>
        /// <returns>Returns if the size could be calculated</returns>
        public bool CalculateJunk(ref long numberOfFiles, ref long size)
        {
            // Returns false for a call made while a scan is running. The flag is not
            // thread-synchronised, so this does not protect against two threads.
            if(_busy) return false;
            
            _numberOfFiles = 0;
            _size = 0;
            // A null rule list returns false and leaves the caller's counts untouched.
            if(Rules == null) return false;

            _busy = true;
            foreach (var rule in Rules)
            {
                try
                {
                    // A failure in one rule is logged and the loop moves on, so a single bad path
                    // never stops the whole scan.
                    foreach (var path in ExpandWildCards(rule.Paths))
                    {
                        Scan(path, rule.Pattern, rule.Recursive);
                    }
                }
                catch (Exception e)
                {
                    WriteLog("Calculate Junk error: " + e.Message, true);
                }
            }
            // The busy flag is only cleared here. An exception escaping the loop, other than one
            // thrown inside the try, would leave the scanner permanently busy.
            _busy = false;
            // Files matched by overlapping rules are counted once per rule, so totals can include
            // duplicates.
            numberOfFiles = _numberOfFiles;
            size = _size;
            return true;
        }

        /// <summary>
        /// Functions that checks the files and subfolders inside a directory
        /// </summary>
        /// <param name="path">The path of the folder to scan</param>
        /// <param name="pattern">The file the pattern to search</param>
        /// <param name="recursive">A flag that indicates if the scan should be recursive for the subfolders</param>
        private void Scan(string path, string pattern, bool recursive)
        {
            // Guards against the empty paths produced by failed folder lookups.
            if (string.IsNullOrEmpty(path))
            {
                WriteLog("Scan invalid path error", false);
                return;
            }
            DirectoryInfo dirInfo;
            try
            {
                dirInfo = new DirectoryInfo(path);
                // Missing folders are skipped silently, without a log entry.
                if(!dirInfo.Exists) return;
            }
            catch (Exception e)
            {
                WriteLog($"Scan check dir error ({path}): {e.Message}", true);
                return;
            }
            try
            {
                // GetFiles lists only this folder; subfolders are handled by the recursion below.
                // The pattern uses Windows matching, so "*.log" can also match longer extensions.
                var files = dirInfo.GetFiles(pattern);
                _numberOfFiles += files.Length;
                _size += files.Sum(f => f.Length);
                foreach (var file in files)
                {
                    NotifyItemFound(file.FullName);
                }
            }
            catch (UnauthorizedAccessException e)
            {
                // Folders that cannot be read are skipped, and their subfolders are not scanned
                // either.
                WriteLog($"Scan get files error ({pattern}): {e.Message}", false);
                return;
            }
            catch (Exception e)
            {
                WriteLog($"Scan get files error ({pattern}): {e.Message}", false);
                return;
            }
            // Non-recursive rules stop after the top folder.
            if(!recursive) return;
            
            try
            {
                // Recursion goes one level per call, so a very deep tree deepens the stack
                // accordingly. Junctions are followed as ordinary folders.
                foreach(var directory in Directory.GetDirectories(path))
                    Scan(directory, pattern, true);
            }
            catch (UnauthorizedAccessException e)
            {
                WriteLog($@"Can't get subdirectories for ""{path}"", error: {e.Message}", false);
            }
            catch (Exception e)
            {
                WriteLog($@"Can't get subdirectories for ""{path}"", error: {e.Message}", true);
            }
        }

        /// <summary>
        /// Expands wildcards in paths to create multiple path
        /// <example>
        /// C:\Users\*\AC\INetCache -> [C:\Users\user1\AC\INetCache, ... C:\Users\userN\AC\INetCache]
        /// </example>
        /// </summary>
        /// <param name="paths">List of the initial paths (could contain wildcards)</param>
        /// <returns>List of the expanded paths</returns>
        private List<string> ExpandWildCards(List<string> paths)
        {
            var listOfPaths = new List<string>();
            foreach (var path in paths)
            {
                try
                {
                    // Only the first '*' is expanded here; any later ones are handled by the
                    // recursive call.
                    var indexOfAst = path.IndexOf('*');
                    // The test requires a '*' to sit after a backslash that is itself past index
                    // 0, such as "C:\Users\*\AC". The substring math assumes a "\*\" segment. For
                    // example, with "C:\a\*\b" (asterisk at index 5) the parent is "C:\a" and the
                    // remainder is "b".
                    if (indexOfAst > 1)
                    {
                        var eligibleFolders = Directory.GetDirectories(path.Substring(0, indexOfAst - 1))
                            .Select(dir => Path.Combine(dir, path.Substring(indexOfAst + 2)))
                            .ToList();
                        // Each candidate folder is expanded again, to handle further wildcards;
                        // candidates that do not exist are left for Scan to drop.
                        listOfPaths.AddRange(ExpandWildCards(eligibleFolders));
                    }
                    else
                    {
                        // A path with no usable wildcard is passed through unchanged, even if it
                        // does not exist.
                        listOfPaths.Add(path);
                    }
                }
                catch (DirectoryNotFoundException e)
                {
                    // A missing parent is logged as a non-error, and the path contributes no
                    // entries.
                    WriteLog($@"Can't ExpandWildCards for ""{path}"", error: {e.Message}", false);
                }
                catch (Exception e)
                {
                    WriteLog($@"Can't ExpandWildCards for ""{path}"", error: {e.Message}", true);
                }
            }
            return listOfPaths;
        }
        #endregion
    }
}
