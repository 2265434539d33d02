using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.RegularExpressions;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.PrivacyPal.Core.BackendInterfaces;
using Microsoft.Practices.Unity;

namespace Dalrotia.PrivacyPal.Core.DigitalTraces
{
    /// <summary>
    /// Exclusions from the sdf definition file, grouped by type. Exact entries are matched first,
    /// then wildcard entries. Load and Unload are reference counted per type.
    /// </summary>
    public class StaticExclusions
    {
        private class RegexEntry
        {
            public Regex regex;
            public String staticPart;
        }

        private IUnityContainer _container;

        private IDefinitionFileLoaderBackend _definitionFileLoader;

        private int _sessionId;

        /// <summary>
        /// Resolved lazily and cached. It stays null if nothing is registered, in which case DoLoad
        /// fails with an exception that Load catches and logs.
        /// </summary>
        private IDefinitionFileLoaderBackend GetDefinitionLoader()
        {
            if ((_definitionFileLoader == null) && (_container.IsRegistered<IDefinitionFileLoaderBackend>()))
            {
                _definitionFileLoader = _container.Resolve<IDefinitionFileLoaderBackend>();
            }
            return _definitionFileLoader;
        }

        private readonly Dictionary<ExclusionType, List<String>> _exclusions = new Dictionary<ExclusionType, List<string>>();
        // separate store for wildcards, extracted at loading time,
        // saves value the parsing time for every checked directory
        private Dictionary<ExclusionType, List<RegexEntry>> _wildcardExclusions = new Dictionary<ExclusionType,List<RegexEntry>>(); 
    
    
        // synchronization object
        private readonly Object _exclusionsSynch = new Object();

        // Stores how many instances from the same ExclusionType are still running, so we call Load just once
        // and Unload only if we are the last one
        private readonly Dictionary<ExclusionType, UInt32> _numOfThreads = new Dictionary<ExclusionType, UInt32>();
       

        // The constructor
        public StaticExclusions(IUnityContainer container)
        {
            _container = container;
        }

        // Loads the exclusions of a not already loaded type
        public void Load(ExclusionType exclusionType, Int32 sessionId)
        {
            _sessionId = sessionId;
            try
            {
                RequestAction(exclusionType, ExclusionListAction.Load);
            }
            catch (Exception e)
            {
                Log.Error(LogModule.Common, String.Format("Unable to load exclusions for {0}: {1}", exclusionType, e.Message));
            }

        }
       
        // Unloads the exclusions of a loaded type
        public void Unload(ExclusionType exclusionType)
        {
            try
            {
                RequestAction(exclusionType, ExclusionListAction.Unload);
            }
            catch (Exception e)
            {
                Log.Error(LogModule.Common, String.Format("Unable to unload exclusions for {0}: {1}",exclusionType, e.Message));
            }
        }

        // sets the action to load/unload to call the do load/unload methods
        private void RequestAction(ExclusionType exclusionType, ExclusionListAction action)
        {
            // Loads, unloads and Match are serialized through this lock.
            lock (_exclusionsSynch)
            {
                switch (action)
                {
                    case ExclusionListAction.Load:
                        // Only the first Load per type reads the file; later ones only increase
                        // the count, so an equal number of Unload calls is needed before the data
                        // is freed.
                        if (!_numOfThreads.ContainsKey(exclusionType)) // the first time is special
                        {
                            _numOfThreads.Add(exclusionType, 1);

                            if (!_exclusions.ContainsKey(exclusionType))
                                // the key wasn't in the dictionary because of a previous unload
                                _exclusions.Add(exclusionType, null);

                            DoLoad(exclusionType);
                        }
                        else // repeated loads are just counted
                        {
                            _numOfThreads[exclusionType]++;
                        }
                        break;
                    case ExclusionListAction.Unload:
                        // An Unload without a matching Load is ignored, so the count can never go
                        // below zero.
                        if (_numOfThreads.ContainsKey(exclusionType)) // first time is special, again
                        {
                            _numOfThreads[exclusionType]--;
                            if (_numOfThreads[exclusionType] == 0) // only when it reaches 0 it's actually unloaded
                            {
                                DoUnload(exclusionType);
                                _numOfThreads.Remove(exclusionType);
                                if (_exclusions.ContainsKey(exclusionType))
                                    _exclusions.Remove(exclusionType);
                            }
                        } // no need to warning message if a remove was called with an uploaded item: this means at the same time the num_of_threads was already 0
                        break;
                }
            }
        }

