/*
 * Keeps per-type skip rules for the cleaner and answers whether a file path, registry key or
 * database entry must be left alone. Load and Unload are counted per ExclusionType. The first Load
 * for a type reads user rules from the exclusion-list backend, and built-in rules and inclusions
 * from a definition file. Later Loads only raise the count, and the last Unload drops the lists.
 * Entries with '*' or '?' are also compiled into regex entries kept beside the plain lists. Init
 * must supply the Unity container before the first Load, because both backends are resolved from
 * it on first use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Dalrotia.SystemSpeedup.Core.Common.Interfaces;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.Utilities
{
    /// <summary>
    /// Holds file, registry and database skip rules per exclusion type, split into user and
    /// built-in lists plus inclusions that cancel built-in rules. All list changes, loads and
    /// Match happen under _listSynch.
    /// </summary>
    public class CleanerExclusions
    {
        /// <summary>
        /// Set by Init and only read when a backend is first needed.
        /// </summary>
        private IUnityContainer _container;
        private IExclusionListBackend _exclusionList;
        private IDefinitionFileLoaderBackend _definitionFileLoader;

        /// <summary>
        /// Plain rules per type, split by ExclusionSource into a User list and an Internal list.
        /// </summary>
        private readonly Dictionary<ExclusionType, ExclusionList> _exclusions = new Dictionary<ExclusionType, ExclusionList>();
        /// <summary>
        /// Compiled wildcard forms of _exclusions, rebuilt from all loaded types on each DoLoad;
        /// Unload leaves this map as it is.
        /// </summary>
        private Dictionary<ExclusionType, WildcardExclusionList> _wildcardExclusions = new Dictionary<ExclusionType, WildcardExclusionList>();
        /// <summary>
        /// Built-in entries that cancel Internal exclusions of the same type in Match; they never
        /// override User exclusions.
        /// </summary>
        private readonly Dictionary<ExclusionType, List<string>> _inclusions = new Dictionary<ExclusionType, List<string>>();
        /// <summary>
        /// Compiled wildcard forms of _inclusions, rebuilt together with _wildcardExclusions.
        /// </summary>
        private Dictionary<ExclusionType, List<RegexEntry>> _wildcardInclusions = new Dictionary<ExclusionType, List<RegexEntry>>();
        /// <summary>
        /// Number of outstanding Loads per type. A type is present only while its count is at least
        /// one, so the decrement in Unload never goes below zero.
        /// </summary>
        private readonly Dictionary<ExclusionType, uint> _numOfThreads = new Dictionary<ExclusionType, uint>();
        /// <summary>
        /// RequestAction and Match both lock on this, so Match never sees lists that DoLoad has
        /// only half built.
        /// </summary>
        private readonly object _listSynch = new object();

        /// <summary>
        /// Session of the most recent Load, shared by all types; it selects the user list and is
        /// passed to the definition loader's Expand.
        /// </summary>
        private int _sessionId;

        /// <summary>
        /// Resolves the backend once and caches it. While the type is not registered, null is
        /// returned and the field stays null, so the next call tries again.
        /// </summary>
        private IExclusionListBackend GetExclusionList()
        {
            if (_exclusionList == null)
            {
                if (_container.IsRegistered<IExclusionListBackend>())
                {
                    _exclusionList = _container.Resolve<IExclusionListBackend>();
                }
            }
            return _exclusionList;
        }

        /// <summary>
        /// Same resolve-once-and-cache pattern as GetExclusionList, for the definition file loader.
        /// </summary>
        private IDefinitionFileLoaderBackend GetDefinitionLoader()
        {
            if (_definitionFileLoader == null)
            {
                if (_container.IsRegistered<IDefinitionFileLoaderBackend>())
                {
                    _definitionFileLoader = _container.Resolve<IDefinitionFileLoaderBackend>();
                }
            }
            return _definitionFileLoader;
        }

        public void Init(ScannerService scanner)
        {
            Init(scanner.Container);
        }

        public void Init(IUnityContainer container)
        {
            _container = container;
        }

        /// <summary>
        /// The session is stored before the lock is taken. Any failure is logged and swallowed, so
        /// the caller cannot tell a failed Load from a good one.
        /// </summary>
        public void Load(ExclusionType exclusionType, int sessionId)
        {
            _sessionId = sessionId;
            try
            {
                RequestAction(exclusionType, ExclusionListAction.Load);
            }
            catch (Exception e)
            {
                Log.Error(LogModule.CSU_FILETRACEHOOK, String.Format("Unable to load exclusions for {0}: {1}", exclusionType, e.Message));
            }
        }

        /// <summary>
        /// Errors are logged and swallowed as in Load; unloading a type that is not loaded does
        /// nothing.
        /// </summary>
        public void Unload(ExclusionType exclusionType)
        {
            try
            {
                RequestAction(exclusionType, ExclusionListAction.Unload);
            }
            catch (Exception e)
            {
                Log.Error(LogModule.CSU_FILETRACEHOOK, String.Format("Unable to unload exclusions for {0}: {1}", exclusionType, e.Message));
            }
        }

        private void RequestAction(ExclusionType exclusionType, ExclusionListAction action)
        {
            lock (_listSynch)
            {
                switch (action)
                {
                    case ExclusionListAction.Load:
                        // A type that is already loaded only gets its count raised and its lists
                        // are not read again. Changed rules take effect only after the count falls
                        // to zero and a new Load runs.
                        if (_numOfThreads.ContainsKey(exclusionType))
                        {
                            _numOfThreads[exclusionType]++;
                        }
                        else
                        {
                            _numOfThreads.Add(exclusionType, 1);

                            // The keys must exist before DoLoad, because it refuses to fill a type
                            // that has no key.
                            if (!_exclusions.ContainsKey(exclusionType))
                            {
                                _exclusions.Add(exclusionType, null);
                            }

                            if (!_inclusions.ContainsKey(exclusionType))
                            {
                                _inclusions.Add(exclusionType, null);
                            }

                            try
                            {
                                DoLoad(exclusionType);
                            }
                            catch (Exception)
                            {
                                // A load that failed before the user rules were read is undone, so
                                // a later Load retries it; rules read before that stay.
                                if (_inclusions[exclusionType] == null)
                                {
                                    _numOfThreads.Remove(exclusionType);
                                    _exclusions.Remove(exclusionType);
                                    _inclusions.Remove(exclusionType);
                                }
                                throw;
                            }
                        }
                        break;

                    case ExclusionListAction.Unload:
                        // Example: two Loads and then two Unloads give counts 1, 2, 1, 0; only the
                        // last Unload clears and removes the lists.
                        if (_numOfThreads.ContainsKey(exclusionType))
                        {
                            _numOfThreads[exclusionType]--;
                            if (_numOfThreads[exclusionType] == 0)
                            {
                                DoUnload(exclusionType);
                                _numOfThreads.Remove(exclusionType);

                                if (_exclusions.ContainsKey(exclusionType))
                                {
                                    _exclusions.Remove(exclusionType);
                                }

                                if (_inclusions.ContainsKey(exclusionType))
                                {
                                    _inclusions.Remove(exclusionType);
                                }
                            }
                        }
                        break;

                    // Load and Unload are the only actions this class passes in.
                    default:
                        throw new ArgumentOutOfRangeException("action", action, null);
                }
            }
        }

        /// <summary>
        /// Returns the backend's list for the current session. For Filesystem it also appends, for
        /// each non-blank entry, the same path with its directory converted to the short name form,
        /// so both spellings match. An entry whose short form cannot be built is skipped silently.
        /// </summary>
        private List<string> LoadUserExclusions(ExclusionType exclusionType)
        {
            List<string> exclusions = GetExclusionList().Get(exclusionType, _sessionId).List;

            if (exclusionType == ExclusionType.Filesystem)
            {
                var shortPathExclusions = new List<string>();
                foreach (var exclusion in exclusions)
                {
                    if (!string.IsNullOrWhiteSpace(exclusion))
                    {
                        try
                        {
                            shortPathExclusions.Add(System.IO.Path.Combine(ServiceHelper.GetShortPathName(Dalrotia.SystemSpeedup.Core.Common.Library.FileUtils.GetDirectoryName(exclusion)), Dalrotia.SystemSpeedup.Core.Common.Library.FileUtils.GetFileName(exclusion)));
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                exclusions.AddRange(shortPathExclusions);
            }

            return exclusions;
        }

        /// <summary>
        /// Rebuilds both lists for the type from scratch: user rules first, then the built-in
        /// exclusions and inclusions from the definition file. If the file does not load, the type
        /// keeps only its user rules and an empty inclusion list.
        /// </summary>
        private void DoLoad(ExclusionType exclusionType)
        {
            if (!_exclusions.ContainsKey(exclusionType))
            {
                Log.Error(LogModule.CSU_FILETRACEHOOK, "Cannot load to none existing exclusion");
                return;
            }

            if (!_inclusions.ContainsKey(exclusionType))
            {
                Log.Error(LogModule.CSU_FILETRACEHOOK, "Cannot load to none existing inclusion");
                return;
            }

            // Both sources get an empty list up front, so PrepRegex and CheckMatch can index
            // either source even when nothing is added to it.
            _exclusions[exclusionType] = new ExclusionList
                                          {
                                              {ExclusionSource.Internal, new List<string>()},
                                              {ExclusionSource.User, new List<string>()}
                                          };

            _exclusions[exclusionType][ExclusionSource.User].AddRange(LoadUserExclusions(exclusionType));

            // A non-null inclusion list from here on is what makes RequestAction keep the type
            // loaded if a later step throws.
            _inclusions[exclusionType] = new List<string>();

            IDefinitionFileLoaderBackend loader = GetDefinitionLoader();
            string temp = "";
            // The loader fills temp with the file text. When Load returns false, only the wildcard
            // rebuild at the end of this method runs.
            if (loader.Load(ref temp, "sdf\\exclusions.sdf", String.Empty))
            {
                loader.Expand(ref temp, _sessionId);
                var exclusions = new List<string>();
                var inclusions = new List<string>();
                // Carriage returns are removed first, so CRLF and LF files split the same way and
                // no entry ends in '\r'.
                var lines = new List<string>(temp.Replace("\r", "").Split('\n'));
                if (lines.Count > 0)
                {
                    foreach (string line in lines)
                    {
                        if (!string.IsNullOrWhiteSpace(line))
                        {
                            // A line belongs to this type when the name from its second character
                            // to the '=' is one of the type's names, e.g. "+Filesystem=..." for File. A
                            // leading '-' marks an inclusion; any other first character marks an
                            // exclusion. The entry is everything after the first '='. Lines
                            // shorter than 12 characters make Substring throw, which aborts the
                            // whole load and is logged by Load.
                            if (Enum.TryParse(line.Substring(1, 11).Split('=')[0], true, out ExclusionType type) && type == exclusionType)
                            {
                                // IndexOf finds the first '=', so an entry may itself contain '=';
                                // for example "a=b" after the name stays "a=b".
                                string entry = line.Substring(line.IndexOf("=", StringComparison.OrdinalIgnoreCase) + 1);
                                if (line[0] != '-')
                                {
                                    exclusions.Add(entry);
                                }
                                else
                                {
                                    inclusions.Add(entry);
                                }
                            }
                        }
                    }
                }

                _exclusions[exclusionType][ExclusionSource.Internal].AddRange(exclusions);

                _inclusions[exclusionType].AddRange(inclusions);
            }

            // Both wildcard maps are rebuilt from every loaded type, not just this one, and each
            // replaces the previous map whole.
            _wildcardExclusions = PrepRegex(_exclusions);
            _wildcardInclusions = PrepRegex(_inclusions);
        }

        /// <summary>
        /// Cuts the expression at its first '*', then cuts what is left at its first '?', giving
        /// the literal prefix that any match must begin with. Example: "C:\Temp\a?b*.log" becomes
        /// "C:\Temp\a?b" and then "C:\Temp\a".
        /// </summary>
        private static String GetStaticPartOfWildcardExpression(String expression)
        {
            var result = expression;
            var pos = result.IndexOf('*');
            if(pos >= 0)
            {
                result = result.Substring(0, pos);
            }
            pos = result.IndexOf('?');
            if (pos >= 0)
            {
                result = result.Substring(0, pos);
            }
            return result;
        }

        /// <summary>
        /// Returns null for an entry without '*' or '?', so such entries are matched only through
        /// the plain lists. Regex.Escape turns '*' and '?' into "\*" and "\?", and the Replace
        /// calls then map them to ".+?" (one or more characters, lazy) and "." (exactly one). The
        /// pattern has no anchors, so IsMatch finds it anywhere in the value; MatchValueInLists
        /// adds the StartsWith test on the static part.
        /// </summary>
        private static RegexEntry CreateRegExEntry(String exclusion)
        {
            if(!exclusion.Contains('*') && !exclusion.Contains('?'))
            {
                return null;
            }

            String staticPart = GetStaticPartOfWildcardExpression(exclusion);
            String pattern = Regex.Escape(exclusion).Replace("\\*", ".+?").Replace("\\?", ".");

            //fix for rule "file*": '*' should take all file names 
            if (pattern.EndsWith(".+?"))
            {
                // Example: "file*" escapes to "file\*", becomes "file.+?" and ends as "file.*",
                // which also matches "file" with nothing after it.
                pattern = pattern.Remove(pattern.Length - 3, 3);
                pattern += ".*";
            }

            // Regex stays null for a blank pattern, and MatchValueInLists then treats that entry
            // as never matching.
            var result = new RegexEntry
                         {
                             StaticPart = staticPart,
                             Regex = String.IsNullOrWhiteSpace(pattern) ? null :
                                        new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)
                         };

            return result;
        }

        /// <summary>
        /// Compiles the wildcard entries of each inclusion list and drops the plain ones; a type
        /// without wildcards maps to an empty list.
        /// </summary>
        private static Dictionary<ExclusionType, List<RegexEntry>> PrepRegex(Dictionary<ExclusionType, List<String>> list)
        {
            var result = new Dictionary<ExclusionType, List<RegexEntry>>();

            foreach (var collection in list)
            {
                result[collection.Key] = new List<RegexEntry>();

                foreach (var exclusion in collection.Value)
                {
                    var entry = CreateRegExEntry(exclusion);
                    if (entry != null)
                    {
                        result[collection.Key].Add(entry);
                    }
                }
            }

            return result;
        }


        /// <summary>
        /// Same as the inclusion overload but keeps the User/Internal split, giving each source its
        /// own list even when that list is empty.
        /// </summary>
        private static Dictionary<ExclusionType, WildcardExclusionList> PrepRegex(Dictionary<ExclusionType, ExclusionList> list)
        {
            var result = new Dictionary<ExclusionType, WildcardExclusionList>();

            foreach (var collection in list)
            {
                result[collection.Key] = new WildcardExclusionList();

                foreach (var sourceKeyValuePair in collection.Value)
                {
                    var exclusions = collection.Value[sourceKeyValuePair.Key];
                    var subresult = new List<RegexEntry>();

                    foreach (var exclusion in exclusions)
                    {
                        var entry = CreateRegExEntry(exclusion);
                        if (entry != null)
                        {
                            subresult.Add(entry);
                        }
                    }
                    result[collection.Key].Add(sourceKeyValuePair.Key, subresult);
                }
            }

            return result;
        }

        /// <summary>
        /// A plain entry matches when it equals the value under ordinal, case-insensitive
        /// comparison. A wildcard entry matches when the value starts with its static part and its
        /// regex matches. A null list is skipped, and each hit is logged at info level.
        /// </summary>
        private static bool MatchValueInLists(String value, List<String> staticList, List<RegexEntry> wildcardList )
        {
            //compare exclusions in plain text 
            if (staticList != null)
            {
                var found = staticList.FirstOrDefault(item => item.Equals(value, StringComparison.OrdinalIgnoreCase));
                if (found != null)
                {
                    Log.Info(LogModule.CSU_FILETRACEHOOK, "Excluded item: " + value, false);
                    return true;
                }
            }

            //compare wildcard exclusions
            if (wildcardList != null)
            {
                var found = wildcardList.Any(entry =>
                                                        value.StartsWith(entry.StaticPart, StringComparison.OrdinalIgnoreCase)
                                                        // RegEx may be null, if the wildcard expression could not be created
                                                        ? entry.Regex != null && entry.Regex.IsMatch(value)
                                                        : false);
                if (found)
                {
                    Log.Info(LogModule.CSU_FILETRACEHOOK, "Excluded: " + value, false);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Inclusion lookup over the type's whole list, with no split by source.
        /// </summary>
        private static bool CheckMatch(ExclusionType exclusionType, String value, Dictionary<ExclusionType, List<String>> staticList, Dictionary<ExclusionType, List<RegexEntry>> wildcardList)
        {
            return MatchValueInLists(value, staticList.ContainsKey(exclusionType) ? staticList[exclusionType] : null,
                wildcardList.ContainsKey(exclusionType) ? wildcardList[exclusionType] : null);
        }

        /// <summary>
        /// Picks one source's lists from both maps; a type missing from a map contributes null for
        /// that half.
        /// </summary>
        private static bool CheckMatch(ExclusionSource source, ExclusionType exclusionType, String value, Dictionary<ExclusionType, ExclusionList> staticList, Dictionary<ExclusionType, WildcardExclusionList> wildcardList)
        {
            return MatchValueInLists(value, staticList.ContainsKey(exclusionType) ? staticList[exclusionType][source] : null,
                wildcardList.ContainsKey(exclusionType) ? wildcardList[exclusionType][source] : null);
        }

        /// <summary>
        /// The order decides the result: a User exclusion always wins, then an inclusion cancels a
        /// built-in exclusion, and only then are the Internal exclusions checked. Example: with
        /// built-in "C:\Temp\*" and inclusion "C:\Temp\keep.txt", the value "C:\Temp\keep.txt"
        /// returns false unless the user excluded it too.
        /// </summary>
        public bool Match(ExclusionType exclusionType, String value)
        {
            lock (_listSynch)
            {
                //First check if the value is in user exclusion list
                if (CheckMatch(ExclusionSource.User, exclusionType, value, _exclusions, _wildcardExclusions))
                {
                    return true;
                }

                //Then check if the exclusion is in inclusions
                if (CheckMatch(exclusionType, value, _inclusions, _wildcardInclusions))
                {
                    return false;
                }

                //Then check if the exclusion is in exclusions by internal
                return CheckMatch(ExclusionSource.Internal, exclusionType, value, _exclusions, _wildcardExclusions);
            }
        }

        /// <summary>
        /// Empties both lists and sets them to null; RequestAction removes the keys right after
        /// this. If either list is already gone, the method logs and returns without touching the
        /// other one.
        /// </summary>
        private void DoUnload(ExclusionType exclusionType)
        {
            if (!_exclusions.ContainsKey(exclusionType) || _exclusions[exclusionType] == null)
            {
                Log.Error(LogModule.CSU_FILETRACEHOOK, "Trying to unload an already unloaded exclusion");
                return;
            }

            if (!_inclusions.ContainsKey(exclusionType) || _inclusions[exclusionType] == null)
            {
                Log.Error(LogModule.CSU_FILETRACEHOOK, "Trying to unload an already unloaded inclusion");
                return;
            }

            _exclusions[exclusionType].Clear();
            _exclusions[exclusionType] = null;
            _inclusions[exclusionType].Clear();
            _inclusions[exclusionType] = null;
        }
    }
}
