/*
 * Decides whether a split folder path falls under a rule's location patterns, and picks matching
 * file-system items out of a list. CheckValidity compares the path against each location pattern
 * array segment by segment through EqualParts, with exclusion patterns able to veto a match.
 * MatchItems narrows items by name, emptiness and broken shortcuts, then by date and attribute
 * limits in FilterExclusions, and removes what it returns from the caller's list. Shortcut checks
 * test each .lnk target, then pass the failures to a separate executable started in the rule's
 * session, exchanging paths through a temp file.
 */
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Common.Library.VirtualFileSystem;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.VFS
{
    public class Rule : IRule
    {

        public string Line { get; set; }
        public int Id { get; set; }
        public List<Regex> NamePatterns { get; set; }
        public List<Regex> NameExclusionPatterns { get; set; }
        public List<string> Locations { get; set; }
        /// <summary>
        /// Each entry holds one regex per path segment; EqualParts matches index i against folder
        /// segment i.
        /// </summary>
        public List<Regex[]> LocationPatterns { get; set; }
        public List<Regex[]> LocationExclusionPatterns { get; set; }

        public bool Recursive { get; set; }
        public bool OnlyFolder { get; set; }
        public bool OnlyEmpty { get; set; }
        public bool OnlyInvalidShortcut { get; set; }

        //filter by date
        public long CreationDate { get; set; }
        /// <summary>
        /// FilterExclusions skips any of the three date limits that is zero; otherwise only items
        /// whose matching timestamp is strictly below it are kept.
        /// </summary>
        public long ModifiedDate { get; set; }
        public long AccessedDate { get; set; }

        //filter by file attributes
        public FileAttributes Attributes { get; set; }


        public string Category { get; set; }
        public string SubCategory { get; set; }
        public string AppTitle { get; set; }

        public string Warning { get; set; }
        public bool Checked { get; set; }

        /// <summary>
        /// Selects the session whose temp folder holds the shortcut work file and in which the
        /// helper executable is launched.
        /// </summary>
        public int SessionId { get; set; }

        public override string ToString()
        {
            return Id.ToString() + " r:" + Recursive + " l:" + Line;
        }

        /// <summary>
        /// Find if a location is valid for this rule
        /// /A/B/C/D/E
        /// ^
        /// 
        /// </summary>
        /// <param name="folder"></param>
        /// <returns></returns>
        public Validity CheckValidity(List<string> folder)
        {
            // 1. check if the folder is included in the patterns
            var result = LocationPatterns.Select(p => EqualParts(p, folder));

            // A pattern match yields Active only if no exclusion pattern is also Active; an
            // excluded folder falls through and can still return InSubFolder from another pattern.
            if (result.Any(s => s == Validity.Active))
            {
                //2. check if the folder is excluded by one of the exclusion patterns
                if (!LocationExclusionPatterns.Select(p => EqualParts(p, folder)).Any(s => s == Validity.Active))
                {
                    return Validity.Active;
                }

            }

            // result is a lazy query, so the location patterns are evaluated again here.
            if (result.Any(s => s == Validity.InSubFolder))
            {
                return Validity.InSubFolder;
            }

            return Validity.None;
        }

        /// <summary>
        /// Example: pattern [A,B,C] gives InSubFolder for folder [A,B], Active for [A,B,C,D]
        /// because segments beyond the pattern are not checked, and None for [A,X]. An empty
        /// pattern array is Active for any folder.
        /// </summary>
        protected static Validity EqualParts(Regex[] pattern, List<string> folder)
        {
            int minLen = Math.Min(pattern.Length, folder.Count);
            int i = 0;

            for (; i < minLen; i++)
            {
                if (!pattern[i].IsMatch(folder[i]))
                {
                    // We have a pattern in the path and folder does not match it, therefore the
                    // rule can't be applied for this folder
                    return Validity.None;
                }
            }

            // We checked all the pattern parts and folder matched all of them
            if (i < pattern.Length)
            {
                return Validity.InSubFolder;
            }

            return Validity.Active;
        }

        /// <summary>
        /// return matching items list and remove them from input
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        public List<IFSItem> MatchItems(ref List<IFSItem> items)
        {
            List<IFSItem> selectedItems = new List<IFSItem>();

            try
            {

                // Viewing the list as IEnumerable lets the Where filters chain lazily until
                // AddRange runs them.
                var tmp = items as IEnumerable<IFSItem>;

                if (OnlyFolder)
                {
                    tmp = tmp.Where(i => i.IsDirectory);
                }


                selectedItems.AddRange(tmp.Where(i => RegexHelper.MatchName(i.Name, NamePatterns, NameExclusionPatterns)));

                if (OnlyEmpty)
                {
                    // A directory counts as empty when it has no sub-items; a file counts as empty
                    // when its size is 0.
                    selectedItems = selectedItems.Where(i => (i.IsDirectory ? i.SubItems.Count() == 0 : i.Size == 0)).ToList();
                    Log.Verbose(LogModule.Optimexe, $"Rule {Id} MatchItems empty: {selectedItems.Count()}");
                }

                if (OnlyInvalidShortcut)
                {
                    selectedItems = SelectInvalidShortcut(selectedItems);
                    Log.Verbose(LogModule.Optimexe, $"Rule {Id} MatchItems invalid shortcuts: {selectedItems.Count()}");
                }

                // FilterExclusions, remove from current items
            }
            catch(Exception ex)
            {
                // Any failure clears the selection, so nothing is removed from the caller's list.
                Log.Error(LogModule.Optimexe, $"Rule {Id} MatchItems Exception: {ex.Message}");
                selectedItems.Clear();
            }

            // Date and attribute limits apply after the try block, to whatever selection survived.
            var resultItems = FilterExclusions(selectedItems);

            foreach (var item in resultItems)
            {
                // Picked items leave the caller's list.
                items.Remove(item);
            }

            Log.Verbose(LogModule.Optimexe, $"Rule {Id} MatchItems: {resultItems.Count()}");

            return resultItems;
        }

        protected List<IFSItem> FilterExclusions(List<IFSItem> items)
        {
            if (AccessedDate != 0)
            {
                items = items.Where(d => d.Accessed < AccessedDate).ToList();
            }
            if (ModifiedDate != 0)
            {
                items = items.Where(d => d.Modified < ModifiedDate).ToList();
            }
            if (CreationDate != 0)
            {
                items = items.Where(d => d.Created < CreationDate).ToList();
            }

            if (Attributes != 0)
            {
                // Drops items with any of the configured attribute bits set; for example, with
                // Hidden|System configured, a Hidden file is dropped and a ReadOnly-only file is
                // kept. Zero disables this filter.
                items = items.Where(d => (d.Attributes & Attributes) == 0).ToList();
            }

            return items;
        }

        private List<IFSItem> SelectInvalidShortcut(List<IFSItem> items)
        {
            // EndsWith here is case-sensitive, so a name ending in ".LNK" is not checked.
            var shortcutItems = items.Where(i => i != null && !string.IsNullOrEmpty(i.Name) && i.Name.EndsWith(".lnk")).ToList();
            if (!shortcutItems.Any())
                return new List<IFSItem>();

            Log.Verbose(LogModule.Optimexe, "Checking " + shortcutItems.Count + " invalid shortcuts");

            var invalidShortcutInCurrentSession = new List<IFSItem>();
            foreach (var item in shortcutItems)
            {
                var result = ShortCut.ShortcutTargetExists(item.FullName);
                Log.Verbose(LogModule.Optimexe, $"IsValidShortcut result for {item.FullName}: {result}");
                if (!result)
                {
                    invalidShortcutInCurrentSession.Add(item);
                }
            }

            // With no failed targets there is nothing to pass to the helper, so the empty list is
            // returned before any temp file is made.
            if (!invalidShortcutInCurrentSession.Any())
                return invalidShortcutInCurrentSession;

            
            var helper = new UserModeHelper(SessionId, null);
            // The temp folder comes from the target session's environment, and the "N" GUID format
            // gives the file a 32-hex-digit unique name.
            var tempPath = helper.GetEnvironmentVar("temp");
            var workingFile = Path.Combine(tempPath, $"SystemSpeedup_shortcut_{Guid.NewGuid():N}.tmp");

            File.WriteAllLines(workingFile, invalidShortcutInCurrentSession.Select(item => item.FullName), Encoding.UTF8);
            // The helper runs with "validshortcut" and the file path in the given session, and
            // this call waits for its exit code.
            var exitCode = Impersonate.StartAndWaitInSession(DeviceOptimizationExe(), $"validshortcut \"{workingFile}\"", (uint)SessionId, true);
            if (exitCode == 0 && File.Exists(workingFile))
            {
                var validShortcutsPath = File.ReadAllLines(workingFile, Encoding.UTF8);
                var validShortcutsInCurrentSession = new List<IFSItem>();
                foreach (var shortcut in invalidShortcutInCurrentSession)
                {
                    // Only shortcuts whose full path appears in the file written back by the
                    // helper are kept; if the helper fails or the file is gone, the first-pass
                    // list stands.
                    if (validShortcutsPath.Contains(shortcut.FullName))
                    {
                        validShortcutsInCurrentSession.Add(shortcut);
                    }
                }
                invalidShortcutInCurrentSession = validShortcutsInCurrentSession;
            }

            // The work file is removed whether or not the helper succeeded.
            if (File.Exists(workingFile))
            {
                File.Delete(workingFile);
            }

            Log.Verbose(LogModule.Optimexe, "Found " + invalidShortcutInCurrentSession.Count + " invalid shortcuts from total " + shortcutItems.Count);
            return invalidShortcutInCurrentSession;

        }



        /// <summary>
        /// get device optimization exe path
        /// </summary>
        /// <returns></returns>
        private string DeviceOptimizationExe()
        {
            // The helper executable is expected in the same folder as the running assembly.
            return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Dalrotia.SystemSpeedup.Core.DeviceOptimization.exe");
        }


    }
}
