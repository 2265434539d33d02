/*
 * Scans for and cleans junk files for a user session. ScanJunk points the junk rules at the
 * session's user profile directory and runs a JunkScanner, collecting each location it reports. In
 * Safe mode it first drops the rules not marked safe. CleanJunk deletes the listed files that
 * still exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.Optimizer.Analyzer;
using Dalrotia.Optimizer.Analyzer.Scanners;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Services.Interface;
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.Core.Host.Services
{
    public class OnWatchBackend : IOnWatchBackend
    {
        [Dependency]
        public IFileSystemBackend FileSystemBackend { get; set; }

        /// <summary>
        /// UsersDirs is a static list shared by all JunkSearchRule users. It is replaced here, so
        /// the most recent session set applies to every rule.
        /// </summary>
        private void SetupJunkRulesForSession(int sessionId)
        {
            var userSession = new UserModeHelper(sessionId, null);
            JunkSearchRule.UsersDirs.Clear();
            JunkSearchRule.UsersDirs.Add(userSession.GetEnvironmentVar("userprofile"));
        }

        private void AddCustomJunkRules(JunkScanner scanner)
        {
        }

        public List<string> ScanJunk(OnWatchScanMode mode, int sessionId, ref long totalFiles, ref long totalSize)
        {
            var result = new List<string>();

            try
            {
                SetupJunkRulesForSession(sessionId);

                var scanner = new JunkScanner();
                AddCustomJunkRules(scanner);

                // The handler fires during CalculateJunk, and the returned list is built only
                // through it.
                scanner.OnItemFound += (sender, args) =>
                {
                    Log.Verbose(LogModule.OnWatch, "OnWatch junk scan found: " + args.Location);
                    result.Add(args.Location);
                };

                if (mode == OnWatchScanMode.Safe)
                {
                    // The scanner starts on the shared JunkDefinitions list; the unsafe rules are
                    // removed from this scan's own copy, so later scans keep them.
                    scanner.Rules = scanner.Rules.ToList();
                    var unsafeRules = scanner.Rules.Where(rule => !rule.Safe).ToList();
                    foreach (var unsafeRule in unsafeRules)
                    {
                        scanner.Rules.Remove(unsafeRule);
                    }
                }

                // Totals are returned through the ref parameters. If an exception is thrown, it is
                // only logged, and the locations and totals gathered so far are returned.
                scanner.CalculateJunk(ref totalFiles, ref totalSize);
            }
            catch (System.Exception ex)
            {
                Log.Error(LogModule.OnWatch, "OnWatch junk scan error: " + ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Files that are already gone are skipped silently. The first exception stops the loop and
        /// returns false, and files deleted before it stay deleted.
        /// </summary>
        public bool CleanJunk(List<string> items)
        {
            try
            {
                foreach (var item in items)
                {
                    if (FileSystemBackend.FileExists(item))
                    {
                        Log.Verbose(LogModule.OnWatch, "OnWatch junk clean deleted: " + item);
                        FileSystemBackend.DeleteFile(item);
                    }
                }
                return true;
            }
            catch (System.Exception ex)
            {
                Log.Error(LogModule.OnWatch, "OnWatch junk clean error: " + ex.Message);
                return false;
            }
        }
    }
}
