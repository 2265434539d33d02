/*
 * Keeps reference-counted exclusion lists per type and answers whether a given string is excluded.
 * Init supplies the Unity container, from which the exclusion list backend and the definition file
 * loader are resolved lazily on first use. The first Load of a type fills its list from the
 * backend, adds short-path copies for File entries and appends matching lines from a definition
 * file, then rebuilds the wildcard regexes for every loaded type. Later Loads only raise the
 * count, and the Unload that brings the count to zero clears the list. Match, Load and Unload all
 * take the same lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Common.Tools;
using System.IO;
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.Core.Host.Services.Utilities
{
    public class CleanerExclusions
    {
        /// <summary>
        /// Exact entries per type. A value is null between the placeholder added in RequestAction
        /// and the fill in DoLoad, and again after DoUnload.
        /// </summary>
        private readonly Dictionary<ExclusionType, List<string>> _exclusions = new Dictionary<ExclusionType, List<string>>();

        /// <summary>
        /// Replaced as a whole by prepRegex; holds only the entries that contain * or ?, and each
        /// of these also stays in _exclusions for the exact check.
        /// </summary>
        private Dictionary<ExclusionType, List<RegexEntry>> _wildcardExclusions = new Dictionary<ExclusionType, List<RegexEntry>>();


        /// <summary>
        /// Pairs a compiled pattern with its literal prefix, which Match tests with StartsWith
        /// before running the regex.
        /// </summary>
        private class RegexEntry
        {
            public Regex regex;
            public string staticPart;
        }

        /// <summary>
        /// Number of outstanding Loads per type; the key exists only while at least one Load has no
        /// matching Unload.
        /// </summary>
        private readonly Dictionary<ExclusionType, uint> _numOfThreads = new Dictionary<ExclusionType, uint>();
        private readonly object _exclusionsSynch = new object();
        private IUnityContainer _container;
        private IExclusionListBackend _exclusionList;
        private IDefinitionFileLoaderBackend _definitionFileLoader;
        /// <summary>
        /// Set by every Load call but read only by DoLoad, which runs only on the first Load of a
        /// type, so later session ids do not change a list already loaded.
        /// </summary>
        private int _sessionId;

        /// <summary>
        /// Resolves once and caches the result; while nothing is registered it returns null and
        /// tries again on the next call.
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

        /// <summary>
        /// Must run before any Load, because both lazy getters read _container.
        /// </summary>
        public void Init(IUnityContainer container)
        {
            _container = container;
        }

        /// <summary>
        /// Errors are logged here rather than passed back to the caller.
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
                Log.Error(LogModule.ExclusionService, string.Format("Unable to load exclusions for {0}: {1}", exclusionType, e.Message));
            }
        }

        public void Unload(ExclusionType exclusionType)
        {
            try
            {
                RequestAction(exclusionType, ExclusionListAction.Unload);
            }
            catch (Exception e)
            {
                Log.Error(LogModule.ExclusionService, string.Format("Unable to unload exclusions for {0}: {1}", exclusionType, e.Message));
            }

        }

        /// <summary>
        /// Counts Loads and Unloads per type under the lock, so concurrent callers share one loaded
        /// list. Example: Load, Load, Unload leaves a count of 1 with the list still loaded; the
        /// next Unload drops the count to 0 and clears the list.
        /// </summary>
        private void RequestAction(ExclusionType exclusionType, ExclusionListAction action)
        {
            try
            {
                // Acquire lock or wait until other thread releases it
                Monitor.Enter(_exclusionsSynch);
                if (action == ExclusionListAction.Load)
                {
                    if (_numOfThreads.ContainsKey(exclusionType))
                    {
                        // Already loaded: only the count rises, and the list is not read again.
                        ++_numOfThreads[exclusionType];
                    }
                    else
                    {
                        _numOfThreads.Add(exclusionType, 1);
                        if (!_exclusions.ContainsKey(exclusionType))
                        {
                            // The null placeholder lets DoLoad pass its ContainsKey check.
                            _exclusions.Add(exclusionType, null);
                        }
                        try
                        {
                            DoLoad(exclusionType);
                        }
                        catch (Exception)
                        {
                            // A load that failed before the list was read is undone, so a later
                            // Load retries it; a list read before the definition file failed stays.
                            if (_exclusions[exclusionType] == null)
                            {
                                _numOfThreads.Remove(exclusionType);
                                _exclusions.Remove(exclusionType);
                            }
                            throw;
                        }
                    }
                }
                else
                {
                    // An Unload with no matching Load is ignored.
                    if (_numOfThreads.ContainsKey(exclusionType))
                    {
                        --_numOfThreads[exclusionType];
                        if (_numOfThreads[exclusionType] == 0)
                        {
                            DoUnload(exclusionType);
                            _numOfThreads.Remove(exclusionType);
                            if (_exclusions.ContainsKey(exclusionType))
                            {
                                _exclusions.Remove(exclusionType);
                            }
                        }
                    }
                }
            }
            finally
            {
                Monitor.Exit(_exclusionsSynch);
            }
        }

        /// <summary>
        /// Expects the lock to be held and the key to be present. Builds the list from backend
        /// entries, then short-path copies for File, then definition-file lines, and finally
        /// rebuilds all regexes.
        /// </summary>
        private void DoLoad(ExclusionType exclusionType)
        {
            if (!_exclusions.ContainsKey(exclusionType))
            {
                Log.Error(LogModule.ExclusionService, "Cannot load to none existing exclusion");
                return;
            }

            // Replaces the null placeholder with the backend's list for this type and session; the
            // later steps append to this same list.
            _exclusions[exclusionType] = GetExclusionList().Get(exclusionType, _sessionId);
            if (exclusionType == ExclusionType.File)
            {
                // Add short path for directories to list. This is needed, when the $TEMP directory normally has the user name
                // in it, which must be replaced with a user wildcard. Like that, a directory name under $TEMP is matched exactly
                // when found by the scanner.
                var dirs = new List<string>();
                // Copies are gathered in dirs and appended after the loop, because adding to the
                // list while enumerating it would make foreach throw InvalidOperationException.
                foreach (var exclusion in _exclusions[exclusionType])
                {
                    if (string.IsNullOrWhiteSpace(exclusion))
                    {
                        continue;
                    }
                    // An entry whose directory cannot be converted keeps only its original form.
                    try
                    {
                        var dir = ServiceHelper.GetShortPathName(Path.GetDirectoryName(exclusion));
                        dirs.Add(Path.Combine(dir, Path.GetFileName(exclusion)));
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                }
                _exclusions[exclusionType].AddRange(dirs);
            }

            var dDownloader = GetDefinitionLoader();
            {
                string text = "";
                {
                    {
                        // The loader fills text by reference; when it returns false no definition
                        // entries are added, but prepRegex still runs.
                        if (dDownloader.Load(ref text, @"sdf\exclusions.sdf", ""))
                        {
                            dDownloader.Expand(ref text, _sessionId);
                            // Removing \r before splitting on \n gives one entry per line for both
                            // CRLF and LF text.
                            var result = new List<string>(text.Replace("\r", "").Split('\n'));
                            if (result.Count > 0)
                            {
                                // Walks backwards so that RemoveAt does not shift entries not yet
                                // visited.
                                for (int i = result.Count - 1; i >= 0; i--)
                                {
                                    // Keeps only lines whose part before the first = parses,
                                    // ignoring case, as this type: for File, "file=C:\x" stays,
                                    // while lines naming another type or no valid type are
                                    // dropped.
                                    if (!(Enum.TryParse(result[i].Split('=')[0], true, out ExclusionType type) && type == exclusionType))
                                    {
                                        result.RemoveAt(i);
                                    }
                                    else
                                    {
                                        // Strips the prefix up to the first =, so "File=a=b"
                                        // becomes "a=b".
                                        result[i] = result[i].Substring(result[i].IndexOf("=", StringComparison.OrdinalIgnoreCase) + 1);
                                    }
                                }
                            }
                            _exclusions[exclusionType].AddRange(result);
                        }
                        // Rebuilds the wildcard entries of every loaded type, not only this one,
                        // because prepRegex starts from an empty dictionary.
                        prepRegex();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the text before the first * or ?: "C:\Temp\*.log" gives "C:\Temp\", and "a?b*c"
        /// is cut at * to "a?b" and then at ? to "a".
        /// </summary>
        private static string GetStaticPartOfWildcardExpression(string expression)
        {
            var staticPart = expression;
            // find first delimiter
            var patternStart = staticPart.IndexOf('*');
            if (patternStart >= 0)
            {
                staticPart = staticPart.Substring(0, patternStart);
            }

            patternStart = staticPart.IndexOf('?');
            if (patternStart >= 0)
            {
                staticPart = staticPart.Substring(0, patternStart);
            }

            return staticPart;
        }

        /**
         * Prepare exclusion regexes because match won't change
         */
        private void prepRegex()
        {
            _wildcardExclusions = new Dictionary<ExclusionType, List<RegexEntry>>();
            // Every listed type has been filled by DoLoad: a load that failed before filling its
            // list removed its null placeholder.
            foreach (var exclusionEntry in _exclusions)
            {
                _wildcardExclusions[exclusionEntry.Key] = new List<RegexEntry>();
                foreach (var exclusion in exclusionEntry.Value)
                {
                    // Entries without wildcards are left to the exact comparison in Match.
                    if (exclusion.Contains('*') || exclusion.Contains('?'))
                    {
                        //separate static parts of each wildcard expression and wildcard expression
                        var staticPart = GetStaticPartOfWildcardExpression(exclusion);
                        // Regex.Escape turns * and ? into \* and \?, which become .+? (one or more
                        // characters) and . (exactly one character); other characters such as \
                        // and . stay literal.
                        var exclusionRegex = Regex.Escape(exclusion).Replace(@"\*", ".+?").Replace(@"\?", ".");
                        // don't look for too much
                        if (exclusionRegex.EndsWith(".+?"))
                        {
                            // A trailing * becomes .* so it can also match zero characters:
                            // "C:\Temp\*" yields C:\\Temp\\.* and matches "C:\Temp\" itself.
                            exclusionRegex = exclusionRegex.Remove(exclusionRegex.Length - 3, 3);
                            exclusionRegex += ".*";
                        }

                        // The pattern has no ^ or $, so IsMatch accepts a match anywhere in the
                        // value; Match pairs it with the StartsWith check on staticPart.
                        var regexEntry = new RegexEntry
                        {
                            staticPart = staticPart,
                            regex = string.IsNullOrWhiteSpace(exclusionRegex) ? null :
                                new Regex(exclusionRegex, RegexOptions.CultureInvariant | RegexOptions.IgnoreCase)
                        };
                        _wildcardExclusions[exclusionEntry.Key].Add(regexEntry);
                    }
                }
            }
        }

        /// <summary>
        /// Checks exact entries first, ignoring case, then wildcard entries whose static prefix
        /// starts the value. Example: "c:\temp\x.log" against "C:\Temp\*.log" passes the prefix
        /// "C:\Temp\" and then the regex C:\\Temp\\.+?\.log.
        /// </summary>
        public bool Match(ExclusionType exclusionType, string value)
        {
            lock (_exclusionsSynch)
            {
                if (_exclusions.ContainsKey(exclusionType))
                {
                    // Simple comparison
                    if (_exclusions[exclusionType].FirstOrDefault(item => item.Equals(value, StringComparison.OrdinalIgnoreCase)) != null)
                    {
                        Log.Info(LogModule.ExclusionService, "Excluded item: " + value);
                        return true;
                    }
                }

                if (_wildcardExclusions.ContainsKey(exclusionType))
                {
                    if (_wildcardExclusions[exclusionType].Any(entry => value.StartsWith(entry.staticPart, StringComparison.OrdinalIgnoreCase) &&
                            entry.regex != null && entry.regex.IsMatch(value)))
                    {
                        Log.Info(LogModule.ExclusionService, "Excluded: " + value);
                        return true;
                    }
                }



                return false;
            }
        }

        /// <summary>
        /// Called only when the count reaches zero; RequestAction removes the key right after it.
        /// </summary>
        private void DoUnload(ExclusionType exclusionType)
        {
            if (!_exclusions.ContainsKey(exclusionType) || _exclusions[exclusionType] == null)
            {
                Log.Error(LogModule.ExclusionService, "Trying to unload an alredy unloaded exclusion");
                return;
            }
            _exclusions[exclusionType].Clear();
            _exclusions[exclusionType] = null;
        }
    }
}
