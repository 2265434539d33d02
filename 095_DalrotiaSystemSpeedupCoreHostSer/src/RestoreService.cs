/*
 * Records startup-item changes and registry values as numbered snapshots in a database, with
 * backup copies of files, service keys and exported registry keys stored under
 * CommonApplicationData, and later replays those snapshots to undo the changes. NewSnapshot
 * creates a snapshot row and caches it in _currentSnapshot. The AddItem overloads then fill that
 * snapshot, and the registry overload can hold one prepared row until ConfirmItem stores or
 * discards it. Restore replays the chosen snapshot and every newer snapshot of the same type,
 * newest first, then deletes their rows and backup folders. In uninstall mode it instead replays
 * all restorable startup snapshots since installation and resets items still left waiting. User
 * hives mounted while restoring are cached per SID and unloaded when Restore finishes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Host.Database;
using Dalrotia.SystemSpeedup.Core.Host.Services.Backends;
using Dalrotia.SystemSpeedup.Core.Host.Services.Startup;
using Dalrotia.SystemSpeedup.Core.Host.Services.Utilities;
using Dalrotia.SystemSpeedup.Infrastructure.Database;
using Microsoft.Practices.Unity;
using Microsoft.Win32;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    /// <summary>
    /// The instance keeps state across calls: the snapshot being filled, the prepared registry row,
    /// the .reg file counter and the hive cache. Calls that belong to one snapshot therefore have
    /// to reach the same instance, in order.
    /// </summary>
    public class RestoreService : HostBaseService, IRestoreServiceHost
    {
        [Dependency]
        public IUnityContainer Container { get; set; }

        [Dependency]
        public IDatabaseService DatabaseService { get; set; }

        [Dependency]
        public IScheduledStartupBackend ScheduledStartupBackend { get; set; }

        [Dependency]
        public IFileSystemBackend FileSystemBackend { get; set; }

        [Dependency]
        public IRegistryBackend RegistryBackend { get; set; }

        [Dependency]
        public IUserModeHelperBackend UserModeHelperBackend { get; set; }

        /// <summary>
        /// Backups of removed file startup items go into a subfolder of this directory named after
        /// the snapshot id, for example ".../Removed Startup Entries/12". DeleteRestoreSnapshot
        /// removes that subfolder together with the snapshot.
        /// </summary>
        private readonly string _backupFilesPath = Path.Combine(Environment.GetFolderPath(
            Environment.SpecialFolder.CommonApplicationData), "Dalrotia\\SystemSpeedup\\",
            "Removed Startup Entries");

        /// <summary>
        /// Exported registry keys are written as numbered .reg files into a per-snapshot subfolder
        /// of this directory, and that subfolder is deleted with the snapshot.
        /// </summary>
        private readonly string _backupRegistryPath = Path.Combine(Environment.GetFolderPath(
            Environment.SpecialFolder.CommonApplicationData), "Dalrotia\\SystemSpeedup\\",
            "Removed Registry Entries");

        /// <summary>
        /// Maps a user SID to whether that user's hive under HKEY_USERS was found or could be
        /// loaded, so each SID is checked once per Restore. The finally block in Restore clears it
        /// after unloading the hives.
        /// </summary>
        private readonly Dictionary<string, bool> _checkedUserSids = new Dictionary<string, bool>();

        /// <summary>
        /// Holds the last number used for a .reg file name. NewSnapshot resets it to zero and
        /// BackupItem pre-increments it, so the first export of a snapshot is tried as "1.reg".
        /// </summary>
        private int _regBackupIndex;
        private IBootApplyServiceHost _bootApplyService;
        /// <summary>
        /// Holds the row prepared by the registry AddItem until ConfirmItem handles it. Only one
        /// row fits, so a second AddItem before confirmation replaces the first.
        /// </summary>
        private Dictionary<string, string> _registryRestoreItem;
        /// <summary>
        /// Set by NewSnapshot, or loaded on the first AddItem when still null. Once set it is not
        /// reloaded, so later AddItem calls with a different SnapshotId still read the Restorable
        /// flag of this cached row.
        /// </summary>
        private Dictionary<string, string> _currentSnapshot;

        public IBootApplyServiceHost BootApplyService
        {
            get
            {
                // Resolved from the container on first use rather than injected; every later read
                // returns the same instance.
                if (_bootApplyService == null)
                {
                    _bootApplyService = Container.Resolve<IBootApplyServiceHost>();
                }
                return _bootApplyService;
            }
        }

        [Dependency]
        public IBootStoreServiceHost BootStoreService { get; set; }


        [Dependency]
        public StartupSearchHelper StartupSearchHelper { get; set; }

        [Dependency]
        public StartupChangeHelper StartupChangeHelper { get; set; }


        /// <summary>
        /// Records one startup item for a snapshot. An item whose optimized state is removed is
        /// backed up first so it can be put back. Its row is then rewritten, and the snapshot is
        /// marked restorable once an item is stored.
        /// </summary>
        public DefaultResponse AddItem(BootRestoreAddArgs args)
        {
            if (_currentSnapshot == null)
            {
                _currentSnapshot = FindSnapshot(args.SnapshotId);
                if (_currentSnapshot == null)
                {
                    Log.Error(LogModule.Common_Service_HostServices, "Can't add boot item: restore snapshot is undefined");
                    return new DefaultResponse
                    {
                        Response = EResponse.failure
                    };
                }
            }

            // Every text column written below except Title must be non-null. A missing one ends
            // the call with invalidArgument before any backup or database change.
            if (args.Item == null || args.Item.TargetFile == null || args.Item.TargetArgs == null ||
                args.Item.TargetIcon == null || args.Item.SystemEntry == null || args.Item.SystemPath == null ||
                args.Item.SystemRestore == null || args.Item.UserName == null)
            {
                Log.Error(LogModule.Common_Service_HostServices, "RestoreService.AddItem: invalid args");
                return new DefaultResponse { Response = EResponse.invalidArgument };
            }

            var item = args.Item;
            // Only items being removed get a backup. BackupItem returns a copy whose SystemPath or
            // SystemRestore points to where the item lives after removal, and that copy is what
            // gets stored. Items that only change between other states are stored as passed.
            if (args.Item.OptimizedState == BootStoreItemState.removed)
            {
                // Any exception from BackupItem ends the call with failure before anything is
                // written to the database. This includes its rejection of an entry name that
                // leaves the backup folder, a failed file copy, a failed key move and an
                // unsupported kind.
                try
                {
                    item = BackupItem(args.Item, args.SnapshotId);
                }
                catch (Exception e)
                {
                    Log.Error(LogModule.Common_Service_HostServices,
                        string.Format("Failed to backup {0} \"{1}\" for restoring, error = {2}", args.Item.Kind,
                            args.Item.Title, e.Message));
                    return new DefaultResponse
                    {
                        Response = EResponse.failure
                    };
                }
            }

            // Insert items, had to delete and insert to manage the conflict
            DatabaseService.Delete("BootRestoreItems",
                new Dictionary<string, string>
                {
                    {BootRestoreItemsTableColumn.SnapshotId.ToString(), args.SnapshotId.ToString()},
                    {BootRestoreItemsTableColumn.Kind.ToString(), ((int) item.Kind).ToString("d")},
                    {BootRestoreItemsTableColumn.TargetFile.ToString(), item.TargetFile},
                    {BootRestoreItemsTableColumn.TargetArgs.ToString(), item.TargetArgs},
                    {BootRestoreItemsTableColumn.TargetIcon.ToString(), item.TargetIcon},
                    {BootRestoreItemsTableColumn.UserName.ToString(), item.UserName},
                    {BootRestoreItemsTableColumn.SystemAttributes.ToString(), item.SystemAttributes.ToString()},
                    {BootRestoreItemsTableColumn.SystemEntry.ToString(), item.SystemEntry},
                    {BootRestoreItemsTableColumn.SystemPath.ToString(), item.SystemPath},
                    {BootRestoreItemsTableColumn.Title.ToString(), item.Title},
                    {BootRestoreItemsTableColumn.InitiallyValid.ToString(), TableHelper.FromBool(item.InitiallyValid)}
                });

            // The delete above matches on the same identifying columns as this insert, minus
            // NewState, PreviousState and SystemRestore. Adding the same item to the same snapshot
            // again therefore replaces its earlier row instead of adding a second one.
            if (!DatabaseService.Insert(
                "BootRestoreItems",
                new Dictionary<string, string>
                {
                    {BootRestoreItemsTableColumn.SnapshotId.ToString(), args.SnapshotId.ToString()},
                    {BootRestoreItemsTableColumn.Kind.ToString(), ((int) item.Kind).ToString("d")},
                    {BootRestoreItemsTableColumn.TargetFile.ToString(), item.TargetFile},
                    {BootRestoreItemsTableColumn.TargetArgs.ToString(), item.TargetArgs},
                    {BootRestoreItemsTableColumn.TargetIcon.ToString(), item.TargetIcon},
                    {BootRestoreItemsTableColumn.UserName.ToString(), item.UserName},
                    {BootRestoreItemsTableColumn.NewState.ToString(), ((int) item.OptimizedState).ToString("d")},
                    {BootRestoreItemsTableColumn.PreviousState.ToString(), ((int) item.OriginalState).ToString("d")},
                    {BootRestoreItemsTableColumn.SystemAttributes.ToString(), item.SystemAttributes.ToString()},
                    {BootRestoreItemsTableColumn.SystemEntry.ToString(), item.SystemEntry},
                    {BootRestoreItemsTableColumn.SystemPath.ToString(), item.SystemPath},
                    {BootRestoreItemsTableColumn.SystemRestore.ToString(), item.SystemRestore},
                    {BootRestoreItemsTableColumn.Title.ToString(), item.Title},
                    {BootRestoreItemsTableColumn.InitiallyValid.ToString(), TableHelper.FromBool(item.InitiallyValid)}
                }))
            {
                Log.Error(LogModule.Common_Service_HostServices,
                    string.Format("Failed to insert item \"{0}\" into db", item.Title));
                return new DefaultResponse
                {
                    Response = EResponse.failure
                };
            }
            // New snapshots start with Restorable false (see NewSnapshot), and the first stored
            // item sets it in the database. The cached _currentSnapshot dictionary is not changed
            // here, so each later add repeats this update.
            if (TableHelper.ToBool(_currentSnapshot[RestoreSnapshotsTableColumn.Restorable.ToString()]) == false)
            {
                if (!DatabaseService.Update("RestoreSnapshots", new Dictionary<string, string>
                {
                    { RestoreSnapshotsTableColumn.Restorable.ToString(), TableHelper.FromBool(true) }
                }, new Dictionary<string, string>
                {
                    { RestoreSnapshotsTableColumn.Id.ToString(), args.SnapshotId.ToString() }
                }))
                {
                    Log.Error(LogModule.Common_Service_HostServices, "could not update 'Restorable' property in 'RestoreSnapshotsTable'");
                    return new DefaultResponse { Response = EResponse.failure };
                }
            }

            return new DefaultResponse { Response = EResponse.success };
        }

        /// <summary>
        /// Backs up one registry value, or a whole key when Item is empty. A value is read and
        /// serialized to a string; a key is exported to a .reg file. The result is kept in
        /// _registryRestoreItem, and with PrepareOnly the caller must call ConfirmItem later to
        /// store or discard it.
        /// </summary>
        public DefaultResponse AddItem(RegistryRestoreAddArgs args)
        {
            if (_currentSnapshot == null)
            {
                _currentSnapshot = FindSnapshot(args.SnapshotId);
                if (_currentSnapshot == null)
                {
                    Log.Error(LogModule.Common_Service_HostServices, "Can't add registry item: restore snapshot is undefined");
                    return new DefaultResponse
                    {
                        Response = EResponse.failure
                    };
                }
            }

            // An empty Item is allowed and means the whole key; only null is rejected.
            if (args.Item == null || args.Item.Key == null || args.Item.Item == null)
            {
                Log.Error(LogModule.Common_Service_HostServices, "RestoreService.AddItem: invalid args");
                return new DefaultResponse { Response = EResponse.invalidArgument };
            }

            // Example: Key "HKEY_CURRENT_USER\Software\App" with Item "" is a key backup, stored
            // with ValueKind None and a .reg path. With Item "Run", that value's kind and its
            // serialized data are stored instead.
            var isFolder = string.IsNullOrEmpty(args.Item.Item);
            var valueKind = isFolder ? RegistryValueKind.None : RegistryBackend.GetValueKind(args.Item.Key, args.Item.Item);
            var value = isFolder ? string.Empty : RegistryBackend.GetValue(args.Item.Key, args.Item.Item, null);
            // For a key, Value holds the exported file path, or an empty string when the key had
            // no content. For a value, it holds the serialized data.
            var backupFile = isFolder ? BackupItem(args.Item, args.SnapshotId) : RegistryHelper.RegObjectToString(value, valueKind);
            if (isFolder && backupFile == null)
            {
                // The earlier prepared item is dropped too, so the caller's ConfirmItem neither
                // stores it again nor deletes its backup file.
                _registryRestoreItem = null;
                return new DefaultResponse { Response = EResponse.failure };
            }

            // No database write has happened yet. ConfirmItem either inserts this exact dictionary
            // or deletes the file named in its Value entry.
            _registryRestoreItem = new Dictionary<string, string>
            {
                {RegistryRestoreItemsTableColumn.SnapshotId.ToString(), args.SnapshotId.ToString()},
                {RegistryRestoreItemsTableColumn.Key.ToString(), args.Item.Key},
                {RegistryRestoreItemsTableColumn.Item.ToString(), args.Item.Item},
                {RegistryRestoreItemsTableColumn.ValueKind.ToString(), ((int) valueKind).ToString("d")},
                {RegistryRestoreItemsTableColumn.Value.ToString(), backupFile}
            };

            // Without PrepareOnly the prepared row is confirmed at once, so the response is
            // ConfirmItem's.
            return args.PrepareOnly ? new DefaultResponse { Response = EResponse.success } :
                ConfirmItem(new RegistryRestoreConfirmArgs {SnapshotId = args.SnapshotId, Confirm = true});
        }

        /// <summary>
        /// Second half of the registry two-step. It relies on _currentSnapshot and
        /// _registryRestoreItem left by an earlier AddItem on this instance.
        /// </summary>
        public DefaultResponse ConfirmItem(RegistryRestoreConfirmArgs args)
        {
            if (_currentSnapshot == null)
            {
                Log.Error(LogModule.Common_Service_HostServices, "Can't confirm backup of a registry item: restore snapshot is undefined");
                return new DefaultResponse
                {
                    Response = EResponse.failure
                };
            }

            if (_registryRestoreItem == null)
            {
                Log.Error(LogModule.Common_Service_HostServices, "No prepared backup for registry item found");
                return new DefaultResponse
                {
                    Response = EResponse.failure
                };
            }

            // Discarding deletes only a Value that names an existing file, which is the case for
            // an exported .reg file, and returns a default response without touching the database.
            if (!args.Confirm)
            {
                var file = _registryRestoreItem[RegistryRestoreItemsTableColumn.Value.ToString()];
                if (File.Exists(file))
                {
                    File.Delete(file);
                }
                return new DefaultResponse();
            }

            // The inserted row carries the snapshot id given to AddItem. The id in args here is
            // used only for the Restorable update below.
            if (!DatabaseService.Insert("RegistryRestoreItems", _registryRestoreItem))
            {
                Log.Error(LogModule.Common_Service_HostServices,
                    string.Format("Failed to insert item \"{0} {1}\" into db", _registryRestoreItem[RegistryRestoreItemsTableColumn.Key.ToString()], _registryRestoreItem[RegistryRestoreItemsTableColumn.Item.ToString()]));
                return new DefaultResponse { Response = EResponse.failure };
            }

            // Same flag handling as the startup AddItem; the cached row keeps its old Restorable
            // value.
            if (TableHelper.ToBool(_currentSnapshot[RestoreSnapshotsTableColumn.Restorable.ToString()]) == false)
            {
                if (!DatabaseService.Update("RestoreSnapshots", new Dictionary<string, string>
                {
                    { RestoreSnapshotsTableColumn.Restorable.ToString(), TableHelper.FromBool(true) }
                }, new Dictionary<string, string>
                {
                    { RestoreSnapshotsTableColumn.Id.ToString(), args.SnapshotId.ToString() }
                }))
                {
                    Log.Error(LogModule.Common_Service_HostServices, "could not update 'Restorable' property in 'RestoreSnapshotsTable'");
                    return new DefaultResponse { Response = EResponse.failure };
                }
            }
            return new DefaultResponse { Response = EResponse.success };
        }

        /// <summary>
        /// Lists the snapshots of one restore type, converting each column from its table string. A
        /// failed query gives failure with no list. Rows keep the database's order, and
        /// RestoreAllSnapshots walks that list from its end.
        /// </summary>
        public RestoreGetSnapshotsResponse GetSnapshots(RestoreGetSnapshotsArgs args)
        {
            var results = DatabaseService.Select("RestoreSnapshots",
                new Dictionary<string, string>
                {
                    {RestoreSnapshotsTableColumn.RestoreType.ToString(), ((int) args.RestoreType).ToString()}
                });

            if (results == null)
            {
                Log.Error(LogModule.Common_Service_HostServices, "could not get snapshots from RestoreSnapshotsTable");
                return new RestoreGetSnapshotsResponse { Response = EResponse.failure };
            }

            var snapshots = new List<RestoreSnapshot>();
            foreach (var row in results)
            {
                snapshots.Add(new RestoreSnapshot
                {
                    SnapshotId = TableHelper.ToInt(row[RestoreSnapshotsTableColumn.Id.ToString()]),
                    CreationTime = TableHelper.ToDateTime(row[RestoreSnapshotsTableColumn.CreationTime.ToString()]),
                    Restorable = TableHelper.ToBool(row[RestoreSnapshotsTableColumn.Restorable.ToString()]),
                    UserName = row[RestoreSnapshotsTableColumn.UserName.ToString()],
                    Origin = (ChangeOrigin)TableHelper.ToInt(row[RestoreSnapshotsTableColumn.Origin.ToString()])
                });
            }

            return new RestoreGetSnapshotsResponse { Response = EResponse.success, Snapshots = snapshots };
        }

        /// <summary>
        /// Starts a snapshot. The backup roots are secured first. The row is inserted as not
        /// restorable, with the current time, the session's user name, the type and the origin, and
        /// is then read back to learn its generated id.
        /// </summary>
        public RestoreSnapshotResponse NewSnapshot(RestoreNewSnapshotArgs args)
        {
            SecureRestorePaths();

            var time = TableHelper.FromDateTime(DateTime.Now, true);
            // Setting SessionId is what makes GetUserName return the user of args.SessionId.
            // RestoreDelayedBootItemsFallback changes this shared property as well.
            UserModeHelperBackend.SessionId = args.SessionId;
            var userName = UserModeHelperBackend.GetUserName();
            if (!DatabaseService.Insert("RestoreSnapshots",
                new Dictionary<string, string>
                {
                    {RestoreSnapshotsTableColumn.CreationTime.ToString(), time},
                    {RestoreSnapshotsTableColumn.Restorable.ToString(), TableHelper.FromBool(false)},
                    {RestoreSnapshotsTableColumn.UserName.ToString(), userName},
                    {RestoreSnapshotsTableColumn.RestoreType.ToString(), ((int) args.RestoreType).ToString()},
                    {RestoreSnapshotsTableColumn.Origin.ToString(), ((int) args.Origin).ToString()}
                }))
            {
                Log.Error(LogModule.Common_Service_HostServices, "Could not insert a new snapshot into RestoreSnapshotsTable");
                return new RestoreSnapshotResponse { Response = EResponse.failure };
            }
            
            var newSnapshotResults = DatabaseService.Select("RestoreSnapshots",
                new Dictionary<string, string>
                {
                    {RestoreSnapshotsTableColumn.CreationTime.ToString(), time},
                    {RestoreSnapshotsTableColumn.RestoreType.ToString(), ((int) args.RestoreType).ToString()}
                });

            // The row is found again by creation time and type. If that finds zero rows, or more
            // than one row with the same formatted time, no id can be chosen and the call fails
            // even though the insert succeeded.
            if (newSnapshotResults == null || newSnapshotResults.Count != 1)
            {
                Log.Error(LogModule.Common_Service_HostServices, "Could not get id of new generated snapshot from RestoreSnapshotsTable");
                return new RestoreSnapshotResponse { Response = EResponse.failure};
            }
            var snapshotId = TableHelper.ToInt(newSnapshotResults[0][RestoreSnapshotsTableColumn.Id.ToString()]);
            // From here on, AddItem calls use this cached row without looking the snapshot up.
            _currentSnapshot = newSnapshotResults[0];

            // reset count of items in backup
            _regBackupIndex = 0;

            return new RestoreSnapshotResponse
            {
                Response = EResponse.success,
                SnapshotId = snapshotId
            };
        }

        /// <summary>
        /// Applies SecurePath and RestrictAcl to each backup root that already exists; a missing
        /// root is skipped. Snapshot folders that BackupItem creates later get RestrictAcl when
        /// they are created.
        /// </summary>
        private void SecureRestorePaths()
        {
            if (FileSystemBackend.DirectoryExists(_backupFilesPath))
            {
                FileSystemSecurityHelper.SecurePath(_backupFilesPath);
                FileSystemSecurityHelper.RestrictAcl(_backupFilesPath);
            }

            if (FileSystemBackend.DirectoryExists(_backupRegistryPath))
            {
                FileSystemSecurityHelper.SecurePath(_backupRegistryPath);
                FileSystemSecurityHelper.RestrictAcl(_backupRegistryPath);
            }
        }

        /// <summary>
        /// Returns the first row with this id, or null when the query fails or finds nothing; both
        /// null cases are logged.
        /// </summary>
        private Dictionary<string, string> FindSnapshot(long snapshotId)
        {
            var results = DatabaseService.Select("RestoreSnapshots",
                new Dictionary<string, string>()
                {
                    {RestoreSnapshotsTableColumn.Id.ToString(), snapshotId.ToString()}
                });

            if (results == null || results.Count == 0)
            {
                Log.Error(LogModule.Common_Service_HostServices, "Could not find snapshot with id: " + snapshotId.ToString());
                return null;
            }
            return results[0];
        }

        /// <summary>
        /// Returns null only for a failed query. A snapshot with no items gives an empty result,
        /// which callers treat as nothing to restore.
        /// </summary>
        private DatabaseBackendExecuteResults GetSnapshotItems(string tableName, string columnName, long snapShotId)
        {
            var results = DatabaseService.Select(tableName, new Dictionary<string, string>()
            {
                { columnName, snapShotId.ToString() }
            });

            if (results == null)
            {
                Log.Error(LogModule.Common_Service_HostServices,
                    "Could not find snapshot with id: " + snapShotId.ToString());
                return null;
            }

            return results;
        }

        /// <summary>
        /// Reads every item in the current boot store with one GetItem call per id, skipping ids
        /// that return no item. The list is used to mirror restored states and afterwards to delete
        /// these entries.
        /// </summary>
        private List<BootStoreItem> GetOptimizedItems()
        {
            var optimizedItems = new List<BootStoreItem>();
            var response = BootStoreService.GetItems(new BootStoreGetClearItemsArgs
            {
                Location = BootStoreLocation.current
            });
            foreach (var itemId in response.ItemIds)
            {
                var bootStoreResponse = BootStoreService.GetItem(new BootStoreGetDeleteArgs
                {
                    Location = BootStoreLocation.current,
                    ItemId = itemId
                });
                var item = bootStoreResponse.Item;
                if (item != null)
                {
                    optimizedItems.Add(item);
                }
            }

            return optimizedItems;
        }

        /// <summary>
        /// Physically undoes a removal according to the item kind. Registry run entries are
        /// rewritten, files are moved back from their backup copy, service keys are moved back from
        /// the backup key, and scheduler items go to StartupChangeHelper. A failed step or an
        /// unknown kind returns false.
        /// </summary>
        private bool DoRestoreBootItem(BootStoreItem item)
        {
            switch(item.Kind)
            {
                case BootStoreItemKind.RegMachine:
                case BootStoreItemKind.RegUser:
                    // The lowest bit of SystemAttributes is passed to SetValue as its last flag.
                    var is64BitValue = (item.SystemAttributes & 1) > 0;
                    // The value name is the item's Title. The data is the target file and its
                    // arguments combined into one command-line string, written as
                    // RegistryValueKind.String.
                    if (RegistryBackend.SetValue(item.SystemPath, item.Title,
                        FileUtils.CombineTargetAndArgs(item.TargetFile, item.TargetArgs), RegistryValueKind.String,
                        is64BitValue))
                    {
                        return true;
                    }
                    break;
                case BootStoreItemKind.FileCommon:
                case BootStoreItemKind.FileUser:
                    // SystemRestore holds the backup copy made by BackupItem and SystemPath the
                    // original location, so the file is moved back rather than copied.
                    if (FileSystemBackend.MoveFile(item.SystemRestore, item.SystemPath))
                    {
                        return true;
                    }
                    break;
                case BootStoreItemKind.Service:
                    // Moves the key from SystemRestore back to SystemPath\SystemEntry, reversing
                    // the move BackupItem made into the services backup key.
                    if (RegistryBackend.MoveKey(item.SystemRestore, false, Path.Combine(item.SystemPath, item.SystemEntry), true, false))
                    {
                        return true;
                    }
                    break;
                case BootStoreItemKind.Scheduler:
                    // Scheduler items return the helper's result directly and skip the shared
                    // failure log below.
                    return StartupChangeHelper.RestoreSchedulerItem(ToSchedulerStartupItem(item));
                default:
                    Log.Error(LogModule.Common_Service_HostServices,
                        string.Format("BootStoreItem.Kind: {0} is not supported by RestoreService", item.Kind));
                    return false;
            }
            Log.Error(LogModule.Common_Service_HostServices, string.Format("Failed to restore {0} \"{1}\"", item.Kind, item.Title));
            return false;
        }

        /// <summary>
        /// Copies the stored fields into a scheduler item. CurrentState is taken from
        /// OriginalState, and OptimizedState is kept as it is.
        /// </summary>
        private ISchedulerStartupItem ToSchedulerStartupItem(BootStoreItem item)
        {
            return new SchedulerStartupItem
                {
                    Title = item.Title,
                    Path = item.SystemPath,
                    Description = item.Description,
                    SystemRestore = item.SystemRestore,
                    IconFileName = item.TargetIcon,
                    TargetArgs = item.TargetArgs,
                    TargetFileName = item.TargetFile,
                    IsValid = item.IsValid,
                    IsSystem = item.IsSystem,
                    Publisher = item.Publisher,
                    CurrentState = item.OriginalState,
                    OptimizedState = item.OptimizedState
                };
        }

        /// <summary>
        /// Restores one stored item. An unchanged item, or one that was valid when stored and is
        /// now invalid, is reported as success without action. Removed items and every scheduler
        /// item are first put back physically; then BootApplyService moves the item from
        /// OriginalState to OptimizedState, and the matching boot-store entry is updated.
        /// </summary>
        private bool RestoreBootItem(BootStoreItem item, List<BootStoreItem> optimizedItems, RestoreSnapshot snapshot)
        {
            Log.Info(LogModule.Common_Service_HostServices, string.Format("Restoring item {0}, from {1} to {2}", item.Title, item.OriginalState, item.OptimizedState));
            if (item.OptimizedState == item.OriginalState)
            {
                Log.Spam(LogModule.Common_Service_HostServices, string.Format("Ignored to restore unchanged item \"{0}\"", item.Title));
                return true;
            }

            // Skipping still counts as success, so a stale item does not fail the snapshot. An
            // item that was already invalid when stored goes through the normal steps.
            if (!IsValidItem(item) && item.InitiallyValid)
            {
                Log.Warning(LogModule.Common_Service_HostServices, string.Format("Invalid item cannot be restored \"{0}\"", item.Title));
                return true;
            }

            // Per-user run entries need the owner's hive mounted under HKEY_USERS; if it is
            // neither present nor loadable, the item fails.
            if (item.Kind == BootStoreItemKind.RegUser && !CheckAndLoadUserHive(item.SystemPath))
            {
                return false;
            }

            // Scheduler items go through DoRestoreBootItem whatever their state; other kinds only
            // when their OriginalState is removed.
            if (item.OriginalState == BootStoreItemState.removed || item.Kind == BootStoreItemKind.Scheduler)
            {
                if (DoRestoreBootItem(item))
                {
                    Log.Info(LogModule.Common_Service_HostServices, string.Format("Removed item \"{0}\" restored to Enabled", item.Title));
                }
                else
                {
                    Log.Error(LogModule.Common_Service_HostServices, string.Format("Failed to restore removed item \"{0}\"", item.Title));
                    return false;
                }
            }
            // Example: an item with OriginalState removed and OptimizedState Enabled is put back,
            // OriginalState becomes Enabled, the states match and the method returns true without
            // calling OptimizeItem. With any other OptimizedState it goes on to OptimizeItem,
            // starting from Enabled.
            if (item.OriginalState == BootStoreItemState.removed)
            {
                item.OriginalState = BootStoreItemState.Enabled; // back at its place
                if (item.OptimizedState == item.OriginalState) return true; // back as it was: nothing is left to change
            }
            Log.Info(LogModule.Common_Service_HostServices, string.Format("Optimizing item {0}, from {1} to {2}", item.Title, item.OriginalState, item.OptimizedState));
            // The session id is looked up from the snapshot's user name, so per-user changes are
            // applied in that user's session.
            var optimizeResponse = BootApplyService.OptimizeItem(new BootApplyOptimizeItemArgs
                {
                    SessionId = UserModeHelper.GetSessionIdByUsername(snapshot.UserName),
                    Item = item
                });
            if (optimizeResponse.Response != EResponse.success)
            {
                Log.Error(LogModule.Common_Service_HostServices, string.Format("Failed to restore changed item \"{0}\"", item.Title));
                return false;
            }

            // update optimized item's original and optimized state
            var optimizedItem = optimizedItems.FirstOrDefault(entry => entry.Key == item.Key);
            // Entries are matched by Key. A stored item that is not in the current boot store is
            // not added to the list.
            if (optimizedItem != null)
            {
                optimizedItem.OptimizedState = item.OptimizedState;
                optimizedItem.OriginalState = item.OriginalState;
            }
            return true;
        }

        /// <summary>
        /// Checks that what the item starts still exists, using a different test per kind; a
        /// scheduler item counts as valid when SystemRestore is not blank. An unknown kind is
        /// logged and treated as invalid.
        /// </summary>
        private bool IsValidItem(BootStoreItem item)
        {
            switch(item.Kind)
            {
                case BootStoreItemKind.RegMachine:
                case BootStoreItemKind.RegUser:
                    if (!FileSystemBackend.FileExistsEnv(item.TargetFile, true))
                    {
                        return false;
                    }
                    break;
                case BootStoreItemKind.FileCommon:
                case BootStoreItemKind.FileUser:
                    if (!StartupSearchHelper.FileIsValidItem(item.TargetFile))
                    {
                        return false;
                    }
                    break;
                case BootStoreItemKind.Service:
                    // The service's image path is read by its entry name and reduced to its
                    // command target before the validity check.
                    var image = StartupSearchHelper.ServiceGetImagePath(item.SystemEntry, true);
                    var cmd = FileUtils.GetCmdTarget(image);
                    if (!StartupSearchHelper.ServiceIsValidItem(cmd))
                    {
                        return false;
                    }
                    break;
                case BootStoreItemKind.Scheduler:
                    return !string.IsNullOrWhiteSpace(item.SystemRestore);
                default:
                    Log.Error(LogModule.Common_Service_HostServices,
                        string.Format("BootStoreItem.Kind: {0} is not supported by RestoreService", item.Kind));
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Locks the current boot store with BeginUpdate, deletes each listed item by Id, then
        /// calls EndUpdate. If the lock never succeeds, nothing is deleted, only a warning is
        /// logged, and the result stays true.
        /// </summary>
        private bool DeleteItemsFromBootStore(List<BootStoreItem> optimizedItems)
        {
            var success = true;
            const int timeout = 1000;

            var timeLeftInMillis = timeout;
            var isLocked = BootStoreService.BeginUpdate(new BootStoreBeginEndUpdateArgs {Location = BootStoreLocation.current}).Response == EResponse.success;
            // Retries every 50 ms while time is left. From 1000 ms that gives one first try plus
            // 20 retries, about one second in all.
            while (!isLocked && timeLeftInMillis > 0)
            {
                System.Threading.Thread.Sleep(50);
                timeLeftInMillis -= 50;
                isLocked = BootStoreService.BeginUpdate(new BootStoreBeginEndUpdateArgs {Location = BootStoreLocation.current}).Response == EResponse.success;
            }
            if (!isLocked)
            {
                Log.Warning(LogModule.Common_Service_HostServices, "Locking BootStore for deleting BootStoreItem timed out");
            }
            else
            {
                //update items
                foreach (var currentItem in optimizedItems)
                {
                    // A failed delete does not stop the loop; the remaining items are still
                    // deleted and the result becomes false.
                    if (BootStoreService.DeleteItem(new BootStoreGetDeleteArgs
                    {
                        Location = BootStoreLocation.current,
                        ItemId = currentItem.Id
                    }).Response != EResponse.success)
                    {
                        Log.Error(LogModule.Common_Service_HostServices,
                            string.Format("Failed to update optimized item \"{0}\", id {1} from db after restoring", currentItem.Title, currentItem.Id));
                        success = false;
                    }
                }
                // EndUpdate runs only on this branch, where the lock was obtained.
                BootStoreService.EndUpdate(new BootStoreBeginEndUpdateArgs {Location = BootStoreLocation.current});
            }

            return success;
        }

        /// <summary>
        /// Restores every stored startup item of one snapshot and keeps going past failures, then
        /// deletes the boot-store entries collected before the loop. A failed query returns false;
        /// a snapshot with no rows returns true without touching the boot store.
        /// </summary>
        private bool RestoreBootItems(RestoreSnapshot snapshot)
        {
            var results = GetSnapshotItems("BootRestoreItems", BootRestoreItemsTableColumn.SnapshotId.ToString(), snapshot.SnapshotId);
            if (results == null)
            {
                return false;
            }

            if (results.Count == 0)
            {
                // no entries to restore
                return true;
            }

            // The boot store is read once before the loop so that RestoreBootItem can update the
            // listed entries in place.
            var optimizedItems = GetOptimizedItems();
            var restoreSuccessIsVerySignificant = true;
            foreach (var row in results)
            {
                var bootStoreItem = row.ConvertToBootStoreItem();
                if (!RestoreBootItem(bootStoreItem, optimizedItems, snapshot))
                {
                    restoreSuccessIsVerySignificant = false;
                }
            }
            // The deletion result does not affect the return value, which reports only the item
            // restores.
            DeleteItemsFromBootStore(optimizedItems);

            return restoreSuccessIsVerySignificant;
        }

        /// <summary>
        /// Restores the stored registry rows of one snapshot. Rows whose Value cannot be decoded,
        /// or whose user hive is unavailable, are skipped without affecting the result. Key rows
        /// are recreated and refilled from their .reg file; value rows are written back with their
        /// stored kind.
        /// </summary>
        private bool RestoreRegistryItems(RestoreSnapshot snapshot)
        {
           var results = GetSnapshotItems("RegistryRestoreItems", BootRestoreItemsTableColumn.SnapshotId.ToString(), snapshot.SnapshotId);
            if (results == null)
            {
                return false;
            }

            if (results.Count == 0)
            {
                // no entries to restore
                return true;
            }

            var itemsRestored = true;
            foreach (var row in results)
            {
                var key = row[RegistryRestoreItemsTableColumn.Key.ToString()];
                var itemName = row[RegistryRestoreItemsTableColumn.Item.ToString()];
                var valueKind = (RegistryValueKind)TableHelper.ToInt(row[RegistryRestoreItemsTableColumn.ValueKind.ToString()]);
                // For a key row, the decoded object is the .reg file path, which is passed to
                // ImportKey below.
                var value = RegistryHelper.StringToRegObject(row[RegistryRestoreItemsTableColumn.Value.ToString()], valueKind);
                if (value == null)
                {
                    continue;
                }

                // A false result here is also cached per SID, so other rows of the same user are
                // skipped without another load attempt.
                if (!CheckAndLoadUserHive(key))
                {
                    continue;
                }

                if (string.IsNullOrEmpty(itemName))
                {
                    // A failed CreateKey still lets ImportKey run, and each failure on its own
                    // marks the result false.
                    if (!RegistryBackend.CreateKey("", key))
                    {
                        Log.Error(LogModule.Common_Service_HostServices, "Failed to restore a registry key");
                        itemsRestored = false;
                    }

                    if (!RegistryBackend.ImportKey(value as string))
                    {
                        Log.Error(LogModule.Common_Service_HostServices, "Failed to restore the content of the registry key " + key);
                        itemsRestored = false;
                    }
                }
                else if (!RegistryBackend.SetValue(key, itemName, value, valueKind))
                {
                    Log.Error(LogModule.Common_Service_HostServices, "Failed to restore a registry item");
                    itemsRestored = false;
                }
            }
            // Once at least one row was processed, the CleanerRegistryExclusions table is emptied,
            // whatever the outcome of the rows.
            DatabaseService.Clear("CleanerRegistryExclusions");
            return itemsRestored;
        }

        /// <summary>
        /// Reads the install time from the "Installed" value under the product's General key.
        /// Missing or unparsable text gives DateTime.MinValue, which makes RestoreAllSnapshots take
        /// every restorable startup snapshot.
        /// </summary>
        private DateTime GetInstallationDate()
        {
            DateTime installed;
            if (!DateTime.TryParse(RegistryHelper.ReadString(Path.Combine(GlobalDefinitions.RegKey, "General"), "Installed", String.Empty), out installed))
            {
                installed = DateTime.MinValue;
            }
            return installed;
        }

        /// <summary>
        /// In uninstall mode, rolls back all restorable startup snapshots since installation and
        /// runs the waiting-item fallback. Otherwise, restores the chosen snapshot and every newer
        /// snapshot of its type, newest first, deleting each one afterwards. The finally block
        /// unloads user hives and clears the SID cache even when an exception is thrown.
        /// </summary>
        public DefaultResponse Restore(RestoreSnapshotArgs args)
        {
            try
            {
                // make sure the restore data is safe
                SecureRestorePaths();
            

            // RestoreAllSnapshots calls Restore again for each snapshot, so this finally block
            // also runs after each nested call.
            if (args.UninstallMode)
            {
                var uninstallResponse = RestoreAllSnapshots(RestoreType.startup, GetInstallationDate());
                RestoreDelayedBootItemsFallback();
                return uninstallResponse;
            }

            Log.Info(LogModule.Common_Service_HostServices, "Restore snapshot " + args.SnapshotId.ToString());
            var snapshot = FindSnapshot(args.SnapshotId);
            if (snapshot == null)
            {
                return new DefaultResponse { Response = EResponse.invalidArgument };
            }
            var snapshotTimestamp = TableHelper.ToDateTime(snapshot[RestoreSnapshotsTableColumn.CreationTime.ToString()]);
            var restoreType = (RestoreType)TableHelper.ToInt(snapshot[RestoreSnapshotsTableColumn.RestoreType.ToString()]);
            var snapshotsResponse = GetSnapshots(new RestoreGetSnapshotsArgs
                {
                    RestoreType = restoreType
                });
            // Example: with snapshots at 10:00, 11:00 and 12:00, restoring 11:00 processes 12:00
            // and then 11:00, so later changes are undone first, and 10:00 is left alone.
            // Restorable is not checked on this path.
            var newerSnapshots = snapshotsResponse.Snapshots.Where(item => item.CreationTime >= snapshotTimestamp);
            var result = newerSnapshots.OrderByDescending(item => item.CreationTime).ToList();

            var response = new DefaultResponse();
            // The response starts as default. A failed snapshot sets failure, but the loop still
            // handles the remaining snapshots.
            foreach (var restoreSnapshot in result)
            {
                switch (restoreType)
                {
                    case RestoreType.startup:
                        if (!RestoreBootItems(restoreSnapshot))
                        {
                            response.Response = EResponse.failure;
                        }
                        break;
                    case RestoreType.registry:
                        if (!RestoreRegistryItems(restoreSnapshot))
                        {
                            response.Response = EResponse.failure;
                        }
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                // Deletion runs whether or not restoring this snapshot succeeded. A failure in
                // either step marks the response as failed.
                if (!DeleteRestoreSnapshot(restoreSnapshot.SnapshotId, restoreType))
                {
                    response.Response = EResponse.failure;
                }
            }

            return response;
            }
            finally
            {
                // unload user hives in any case (we don't want to leave them open on fail in case after 
                // that we are sure that we will start again restore in back
                UserRegistryHives.UnloadAll();
                // Clearing the cache after unloading makes the next Restore check and load each
                // user hive again.
                _checkedUserSids.Clear();
            }
        }

        /// <summary>
        /// Resets startup items still marked waiting, for every available session. Each session's
        /// user environment is loaded, waiting file items are found, other users' hives are loaded,
        /// and waiting registry items are found. Each found item gets OptimizedState undefined and
        /// is passed to StartupChangeHelper.Change.
        /// </summary>
        private void RestoreDelayedBootItemsFallback()
        {
            var callerSessionId = GlobalFunctions.DetectCurrentUserSessionId();
            UserModeHelperBackend.SessionId = callerSessionId;
            var callerUsername = UserModeHelperBackend.GetUserName();
            var callerUserRestored = false;
            foreach (var sessionId in UserModeHelperBackend.GetAvailableSessionIds())
            {
                Log.Info(LogModule.Common_Service_HostServices, string.Format("Looking for delayed items for session id {0}", sessionId));
                UserModeHelperBackend.SessionId = sessionId;
                var username = UserModeHelperBackend.GetUserName();
                // After the caller user's first session, further sessions of that user are
                // skipped; sessions of other users are not deduplicated.
                if (username == callerUsername)
                {
                    if (callerUserRestored)
                    {
                        continue;
                    }
                    callerUserRestored = true;
                }

                StartupChangeHelper.LoadUserEnvironment(sessionId);

                var fileItemsWaiting = StartupSearchHelper.FindFileItems(sessionId).Where(item => item.CurrentState == BootStoreItemState.waiting);
                foreach (var fileItem in fileItemsWaiting)
                {
                    Log.Info(LogModule.Common_Service_HostServices, "Fallback restore " + fileItem.Title);
                    fileItem.OptimizedState = BootStoreItemState.undefined;
                    StartupChangeHelper.Change(fileItem);
                }

                // Only hives of users other than the caller are loaded here. The load happens
                // after file items and before the registry search.
                if (username != callerUsername)
                {
                    UserRegistryHives.Load(GlobalFunctions.GetUserSid(username));
                }
                var registryItemsWaiting = StartupSearchHelper.FindRegistryItems(sessionId).Where(item => item.CurrentState == BootStoreItemState.waiting);

                foreach (var regItem in registryItemsWaiting)
                {
                    Log.Info(LogModule.Common_Service_HostServices, "Fallback restore " + regItem.Title);
                    regItem.OptimizedState = BootStoreItemState.undefined;
                    StartupChangeHelper.Change(regItem);
                }
            }
        }

        /// <summary>
        /// Keys outside HKEY_USERS, or too short to name a SID, return true without work. Otherwise
        /// the second path segment is the SID: for "HKEY_USERS\&lt;sid&gt;\Software\Run", path[0]
        /// is "HKEY_USERS" and path[1] is "&lt;sid&gt;". The result, including false, is cached for
        /// the rest of the Restore.
        /// </summary>
        private bool CheckAndLoadUserHive(string registryKey)
        {
            if (!registryKey.StartsWith("HKEY_USERS", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            var path = registryKey.Split('\\');
            if (path.Length < 2)
            {
                return true;
            }
            var userSid = path[1];
            
            if (_checkedUserSids.ContainsKey(userSid))
            {
                return _checkedUserSids[userSid];
            }
            
            // An existing key is checked first so that a hive already mounted is not loaded again.
            // A hive loaded here is unloaded by UnloadAll in Restore.
            _checkedUserSids.Add(userSid, RegistryBackend.KeyExists(path[0], userSid) || UserRegistryHives.Load(userSid));
            return _checkedUserSids[userSid];
        }

        /// <summary>
        /// Walks the snapshot list from its last entry to its first, skipping snapshots that are
        /// not restorable or older than newerThan, and runs Restore for each one. It then clears
        /// the scheduled startup backend and returns a default response whatever the individual
        /// results.
        /// </summary>
        private DefaultResponse RestoreAllSnapshots(RestoreType restoreType, DateTime newerThan)
        {
            var snapshots = GetSnapshots(new RestoreGetSnapshotsArgs { RestoreType = restoreType }).Snapshots;
            Log.Verbose(LogModule.Common_Service_Restore, String.Format("Restoring {0} {1} snapshots till {2}", snapshots.Count, restoreType, newerThan));
            for (var i = snapshots.Count - 1; i >= 0; i--)
            {
                var snapshot = snapshots[i];
                if (!snapshot.Restorable)
                {
                    Log.Warning(LogModule.Common_Service_Restore, String.Format("{0} snapshot {1} is not restoreable: ", restoreType, snapshot.SnapshotId));
                    continue;
                }

                if (snapshot.CreationTime < newerThan)
                {
                    Log.Verbose(LogModule.Common_Service_Restore, String.Format("Skipping {0} snapshots {1}", restoreType, snapshot.SnapshotId));
                    continue;
                }
                
                Log.Verbose(LogModule.Common_Service_Restore, String.Format("Restoring {0} snapshots {1}", restoreType, snapshot.SnapshotId));
                // The nested call restores and deletes this snapshot and every existing snapshot
                // of the type created at or after it. Its response is ignored.
                Restore(new RestoreSnapshotArgs { SnapshotId = snapshot.SnapshotId });
            }

            // Runs after the loop even when no snapshot qualified.
            ScheduledStartupBackend.Clear();

            return new DefaultResponse();
        }

        /// <summary>
        /// Deletes the snapshot row, then its item rows, then both backup folders for this id. If
        /// the first delete fails, the item rows are not touched; if either delete fails, the
        /// folders are kept and false is returned.
        /// </summary>
        private bool DeleteRestoreSnapshot(long snapshotId, RestoreType restoreType)
        {
            if (!DeleteSnapshot(snapshotId) || !DeleteSnapshotEntries(snapshotId, restoreType))
            {
                return false;
            }

            // delete files
            var backupFileDirectory = Path.Combine(_backupFilesPath, snapshotId.ToString());
            FileSystemBackend.DeleteDirectory(backupFileDirectory);

            // delete registry files
            backupFileDirectory = Path.Combine(_backupRegistryPath, snapshotId.ToString());
            FileSystemBackend.DeleteDirectory(backupFileDirectory);
            
            return true;
        }

        private bool DeleteSnapshot(long snapshotId)
        {
            var success = DatabaseService.Delete("RestoreSnapshots",
                new Dictionary<string, string>
                {
                    {RestoreSnapshotsTableColumn.Id.ToString(), snapshotId.ToString()},
                });
            if (!success)
            {
                Log.Error(LogModule.Common_Service_HostServices,"Could not delete restore snapshots, id = " + snapshotId.ToString());
            }
            return success;
        }

        /// <summary>
        /// The startup type uses BootRestoreItems; any other type uses RegistryRestoreItems.
        /// </summary>
        private bool DeleteSnapshotEntries(long snapshotId, RestoreType restoreType)
        {
            var success = restoreType == RestoreType.startup
                ? DatabaseService.Delete("BootRestoreItems",
                    new Dictionary<string, string>
                    {
                        {BootRestoreItemsTableColumn.SnapshotId.ToString(), snapshotId.ToString()}
                    })
                : DatabaseService.Delete("RegistryRestoreItems",
                    new Dictionary<string, string>
                    {
                        {RegistryRestoreItemsTableColumn.SnapshotId.ToString(), snapshotId.ToString()}
                    });
            // A snapshot with no items has no rows to delete, which is no failure.
            if (!success && DatabaseService.SelectCount(restoreType == RestoreType.startup ? "BootRestoreItems" : "RegistryRestoreItems",
                    new Dictionary<string, string> { { BootRestoreItemsTableColumn.SnapshotId.ToString(), snapshotId.ToString() } }) == 0)
            {
                success = true;
            }
            if (!success)
            {
                Log.Error(LogModule.Common_Service_HostServices, String.Format("Could not delete restore snapshots data, snapshot id = {0}, type = {1}", snapshotId, restoreType));
            }

            return success;
        }

        /// <summary>
        /// Exports a whole registry key to a numbered .reg file. An empty key gives an empty
        /// string. A failed export is logged and gives null.
        /// </summary>
        private string BackupItem(RegistryRestoreItem item, long snapshotId)
        {
            // An empty key is not exported: no folder or file is created and the counter is not
            // advanced.
            if (RegistryBackend.IsKeyEmpty("", item.Key))
            {
                return string.Empty;
            }
            var backupKey = Path.Combine(_backupRegistryPath, snapshotId.ToString());
            if (!FileSystemBackend.DirectoryExists(backupKey))
            {
                FileSystemBackend.ForceDirectories(backupKey);
                FileSystemSecurityHelper.RestrictAcl(backupKey);
            }
            string backupFileName;
            // Example: with _regBackupIndex at 0 and "1.reg" already present, the loop tries 1.reg
            // and then 2.reg, leaving the counter at 2. Numbers only rise within a snapshot.
            do
            {
                backupFileName = Path.Combine(backupKey, (++_regBackupIndex).ToString() + ".reg");
            } while (File.Exists(backupFileName));
            
            if (!RegistryBackend.ExportKey(item.Key, backupFileName))
            {
                Log.Error(LogModule.Common_Service_HostServices, String.Format("Failed to export registry key {0} to file {1}", item.Key, backupFileName));
                return null;
            }
            return backupFileName;
        }

        /// <summary>
        /// Both paths are made absolute, and the base gets exactly one trailing separator. A
        /// sibling such as "C:\data\12x" is therefore not inside "C:\data\12", and the base itself
        /// fails the length test. Example: entry "..\13\f" resolves to "C:\data\13\f" and is
        /// rejected.
        /// </summary>
        private static bool IsInsideDirectory(string baseDirectory, string path)
        {
            var fullBase = Path.GetFullPath(baseDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(path);
            return fullPath.Length > fullBase.Length &&
                fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Works on a clone, so the caller's item is left unchanged, and records where the item
        /// will live after its removal. Registry items get the helper's run key as SystemPath,
        /// files are copied into the snapshot folder, service keys are moved to the backup key, and
        /// scheduler items are returned unchanged. Failures throw, and AddItem catches them.
        /// </summary>
        private BootStoreItem BackupItem(BootStoreItem item, long snapshotId)
        {
            var itemData = item.Clone();
            // The helper is resolved from the container here instead of using the injected
            // StartupChangeHelper property.
            var backendHelper = Container.Resolve<StartupChangeHelper>();
            switch (item.Kind)
            {
                case BootStoreItemKind.RegMachine:
                    itemData.SystemPath = backendHelper.LocalMachineRun;
                    break;
                case BootStoreItemKind.RegUser:
                    itemData.SystemPath = backendHelper.CurrentUserRun;
                    break;
                case BootStoreItemKind.FileCommon:
                case BootStoreItemKind.FileUser:
                    var backupBaseDirectory = Path.Combine(_backupFilesPath,snapshotId.ToString());
                    if (!FileSystemBackend.DirectoryExists(backupBaseDirectory))
                    {
                        FileSystemBackend.ForceDirectories(backupBaseDirectory);
                        FileSystemSecurityHelper.RestrictAcl(backupBaseDirectory);
                    }
                    // The copy source is SystemRestore when it is set, otherwise SystemPath.
                    var file = string.IsNullOrEmpty(item.SystemRestore)
                        ? item.SystemPath
                        : item.SystemRestore;
                    // SystemEntry comes from the caller. The containment check rejects any entry
                    // name that would resolve outside the snapshot folder, such as one starting
                    // with "..\".
                    var backupFile = Path.Combine(backupBaseDirectory, itemData.SystemEntry);
                    if (!IsInsideDirectory(backupBaseDirectory, backupFile))
                    {
                        throw new Exception("invalid entry name for file startup item");
                    }
                    // The copy overwrites, so two items with the same entry name in one snapshot
                    // leave only the later copy.
                    if (FileSystemBackend.CopyFile(file, backupFile, true))
                    {
                        itemData.SystemRestore = backupFile;
                    }
                    else
                    {
                        throw new Exception("can't backup file startup item");
                    }
                    break;
                case BootStoreItemKind.Service:
                    // The service key is moved, not copied, into the backup location;
                    // DoRestoreBootItem moves it back from SystemRestore.
                    if (RegistryBackend.MoveKey(Path.Combine(item.SystemPath, item.SystemEntry), true,
                        Path.Combine(StartupDefinitions.RegistryKeyServicesBackup, item.SystemEntry), false, true))
                    {
                        itemData.SystemRestore = Path.Combine(StartupDefinitions.RegistryKeyServicesBackup,
                            itemData.SystemEntry);
                    }
                    else
                    {
                        throw new Exception("can't backup service registry key");
                    }
                    break;
                default:
                    throw new Exception(String.Format("BootStoreItem.Kind: {0} is not supported by RestoreService",
                        item.Kind));
                // In C#, case order has no effect here; scheduler items reach this label despite
                // the default above it and are returned as an unchanged clone.
                case BootStoreItemKind.Scheduler:
                    break; // nothing to do for scheduled tasks
            }
            return itemData;
        }
    }
}
