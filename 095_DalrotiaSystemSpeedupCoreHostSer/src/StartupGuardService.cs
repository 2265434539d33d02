/*
 * Keeps the StartupGuardItems table in step with one lazily created StartupGuard object.
 * UpdateCurrentState turns changed boot-optimizer rows into StartupItem records and passes them to
 * UpdateStartupStateInDb. That method updates each row's State, matched by Name, Type and User, or
 * inserts a full row when the update fails. WriteStartupStateToDb replaces the whole table with
 * the guard's StartupList, and ReadStartupStateFromDb rebuilds that list from the table. Backend
 * and settings lookups go through the injected Unity container.
 */
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Host.Database;
using Dalrotia.SystemSpeedup.Core.Host.Library;
using Dalrotia.SystemSpeedup.Core.Host.Services.Utilities;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Database;
using Microsoft.Practices.Unity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public partial class StartupGuardService : HostPipeService, IStartupGuardService
    {
        private const string TableName = "StartupGuardItems";
        private IBootOptimizerBackend _backend;
        private StartupGuard _startupGuard;

        [Dependency]
        public IDatabaseService DatabaseService { get; set; }

        [Dependency]
        public IUnityContainer Container { get; set; }

        [Dependency]
        public IAcpService AcpService { get; set; }

        public bool Suspended { get; set; }

        /// <summary>
        /// The backend is resolved once and cached. With no registration the method returns null
        /// and checks the container again on the next call.
        /// </summary>
        private IBootOptimizerBackend GetBackend()
        {
            if (_backend == null && Container.IsRegistered<IBootOptimizerBackend>())
            {
                _backend = Container.Resolve<IBootOptimizerBackend>();
            }
            return _backend;
        }
        /// <summary>
        /// The guard is created on first use, and every method here then works on that single
        /// instance and its StartupList.
        /// </summary>
        private StartupGuard GetStartupGuard()
        {
            if (_startupGuard == null)
            {
                _startupGuard = new StartupGuard();
            }
            return _startupGuard;
        }
        private bool GuardOptimizedEntriesEnabled()
        {
            // Both conditions are needed: the BootGuard license feature, and the
            // GuardOptimizedEntries setting equal to "1". The settings service is not queried when
            // the feature is off.
            if (ServiceHelper.IsFeatureEnabled(LicenseFeature.BootGuard, Container))
            {
                return Container.Resolve<ISettingsService>().GetValue(new SettingsGetArgs { Section = SettingsSections.BootOptimizer, Key = BootOptimizerKeys.GuardOptimizedEntries, Default = Defaults.BootGuardOptimizedEntries }).Value == "1";
            }
            return false;
        }
        public void UpdateCurrentState(List<TableRowItem> changedItems, int sessionId)
        {
            StartupGuard guard = GetStartupGuard();
            // The session id stays set on the shared guard after this call returns.
            guard.SessionId = sessionId;
            List<StartupItem> changes = new List<StartupItem>();
            foreach (TableRowItem changedItem in changedItems)
            {
                // Tag supplies the state and OldState is -1 cast to StartupState. Each item starts
                // as non-Wow64 and unmanaged, with an empty user.
                StartupItem startupItem = new StartupItem
                {
                    State = (StartupState)Convert.ToInt32(changedItem[BootOptimizerItemsTableColumn.Tag]),
                    OldState = (StartupState)(-1),
                    Name = Convert.ToString(changedItem[BootOptimizerItemsTableColumn.Title]),
                    Location = Convert.ToString(changedItem[BootOptimizerItemsTableColumn.Location]),
                    Wow64 = false,
                    Managed = false,
                    User = ""
                };
                // When Name or Location is null, the log line names whichever is null and the item
                // is left out of changes.
                if (startupItem.Name == null || startupItem.Location == null)
                {
                    if (startupItem.Name != null)
                    {
                        Log.Error(LogModule.StartupMiddlewareBackend, $"Incorrect startup change: Name = {startupItem.Name}, Location = null");
                    }
                    else if (startupItem.Location != null)
                    {
                        Log.Error(LogModule.StartupMiddlewareBackend, $"Incorrect startup change: Name = null, Location = {startupItem.Location}");
                    }
                    else
                    {
                        Log.Error(LogModule.StartupMiddlewareBackend, "Incorrect startup change: Name = null, Location = null");
                    }
                    continue;
                }
                // The item is passed by ref with the Type, RegRoot and RegAttributes columns, so
                // whatever UpdateType changes on it is what goes into changes.
                guard.UpdateType(ref startupItem, Convert.ToInt32(changedItem[BootOptimizerItemsTableColumn.Type]), Convert.ToInt32(changedItem[BootOptimizerItemsTableColumn.RegRoot]), Convert.ToInt32(changedItem[BootOptimizerItemsTableColumn.RegAttributes]));
                changes.Add(startupItem);
            }
            // A list is always passed here, even an empty one, so GetChanges is not consulted. If
            // every row was skipped, the call only logs a warning.
            UpdateStartupStateInDb(changes);
        }
        private void UpdateStartupStateInDb(List<StartupItem> items = null)
        {
            // When no list is passed, the guard's own pending changes are used.
            List<StartupItem> list = items ?? GetStartupGuard().GetChanges();
            if (!list.Any())
            {
                Log.Warning(LogModule.StartupMiddlewareBackend, "Can't update Startup Guard list: no changes found");
                return;
            }
            foreach (StartupItem item in list)
            {
                Dictionary<string, string> rowData = new Dictionary<string, string>
                {
                    {
                        StartupGuardItemsTableColumn.State.ToString(),
                        ((int)item.State).ToString()
                    }
                };
                // Rows are matched on Name, TypeStr and User together; Location plays no part in
                // the match.
                System.Collections.Generic.Dictionary<string, string> rowWhere = new Dictionary<string, string>
                {
                    {
                        StartupGuardItemsTableColumn.Name.ToString(),
                        item.Name
                    },
                    {
                        StartupGuardItemsTableColumn.Type.ToString(),
                        item.TypeStr
                    },
                    {
                        StartupGuardItemsTableColumn.User.ToString(),
                        item.User
                    }
                };
                // Update changes only the State column, so Location and Managed keep the values stored
                // when the row was first inserted.
                if (DatabaseService.Update(TableName, rowData, rowWhere))
                {
                    // A successful update means no insert is made for this item.
                    continue;
                }
                System.Collections.Generic.Dictionary<string, string> dictionary = new Dictionary<string, string>
                {
                    {
                        StartupGuardItemsTableColumn.State.ToString(),
                        ((int)item.State).ToString()
                    },
                    {
                        StartupGuardItemsTableColumn.Name.ToString(),
                        item.Name
                    },
                    {
                        StartupGuardItemsTableColumn.Type.ToString(),
                        item.TypeStr
                    },
                    {
                        StartupGuardItemsTableColumn.Location.ToString(),
                        item.Location
                    },
                    {
                        StartupGuardItemsTableColumn.Managed.ToString(),
                        TableHelper.FromBool(item.Managed)
                    },
                    {
                        StartupGuardItemsTableColumn.User.ToString(),
                        item.User
                    }
                };
                // When Update returns false, the item is inserted as a full six-column row, with
                // Managed converted through TableHelper.FromBool.
                DatabaseService.Insert(TableName, dictionary);
            }
        }
        private void WriteStartupStateToDb()
        {
            // The table is cleared before the rows are built. With an empty StartupList the method
            // returns before BulkInsert, so the table stays empty.
            DatabaseService.Clear(TableName);
            List<TableRowItem> list = new List<TableRowItem>();
            foreach (KeyValuePair<string, StartupItem> startupItem in GetStartupGuard().StartupList)
            {
                TableRowItem tableRowItem = new TableRowItem();
                tableRowItem[StartupGuardItemsTableColumn.State] = (int)startupItem.Value.State;
                tableRowItem[StartupGuardItemsTableColumn.Name] = startupItem.Value.Name;
                tableRowItem[StartupGuardItemsTableColumn.Type] = startupItem.Value.TypeStr;
                tableRowItem[StartupGuardItemsTableColumn.Location] = startupItem.Value.Location;
                tableRowItem[StartupGuardItemsTableColumn.Managed] = startupItem.Value.Managed;
                tableRowItem[StartupGuardItemsTableColumn.User] = startupItem.Value.User;
                list.Add(tableRowItem);
            }
            if (list.Count <= 0)
            {
                return;
            }
            // All rows are written in one BulkInsert of each TableRowItem's Data, and the
            // temporary list is then cleared.
            DatabaseService.BulkInsert(TableName, (from scanResult in list
                                                   select scanResult.Data).ToList());
            list.Clear();
        }
        private bool ReadStartupStateFromDb()
        {
            StartupGuard startupGuard = GetStartupGuard();
            // The in-memory list is cleared first, so an empty table leaves the guard with no
            // items and the method returns false.
            startupGuard.StartupList.Clear();
            DatabaseBackendExecuteResults list = DatabaseService.Select(TableName, new Dictionary<string, string>());
            if (list.Count == 0)
            {
                Log.Info(LogModule.StartupMiddlewareBackend, "ReadStartupStateFromDb: no data", false);
                return false;
            }
            foreach (DatabaseBackendExecuteResultItem item in list)
            {
                StartupItem startupItem = new StartupItem
                {
                    State = (StartupState)TableHelper.ToInt(item[StartupGuardItemsTableColumn.State.ToString()]),
                    OldState = (StartupState)(-1),
                    Name = item[StartupGuardItemsTableColumn.Name.ToString()],
                    TypeStr = item[StartupGuardItemsTableColumn.Type.ToString()],
                    Location = item[StartupGuardItemsTableColumn.Location.ToString()],
                    Managed = TableHelper.ToBool(item[StartupGuardItemsTableColumn.Managed.ToString()]),
                    User = item[StartupGuardItemsTableColumn.User.ToString()]
                };
                // Entries are keyed by StartupGuard.MakeKey. If Add throws, for example on a
                // duplicate key, the error is logged and the remaining rows still load.
                string key = StartupGuard.MakeKey(startupItem);
                try
                {
                    startupGuard.StartupList.Add(key, startupItem);
                }
                catch (Exception ex)
                {
                    Log.Error(LogModule.StartupMiddlewareBackend, $"Can't add key \"{key}\", error = {ex.Message}");
                }
            }
            // True means the table had at least one row, even if some rows failed to be added.
            return true;
        }
    }
}