        // gets the exclusions using the definition loader
        // separates them by type manually
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Normal complexity")]
        private void DoLoad(ExclusionType exclusionType)
        {
            if (!_exclusions.ContainsKey(exclusionType))
            {
                Log.Error(LogModule.Common, "Cannot load to none existing exclusion " + exclusionType);
                return;
            }

            _exclusions[exclusionType] = new List<string>();

            IDefinitionFileLoaderBackend loader = GetDefinitionLoader();
            // An empty string is passed in as the initial buffer, together with an empty default.
            string sData = "";

            // The value was already filled with the default definition
            if (loader.Load(ref sData, "sdf\\exclusions.sdf", ""))
            {
                loader.Expand(ref sData, _sessionId);

                // Lines look like "Type=value". Only lines whose start matches the type name,
                // ignoring case, are kept, and the text after the first '=' becomes the value. A
                // line with no '=' is kept whole, since IndexOf returns -1 and +1 gives 0.
                List<string> res = new List<string>(sData.Replace("\r", "").Split('\n'));
                if (res.Count > 0)
                {
                    // Goes backwards so that RemoveAt does not shift the entries still to be
                    // visited.
                    for (int i = res.Count - 1; i >= 0; i--)
                    {
                        if (!res[i].StartsWith(exclusionType.ToString(), StringComparison.OrdinalIgnoreCase))
                        {
                            res.RemoveAt(i);
                            continue;
                        }

                        res[i] = res[i].Substring(res[i].IndexOf("=", StringComparison.OrdinalIgnoreCase) + 1);
                    }
                }
                _exclusions[exclusionType].AddRange(res);
            }
            // Rebuilds the wildcard entries for every loaded type, not just this one.
            prepRegex();
        }

        /// <summary>
        /// Returns the text before the first '*' or '?'. Example: "c:\a?b*c" gives "c:\a".
        /// </summary>
        private static string GetStaticPartOfWildcardExpression(String expression)
        {
            string subexpression = expression;

            // cut off the first encountered wildcard and everything after
            int index = subexpression.IndexOf('*');
            if (index >= 0)
            {
                subexpression = subexpression.Substring(0, index);
            }

            index = subexpression.IndexOf('?');
            if (index >= 0)
            {
                subexpression = subexpression.Substring(0, index);
            }

            return subexpression;
        }

        // prepares the exclusions for a case insensitive wildcard check
        private void prepRegex()
        {
            // Replaced with a new dictionary instead of being edited in place.
            _wildcardExclusions = new Dictionary<ExclusionType, List<RegexEntry>>();

            foreach (var category in _exclusions)
            {
                _wildcardExclusions[category.Key] = new List<RegexEntry>();

                // A type that has been unloaded keeps a null list here, so its key must already be
                // removed from _exclusions before this loop runs.
                foreach (var exclusion in category.Value)
                {
                    if (exclusion.Contains('*') || exclusion.Contains('?'))
                    {
                        // split expressions, based on wildcards
                        //  d:\tools*user\exec --> " d:\tools ", " user\exec "

                        string firstPart = GetStaticPartOfWildcardExpression(exclusion);

                        // transform expression to regex
                        string regexExp = Regex.Escape(exclusion).Replace("\\*", ".+?").Replace("\\?", ".");

                        // we'll need a subfolder, after the wildcarded folder
                        if (regexExp.EndsWith(".+?"))
                        {
                            // turns wildcards at then end into a "anysubfolder immideatlly" with *
                            regexExp = regexExp.Remove(regexExp.Length - 3, 3);
                            // Example: "c:\tmp\*" becomes "c:\\tmp\\.*", so the folder itself also
                            // matches. The pattern is not anchored, so it can match anywhere in
                            // the value.
                            regexExp += ".*";
                        }

                        RegexEntry entry = new RegexEntry
                        {
                            staticPart = firstPart,
                            regex = String.IsNullOrWhiteSpace(regexExp)
                                ? null
                                : new Regex(regexExp, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)
                        };
                        _wildcardExclusions[category.Key].Add(entry);
                    }
                }
            }
        }

        /// <summary>
        /// The cheap StartsWith check on the static part filters entries out before the regex is
        /// run.
        /// </summary>
        public bool Match(ExclusionType exclusionType, String value)
        {
            lock (_exclusionsSynch)
            {
                // exact matching
                if (_exclusions.ContainsKey(exclusionType) && _exclusions[exclusionType].FirstOrDefault(item => item.Equals(value, StringComparison.OrdinalIgnoreCase)) != null)
                {
                    Log.Info(LogModule.Common, "Excluded (exact): " + value);
                    return true;
                }

                // wildcard matching, static part first, then regex
                if (_wildcardExclusions.ContainsKey(exclusionType) && 
                    _wildcardExclusions[exclusionType].Any(
                        entry => value.StartsWith(entry.staticPart, StringComparison.OrdinalIgnoreCase) &&
                            entry.regex != null && entry.regex.IsMatch(value)))
                {
                    Log.Info(LogModule.Common, "Excluded (wildcard): " + value);
                    return true;
                }

                return false;
            }
        }

        // frees the memory
        private void DoUnload(ExclusionType exclusionType)
        {
            // Only the list is cleared here; removing the key is left to RequestAction.
            if (!_exclusions.ContainsKey(exclusionType) || _exclusions[exclusionType] == null)
            {
                Log.Error(LogModule.Common, "Trying to unload an alredy unloaded exclusion");
                return;
            }
            _exclusions[exclusionType].Clear();
            _exclusions[exclusionType] = null;

        }
    }
}
