/*
 * Loads a session's boot-optimizer exclusion strings from the exclusion backend, parses each into
 * an entry, and tests scanned boot items against them. Init must run before Load, and Load before
 * Match, because Match locks the list that Load creates. An item matches when its scanned kind,
 * folded onto the group kinds, equals the kind of an entry's group and its title equals the
 * entry's title, ignoring case.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Database;
using Dalrotia.Optimizer.Core.Host.Database;
using Dalrotia.Optimizer.Core.Host.Database.Scan.MetaData;
using Dalrotia.Optimizer.Core.Services.Interface;
using Microsoft.Practices.Unity;

#endregion

namespace Dalrotia.Optimizer.Core.Host.Services.Utilities
{
    /// <summary>
    /// One exclusion parsed from a semicolon-separated "group;title;location[;item]" string; the
    /// defaults stand for a missing or short string.
    /// </summary>
    public class BootOptimizerExclusionEntry
    {
        #region Public properties

        public int GroupId { get; set; }
        public string Title { get; set; }
        public string Location { get; set; }
        public string Item { get; set; }
        public int Version { get; set; }

        #endregion

        public BootOptimizerExclusionEntry()
        {
            GroupId = -1;
            Title = string.Empty;
            Location = string.Empty;
            Item = string.Empty;

            Version = 1;
        }

        public BootOptimizerExclusionEntry(string data)
            : this()
        {
            Load(data);
        }

        public void Load(string data)
        {
            if (!string.IsNullOrWhiteSpace(data))
            {
                var parameters = data.Split(';');
                // Fewer than three fields leave every default in place; a first field that is not
                // numeric makes Convert.ToInt32 throw. Example: "2;Foo;Bar" gives GroupId 2, Title
                // "foo", Location "bar" and Version 1, while "2;Foo;Bar;Baz" also sets Version 2
                // and Item "baz".
                if (parameters.Count() >= 3)
                {
                    GroupId = Convert.ToInt32(parameters[0]);
                    // Lowercased here because MatchValue lowercases only the scanned side before
                    // comparing.
                    Title = parameters[1].ToLowerInvariant();
                    Location = parameters[2].ToLowerInvariant();

                    if (parameters.Count() >= 4)
                    {
                        //version = 2 added this extra parameter "Item"
                        Version = 2;
                        Item = parameters[3].ToLowerInvariant();
                    }
                }
            }
        }
    }

    public class BootOptimizerExclusions
    {
        #region Private members

        private List<BootOptimizerExclusionEntry> _exclusions;
        private IExclusionListBackend _exclusionList;

        #endregion

        #region Init, unload

        public void Init(IUnityContainer container)
        {
            _exclusionList = container.Resolve<IExclusionListBackend>();
        }

        #endregion

        #region Public methods

        /// <summary>
        /// A null scanned value is compared as empty; value2 must already be lowercase for the
        /// comparison to ignore case.
        /// </summary>
        private bool MatchValue(string value1, string value2)
        {
            if (value1 == null)
            {
                value1 = string.Empty;
            }
            return value1.ToLowerInvariant().Equals(value2);
        }

        /// <summary>
        /// Generic, and any group id without a case, map to Unknown.
        /// </summary>
        private BootStoreItemKind GroupIdToKind(int groupId)
        {
            switch (groupId)
            {
                case (int)BootOptimizerGroup.RunKey:
                    return BootStoreItemKind.RunKey;

                case (int)BootOptimizerGroup.StartupFolder:
                    return BootStoreItemKind.File;

                case (int)BootOptimizerGroup.Generic:
                    return BootStoreItemKind.Unknown;

                case (int)BootOptimizerGroup.Service:
                    return BootStoreItemKind.Service;

                case (int)BootOptimizerGroup.MsConfigTask:
                case (int)BootOptimizerGroup.AutorunsTask:
                    return BootStoreItemKind.AutorunsTask;
            }

            return BootStoreItemKind.Unknown;
        }

        /// <summary>
        /// The scan's kinds (StartupItemBase) as the group kinds above: Run values of either hive are RunKey,
        /// per-user startup files are File.
        /// </summary>
        private static BootStoreItemKind ScannedKind(BootStoreItemKind kind) =>
            kind == BootStoreItemKind.Registry || kind == BootStoreItemKind.RegistryPerUser ? BootStoreItemKind.RunKey
            : kind == BootStoreItemKind.FilePerUser ? BootStoreItemKind.File : kind;

        public void Load(int sessionId)
        {
            // Each Load discards the previous list and builds a new one, so calling it again
            // replaces the session's exclusions.
            Unload();
            var exclusions = _exclusionList.Get(ExclusionType.BootOptimizer, sessionId);

            _exclusions = new List<BootOptimizerExclusionEntry>();
            lock (_exclusions)
            {
                foreach (var exclusion in exclusions)
                {
                    _exclusions.Add(new BootOptimizerExclusionEntry(exclusion));
                }
            }
        }

        public void Unload()
        {
            if (_exclusions != null)
            {
                lock (_exclusions)
                {
                    _exclusions.Clear();
                }
            }

            // After Unload the list is null, so Count reports 0, while Match needs another Load
            // first.
            _exclusions = null;
        }

        public bool Match(BootStoreItem item)
        {
            lock (_exclusions)
            {
                if (_exclusions.Any())
                {
                    foreach (var exclusion in _exclusions)
                    {
                        // Both versions compare only kind and title, so Location and Item play no
                        // part in matching; an entry with any other version never matches.
                        switch (exclusion.Version)
                        {
                            case 1:
                                // Example: a scanned RegistryPerUser item folds to RunKey and so
                                // matches an entry whose group is RunKey.
                                if (ScannedKind(item.Kind) == GroupIdToKind(exclusion.GroupId))
                                {
                                    // Assumes every item whose kind matched is a
                                    // BootStoreSimpleItem.
                                    if (MatchValue(((BootStoreSimpleItem)item).Title, exclusion.Title))
                                    {
                                        return true;
                                    }
                                }
                                break;
                            case 2:
                                if (ScannedKind(item.Kind) == GroupIdToKind(exclusion.GroupId))
                                {
                                    if (MatchValue(((BootStoreSimpleItem)item).Title, exclusion.Title))
                                    {
                                        return true;
                                    }
                                }
                                break;
                        }
                    }
                }
                // Also reached when the list is empty or no entry matched.
                return false;
            }
        }

        public int Count
        {
            get
            {
                if (_exclusions == null)
                {
                    return 0;
                }

                lock (_exclusions)
                {
                    return _exclusions.Count();
                }
            }
        }
        #endregion
    }
}
