/*
 * Finds junk files for one user session and deletes files the caller picks. ScanJunk first points
 * the static JunkSearchRule.UsersDirs list at that session's profile folder, and only then creates
 * and runs a JunkScanner. The scanner's OnItemFound event adds each found location to the returned
 * list. CleanJunk deletes the given paths that still exist, using the injected file system
 * backend.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Practices.Unity;
using Dalrotia.Optimizer.Analyzer;
using Dalrotia.Optimizer.Analyzer.Scanners;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public class OnWatchBackend : IOnWatchBackend
    {
        /// <summary>
        /// Unity sets this property through property injection. If it is not set, CleanJunk gets a
        /// NullReferenceException, logs it and returns false.
        /// </summary>
        [Dependency]
        public IFileSystemBackend FileSystemBackend { get; set; }

        private void SetupJunkRulesForSession(int sessionId)
        {
            var helper = new UserModeHelper(sessionId, null);

            // UsersDirs is static and shared by all rules, so it is cleared first. Without the
            // clear, profiles added by earlier calls for other sessions would still be scanned.
            JunkSearchRule.UsersDirs.Clear();
            JunkSearchRule.UsersDirs.Add(helper.GetEnvironmentVar("userprofile"));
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

                scanner.OnItemFound += (sender, args) =>
                    {
                        Log.Verbose(LogModule.Host, "OnWatch junk scan found: " + args.Location);
                        // The handler captures result, so locations found before an exception are
                        // still returned, because the catch only logs.
                        result.Add(args.Location);
                   };

                if (mode == OnWatchScanMode.Safe)
                {
                    // The scanner starts on the shared JunkDefinitions list; the unsafe rules are
                    // removed from this scan's own copy, so later scans keep them.
                    scanner.Rules = scanner.Rules.ToList();
                    // ToList takes a snapshot, because removing items while enumerating the live
                    // list would throw InvalidOperationException.
                    foreach (var unsafeRule in scanner.Rules.Where(rule => !rule.Safe).ToList())
                    {
                        scanner.Rules.Remove(unsafeRule);
                    }
                }

                // The scanner adds its counts to the caller's totalFiles and totalSize through the
                // ref parameters.
                scanner.CalculateJunk(ref totalFiles, ref totalSize);
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Host, "OnWatch junk scan error: " + ex.Message);
            }

            return result;
        }


        public bool CleanJunk(List<string> items)
        {
            try
            {
                // Deletion stops at the first exception, and files deleted before it stay deleted.
                // True only means that no exception occurred, even if no listed file existed.
                foreach (var item in items)
                {
                    if (FileSystemBackend.FileExists(item))
                    {
                        Log.Verbose(LogModule.Host, "OnWatch junk clean deleted: " + item);
                        FileSystemBackend.DeleteFile(item);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Host, "OnWatch junk clean error: " + ex.Message);
            }

            return false;
        }
    }
}
