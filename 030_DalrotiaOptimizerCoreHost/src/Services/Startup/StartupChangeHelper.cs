/*
 * Applies a requested startup state (enabled, disabled, delayed, manual or removed) to three kinds
 * of startup items: files in a Startup folder, values under a Run registry key, and services.
 * Change picks a handler by the item's interface and switches on OptimizedState; each target
 * method then switches on CurrentState and chains steps, so a delayed item is restored before it
 * is disabled, and a disabled item is enabled before it is delayed. Enabling and disabling go
 * through MsconfigStartup. Delaying moves files into a "Delay Load" folder, moves registry values
 * into an "Optimizer DelayLoad" subkey, or sets a service's delayed-autostart flag. The Container
 * setter must run first because it creates MsconfigStartup, and LoadUserEnvironment must run
 * before per-user items are changed because it sets the session and the SID. Failures surface as
 * exceptions that Change logs and turns into false.
 */
using System;
using System.IO;
using System.ServiceProcess;
using Dalrotia.Optimizer.Common.Native;
using Dalrotia.Optimizer.Core.Host.Interfaces;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Common.Tools;
using Microsoft.Practices.Unity;
using Microsoft.Win32;

namespace Dalrotia.Optimizer.Core.Host.Services.Startup
{
    public class StartupChangeHelper
    {
        /// <summary>
        /// Assigned only in the Container setter, so it is null until the container has been
        /// injected; every enable or disable goes through it.
        /// </summary>
        private MsconfigStartup _msconfigStartup;

        /// <summary>
        /// Passed as the constructor argument when MsconfigStartup is registered; it is readonly
        /// and set in the constructor, so it already holds its value when Unity injects the
        /// Container property.
        /// </summary>
        private readonly bool _isWin8OrHigher;

        private IUnityContainer _container;
        /// <summary>
        /// The setter does more than store the container: it registers MsconfigStartup as a
        /// per-container singleton built with _isWin8OrHigher, then resolves it into
        /// _msconfigStartup.
        /// </summary>
        [Dependency]
        public IUnityContainer Container
        {
            get
            {
                return _container;
            }

            set
            {
                _container = value;
                // With ContainerControlledLifetimeManager, later resolves from the same container
                // return this same instance, so other code that resolves MsconfigStartup shares
                // its SessionId.
                _container.RegisterType<MsconfigStartup>(
                    (LifetimeManager)new ContainerControlledLifetimeManager(), 
                    new InjectionConstructor(new object[] { _isWin8OrHigher}));
                _msconfigStartup = _container.Resolve<MsconfigStartup>();
            }
        }

        [Dependency]
        public IFileSystemBackend FileSystemBackend { get; set; }

        [Dependency]
        public IRegistryBackend RegistryBackend { get; set; }

        [Dependency]
        public IServicesBackend ServicesBackend { get; set; }
        
        [Dependency]
        public IUserModeHelperBackend UserModeHelperBackend { get; set; }

        /// <summary>
        /// Only records the OS flag; the backends and MsconfigStartup are usable only after Unity
        /// has performed property injection.
        /// </summary>
        public StartupChangeHelper(bool isWin8OrHigher)
        {
            _isWin8OrHigher = isWin8OrHigher;
        }

        /// <summary>
        /// Points both the user-mode helper and MsconfigStartup at the session, and caches the
        /// user's SID, which CurrentUserRun uses to build per-user registry paths.
        /// </summary>
        public void LoadUserEnvironment(int sessionId)
        {
            try
            {
            	UserModeHelperBackend.SessionId = sessionId;
                _msconfigStartup.SessionId = sessionId;
                // Session 0 gives an empty SID. Path.Combine skips empty parts, so CurrentUserRun
                // then becomes "HKEY_USERS\SOFTWARE\...\Run" with no user segment.
                _sid = sessionId > 0 ? RegistryBackend.GetSidByUserName(UserModeHelperBackend.GetUserName()) : "";
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so any assignments made before the failing
                // call stay in effect.
                Log.Error(LogModule.MODULE_BACKEND, string.Format("Failed to load environment for session {0}, error = {1}", sessionId, ex.Message));
            }
        }

        /// <summary>
        /// Returns true only when the matching handler finishes without throwing; any exception,
        /// including an unsupported state, is logged with the item's current and target states and
        /// yields false.
        /// </summary>
        public bool Change(IStartupItemBase startupItem)
        {
            string itemName;
            try
            {
                // Checks run in file, registry, service order, so an object that implements more
                // than one of these interfaces is handled as the first one that matches.
                if (startupItem is IFileStartupItem)
                {
                    return ChangeFileStartupState((IFileStartupItem)startupItem);
                }

                if (startupItem is IRegistryStartupItem)
                {
                    return ChangeRegistryStartupState((IRegistryStartupItem)startupItem);
                }

                if (startupItem is IServiceStartupItem)
                {
                    return ChangeServiceStartupState((IServiceStartupItem)startupItem);
                }

                throw new Exception("Unknown startup type");
            }
            catch (Exception ex)
            {
                // Services are identified in the log by ItemName, and all other items by Title.
                itemName = startupItem is IServiceStartupItem ? ((IServiceStartupItem) startupItem).ItemName : startupItem.Title;
                Log.Error(LogModule.MODULE_BACKEND, string.Format("Can't change {0} \"{1}\" from {2} to {3}, error: {4}",
                    startupItem.GetType().Name, itemName, startupItem.CurrentState, startupItem.OptimizedState, ex.Message));
            }
            return false;
        }

        /// <summary>
        /// File items support enabled, disabled, delayed and deleted targets; any other target,
        /// including BOOT_MANUAL, throws and makes Change return false.
        /// </summary>
        private bool ChangeFileStartupState(IFileStartupItem item)
        {
            switch (item.OptimizedState)
            {
                case BootStoreItemState.BOOT_ENABLED:
                    Log.Verbose(LogModule.MODULE_BACKEND, "Enabling file startup item: " + item.ItemFileName);
                    EnableFileItem(item);
                    break;
                case BootStoreItemState.BOOT_DISABLED:
                    Log.Verbose(LogModule.MODULE_BACKEND, "Disabling file startup item: " + item.ItemFileName);
                    DisableFileItem(item);
                    break;
                case BootStoreItemState.BOOT_DELAYED:
                    Log.Verbose(LogModule.MODULE_BACKEND, "Delaying file startup item: " + item.ItemFileName);
                    DelayFileItem(item);
                    break;
                case BootStoreItemState.BOOT_DELETED:
                    Log.Verbose(LogModule.MODULE_BACKEND, "Remnoving file startup item: " + item.ItemFileName);
                    RemoveFileItem(item);
                    break;
                default:
                    throw new Exception("unexpected optimized state");
            }
            return true;
        }

        /// <summary>
        /// Same target set as file items; only services accept BOOT_MANUAL.
        /// </summary>
        private bool ChangeRegistryStartupState(IRegistryStartupItem item)
        {
            switch (item.OptimizedState)
            {
                case BootStoreItemState.BOOT_ENABLED:
                    Log.Verbose(LogModule.MODULE_BACKEND, "Enabling registry startup item: " + item.Key);
                    EnableRegistryItem(item);
                    break;
                case BootStoreItemState.BOOT_DISABLED:
                    Log.Verbose(LogModule.MODULE_BACKEND, "Disabling registry startup item: " + item.Key);
                    DisableRegistryItem(item);
                    break;
                case BootStoreItemState.BOOT_DELAYED:
                    Log.Verbose(LogModule.MODULE_BACKEND, "Delaying registry startup item: " + item.Key);
                    DelayRegistryItem(item);
                    break;
                case BootStoreItemState.BOOT_DELETED:
                    Log.Verbose(LogModule.MODULE_BACKEND, "Removing registry startup item: " + item.Key);
                    RemoveRegistryItem(item);
                    break;
                default:
                    throw new Exception("unexpected optimized state");
            }
            return true;
        }

        /// <summary>
        /// Services are the only kind that accept BOOT_MANUAL as a target.
        /// </summary>
        private bool ChangeServiceStartupState(IServiceStartupItem item)
        {
            switch (item.OptimizedState)
            {
                case BootStoreItemState.BOOT_ENABLED:
                    Log.Verbose(LogModule.MODULE_BACKEND, "Enabling service startup item: " + item.ItemName);
                    EnableServiceItem(item);
                    break;
                case BootStoreItemState.BOOT_DISABLED:
                    Log.Verbose(LogModule.MODULE_BACKEND, "Disabling service startup item: " + item.ItemName);
                    DisableServiceItem(item);
                    break;
                case BootStoreItemState.BOOT_DELAYED:
                    Log.Verbose(LogModule.MODULE_BACKEND, "Delaying service startup item: " + item.ItemName);
                    DelayServiceItem(item);
                    break;
                case BootStoreItemState.BOOT_MANUAL:
                    Log.Verbose(LogModule.MODULE_BACKEND, "Manualing service startup item: " + item.ItemName);
                    ManualServiceItem(item);
                    break;
                case BootStoreItemState.BOOT_DELETED:
                    Log.Verbose(LogModule.MODULE_BACKEND, "Removing service startup item: " + item.ItemName);
                    RemoveServiceItem(item);
                    break;
                default:
                    throw new Exception("unexpected optimized state");
            }
            return true;
        }


        /// <summary>
        /// The all-users Startup folder as seen by the host process itself.
        /// </summary>
        public string CommonStartup
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.CommonStartup);
            }
        }

        public string UserStartup
        {
            get
            {
                // when UserModeHelperBackend is null, it means that helper is just loading information for services
                if (UserModeHelperBackend == null)
                {
                    return "";
                }
                return UserModeHelperBackend.GetShlVar(Environment.SpecialFolder.Startup);
            }
        }

        /// <summary>
        /// Folder where delayed all-users shortcuts are parked; the path from
        /// GetOptimizerAppData(false) is expanded with the host process's environment.
        /// </summary>
        private string CommonDelayLoad
        {
            get
            {
                return Path.Combine(Environment.ExpandEnvironmentVariables(StartupDefinitions.GetOptimizerAppData(false)), "Delay Load for ALL");
            }
        }

        /// <summary>
        /// Per-user counterpart of CommonDelayLoad; expansion goes through UserModeHelperBackend
        /// instead of Environment, and the backend must be set.
        /// </summary>
        private string UserDelayLoad
        {
            get
            {
                return Path.Combine(UserModeHelperBackend.ExpandEnvironmentVariables(StartupDefinitions.GetOptimizerAppData(true)), "Delay Load for Current");
            }
        }

        /// <summary>
        /// A disabled file item is re-enabled through MsconfigStartup, while a delayed one is moved
        /// back from the delay folder into its Startup folder; other current states throw.
        /// </summary>
        private void EnableFileItem(IFileStartupItem startupItem)
        {
            switch (startupItem.CurrentState)
            {
                case BootStoreItemState.BOOT_DISABLED:
                    // An empty UserName marks an all-users shortcut (CommonLink), and any other
                    // value marks a per-user one (UserLink); the same rule picks the folders in
                    // the delay helpers.
                    _msconfigStartup.EnableEntry(
                        new MsconfigItemInfo
                        {
                            EntityType = MscEntityType.Link,
                            Name = Path.GetFileName(startupItem.ItemFileName),
                            RegRootKey = string.IsNullOrEmpty(startupItem.UserName) ? (uint)StartupType.CommonLink : (uint)StartupType.UserLink,
                            Command = startupItem.ItemFileName,
                            UserName = startupItem.UserName
                        });
                    break;
                case BootStoreItemState.BOOT_DELAYED:
                    DelayedToEnabled(startupItem);
                    break;
                default:
                    throw new Exception("unexpected current state");
            }
        }

        /// <summary>
        /// A delayed item is first moved back into its Startup folder, and then falls through so
        /// MsconfigStartup disables it from there.
        /// </summary>
        private void DisableFileItem(IFileStartupItem startupItem)
        {
            switch (startupItem.CurrentState)
            {
                case BootStoreItemState.BOOT_DELAYED:
                    DelayedToEnabled(startupItem);
                    goto case BootStoreItemState.BOOT_ENABLED;
                case BootStoreItemState.BOOT_ENABLED:
                    _msconfigStartup.DisableEntry(
                        new MsconfigItemInfo
                        {
                            EntityType = MscEntityType.Link,
                            Name = Path.GetFileName(startupItem.ItemFileName),
                            RegRootKey = string.IsNullOrEmpty(startupItem.UserName) ? (uint)StartupType.CommonLink : (uint)StartupType.UserLink,
                            Command = startupItem.ItemFileName,
                            Path = "",
                            UserName = startupItem.UserName
                        });
                    break;
                default:
                    throw new Exception("unexpected current state");
            }
        }

        /// <summary>
        /// A disabled item is first re-enabled through MsconfigStartup, and then moved into the
        /// delay folder like an enabled one.
        /// </summary>
        private void DelayFileItem(IFileStartupItem startupItem)
        {
            switch (startupItem.CurrentState)
            {
                case BootStoreItemState.BOOT_DISABLED:
                    EnableFileItem(startupItem);
                    goto case BootStoreItemState.BOOT_ENABLED;
                case BootStoreItemState.BOOT_ENABLED:
                    EnabledToDelayed(startupItem);
                    break;
                default:
                    throw new Exception("unexpected current state");
            }
        }

        /// <summary>
        /// A disabled or delayed file is first brought back to the enabled state, and then
        /// ItemFileName itself is deleted.
        /// </summary>
        private void RemoveFileItem(IFileStartupItem startupItem)
        {
            switch (startupItem.CurrentState)
            {
                case BootStoreItemState.BOOT_DISABLED:
                case BootStoreItemState.BOOT_DELAYED:
                    EnableFileItem(startupItem);
                    // Updated before the delete, so if DeleteFile throws, the log line in Change
                    // already reports the item as enabled.
                    startupItem.CurrentState = BootStoreItemState.BOOT_ENABLED;
                    goto case BootStoreItemState.BOOT_ENABLED;
                case BootStoreItemState.BOOT_ENABLED:
                    FileSystemBackend.DeleteFile(startupItem.ItemFileName);
                    break;
                default:
                    throw new Exception("unexpected current state");
            }
        }

        /// <summary>
        /// Moves the shortcut from its Startup folder into the matching delay folder and records
        /// where it went.
        /// </summary>
        private void EnabledToDelayed(IFileStartupItem startupItem)
        {
            if (string.IsNullOrEmpty(startupItem.ItemFileName))
            {
                throw new Exception("startup file name is null or empty");
            }
            // The delay folder is created on first use, because the move below needs an existing
            // target directory.
            var src = string.IsNullOrEmpty(startupItem.UserName) ? CommonDelayLoad : UserDelayLoad;
            if (!FileSystemBackend.DirectoryExists(src))
            {
                FileSystemBackend.ForceDirectories(src);
            }
            // Only the file name of ItemFileName is used: with an empty UserName, "...\app.lnk"
            // goes from CommonStartup\app.lnk to CommonDelayLoad\app.lnk.
            var backupFile = Path.Combine(src, Path.GetFileName(startupItem.ItemFileName));
            var srcDir = string.IsNullOrEmpty(startupItem.UserName) ? CommonStartup : UserStartup;
            var itemFile = Path.Combine(srcDir, Path.GetFileName(startupItem.ItemFileName));
            // Passes true to MoveFile here, while the reverse move in DelayedToEnabled passes
            // false.
            if (!FileSystemBackend.MoveFile(
                itemFile,
                backupFile,
                true))
            {
                throw new Exception("failed to move file");
            }
            // Recorded so that DelayedToEnabled can clear it once the file has been moved back.
            startupItem.BackupFile = backupFile;
        }

        /// <summary>
        /// Reverse of EnabledToDelayed: rebuilds both paths from the file name and UserName, and
        /// moves the parked file back into the Startup folder.
        /// </summary>
        private void DelayedToEnabled(IFileStartupItem startupItem)
        {
            if (string.IsNullOrEmpty(startupItem.ItemFileName))
            {
                throw new Exception("startup file name is null or empty");
            }
            var src = string.IsNullOrEmpty(startupItem.UserName) ? CommonDelayLoad : UserDelayLoad;
            var backupFile = Path.Combine(src, Path.GetFileName(startupItem.ItemFileName));
            var dst = string.IsNullOrEmpty(startupItem.UserName) ? CommonStartup : UserStartup;
            var itemFile = Path.Combine(dst, Path.GetFileName(startupItem.ItemFileName));
            if (FileSystemBackend.FileExists(itemFile))
            {
                /* 
                 * This is a rare situation when the user adds new file which has same name as one that had been disabled.
                 * In result Optimizer can't enable it because file backend will fail because of having two similar files.
                 * Currently this isn't expected bahavior and only way to fix it is manually enabling the item and deleting one of them in GUI.
                 */
                FileSystemBackend.DeleteFile(backupFile);
            }
            else
            {
                // The move passes false, and a false result becomes an exception.
                if (!FileSystemBackend.MoveFile(
                    backupFile,
                    itemFile,
                    false))
                {
                    throw new Exception("failed to move file");
                }
                // BackupFile is cleared only when it matches the computed delay path, so a value
                // pointing somewhere else is left as it is.
                if (startupItem.BackupFile == backupFile)
                {
                    startupItem.BackupFile = string.Empty;
                }
            }
        }

        /// <summary>
        /// Set by LoadUserEnvironment and read only by CurrentUserRun; it is null until
        /// LoadUserEnvironment has run.
        /// </summary>
        private string _sid;

        /// <summary>
        /// Registry.LocalMachine.Name is "HKEY_LOCAL_MACHINE", so this yields
        /// "HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Run"; Path.Combine is used
        /// only to join the parts with backslashes.
        /// </summary>
        public string LocalMachineRun
        {
            get
            {
                return Path.Combine(Microsoft.Win32.Registry.LocalMachine.Name, "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run");
            }
        }

        /// <summary>
        /// Builds the Run key under HKEY_USERS\&lt;sid&gt; for the session loaded by
        /// LoadUserEnvironment.
        /// </summary>
        public string CurrentUserRun
        {
            get
            {
                return Path.Combine(Microsoft.Win32.Registry.Users.Name, _sid, "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run");
            }
        }

        /// <summary>
        /// A disabled Run value is re-enabled through MsconfigStartup using its key, command and
        /// WOW64 flag, while a delayed one is moved back from the DelayLoad subkey; other current
        /// states throw.
        /// </summary>
        private void EnableRegistryItem(IRegistryStartupItem startupItem)
        {
            switch (startupItem.CurrentState)
            {
                case BootStoreItemState.BOOT_DISABLED:
                    _msconfigStartup.EnableEntry(
                        new MsconfigItemInfo
                        {
                            EntityType = MscEntityType.Registry,
                            Name = startupItem.Title,
                            RegRootKey = string.IsNullOrEmpty(startupItem.UserName) ? (uint)StartupType.CommonRegistry : (uint)StartupType.UserRegistry,
                            Path = startupItem.Key,
                            Command = startupItem.Value,
                            UserName = startupItem.UserName,
                            IsWow64 = startupItem.IsWow64
                        });
                    break;
                case BootStoreItemState.BOOT_DELAYED:
                    DelayedToEnabled(startupItem);
                    break;
                default:
                    throw new Exception("unexpected current state");
            }
        }

        /// <summary>
        /// A delayed value is first moved back into the Run key, so MsconfigStartup disables it
        /// from its normal location.
        /// </summary>
        private void DisableRegistryItem(IRegistryStartupItem startupItem)
        {
            switch (startupItem.CurrentState)
            {
                case BootStoreItemState.BOOT_DELAYED:
                    DelayedToEnabled(startupItem);
                    goto case BootStoreItemState.BOOT_ENABLED;
                case BootStoreItemState.BOOT_ENABLED:
                    _msconfigStartup.DisableEntry(
                        new MsconfigItemInfo
                        {
                            EntityType = MscEntityType.Registry,
                            Name = startupItem.Title,
                            RegRootKey = string.IsNullOrEmpty(startupItem.UserName) ? (uint)StartupType.CommonRegistry : (uint)StartupType.UserRegistry,
                            Path = startupItem.Key,
                            Command = startupItem.Value,
                            UserName = startupItem.UserName,
                            IsWow64 = startupItem.IsWow64
                        });
                    break;
                default:
                    throw new Exception("unexpected current state");
            }
        }

        /// <summary>
        /// A disabled value is re-enabled first, and then moved into the DelayLoad subkey.
        /// </summary>
        private void DelayRegistryItem(IRegistryStartupItem startupItem)
        {
            switch (startupItem.CurrentState)
            {
                case BootStoreItemState.BOOT_DISABLED:
                    EnableRegistryItem(startupItem);
                    goto case BootStoreItemState.BOOT_ENABLED;
                case BootStoreItemState.BOOT_ENABLED:
                    EnabledToDelayed(startupItem);
                    break;
                default:
                    throw new Exception("unexpected current state");
            }
        }

        /// <summary>
        /// Brings a disabled or delayed value back into its key first, so the delete below targets
        /// the live location.
        /// </summary>
        private void RemoveRegistryItem(IRegistryStartupItem startupItem)
        {
            switch (startupItem.CurrentState)
            {
                case BootStoreItemState.BOOT_DISABLED:
                case BootStoreItemState.BOOT_DELAYED:
                    EnableRegistryItem(startupItem);
                    startupItem.CurrentState = BootStoreItemState.BOOT_ENABLED;
                    goto case BootStoreItemState.BOOT_ENABLED;
                case BootStoreItemState.BOOT_ENABLED:
                    // Deletes the value named Title from the item's own Key, not from the Run path
                    // built by the delay helpers.
                    RegistryBackend.DeleteValue(startupItem.Key, startupItem.Title, startupItem.IsWow64);
                    break;
                default:
                    throw new Exception("unexpected current state");
            }
        }

        /// <summary>
        /// Moves the value named Title from the Run key into its "Optimizer DelayLoad" subkey; an
        /// empty UserName selects HKLM, otherwise the per-user key under the loaded SID.
        /// </summary>
        private void EnabledToDelayed(IRegistryStartupItem startupItem)
        {
            var src = string.IsNullOrEmpty(startupItem.UserName) ? LocalMachineRun : CurrentUserRun;
            var dst = Path.Combine(src, "Optimizer DelayLoad");
            if (!RegistryBackend.MoveValue(src,
                                           dst,
                                           startupItem.Title, startupItem.IsWow64))
            {
                throw new Exception("failed to move registry value");
            }
        }

        /// <summary>
        /// Reverse of EnabledToDelayed for registry items: the value moves from the DelayLoad
        /// subkey back into the Run key.
        /// </summary>
        private void DelayedToEnabled(IRegistryStartupItem startupItem)
        {
            var src = string.IsNullOrEmpty(startupItem.UserName) ? LocalMachineRun : CurrentUserRun;
            var dst = Path.Combine(src, "Optimizer DelayLoad");
            // In this branch no exception is raised, so Change reports success even though only
            // the parked copy was deleted.
            if (RegistryBackend.ValueExists(src, startupItem.Title, startupItem.IsWow64))
            {
                /* 
                 * This is a rare situation when the user adds new registry value which has same name as one that had been disabled.
                 * In result Optimizer can't enable it because registry backend will fail because of having two similar registry values
                 * with same name in different keys (src/dst).
                 * Currently this isn't expected bahavior and only way to fix it is manually enabling the item and deleting one of them in GUI.
                 */
                RegistryBackend.DeleteValue(dst, startupItem.Title, startupItem.IsWow64);
            }
            else
            {
                if (!RegistryBackend.MoveValue(dst,
                                               src,
                                               startupItem.Title, startupItem.IsWow64))
                {
                    throw new Exception("failed to move registry value");
                }
            }
        }

        /// <summary>
        /// Every path ends in the BOOT_MANUAL case, which sets the Automatic start mode unless
        /// CurrentState is BOOT_DELAYED.
        /// </summary>
        private void EnableServiceItem(IServiceStartupItem startupItem)
        {
            switch (startupItem.CurrentState)
            {
                case BootStoreItemState.BOOT_DISABLED:
                    _msconfigStartup.EnableEntry(
                        new MsconfigItemInfo
                        {
                            EntityType = MscEntityType.Service,
                            Name = startupItem.ItemName,
                            RegRootKey = (uint)StartupType.Services
                        });
                    // From disabled, the service is re-enabled through MsconfigStartup and then
                    // falls into the block that sets Automatic.
                    goto case BootStoreItemState.BOOT_MANUAL;
                case BootStoreItemState.BOOT_DELAYED:
                    DelayedToEnabled(startupItem);
                    goto case BootStoreItemState.BOOT_MANUAL;
                // CurrentState is not changed while the cases fall through, so a delayed service
                // only has its delay flag cleared and keeps its start mode, while a disabled or
                // manual service is switched to Automatic.
                case BootStoreItemState.BOOT_MANUAL:
                    if (startupItem.CurrentState != BootStoreItemState.BOOT_DELAYED)
                    {
                        SetServiceStartMode(startupItem, ServiceStartMode.Automatic);
                    }
                    break;
                default:
                    throw new Exception("unexpected current state");
            }
        }

        /// <summary>
        /// A delayed service first has its delay flag cleared, then its start mode is set to
        /// Disabled before MsconfigStartup disables its entry.
        /// </summary>
        private void DisableServiceItem(IServiceStartupItem startupItem)
        {
            switch (startupItem.CurrentState)
            {
                case BootStoreItemState.BOOT_DELAYED:
                    DelayedToEnabled(startupItem);
                    goto case BootStoreItemState.BOOT_ENABLED;
                case BootStoreItemState.BOOT_ENABLED:
                case BootStoreItemState.BOOT_MANUAL:
                    SetServiceStartMode(startupItem, ServiceStartMode.Disabled);
                    _msconfigStartup.DisableEntry(
                        new MsconfigItemInfo
                        {
                            EntityType = MscEntityType.Service,
                            Name = startupItem.ItemName,
                            RegRootKey = (uint)StartupType.Services
                        });
                    break;
                default:
                    throw new Exception("unexpected current state");
            }
        }

        /// <summary>
        /// Delaying needs an automatic service: a disabled one is enabled first, a manual one is
        /// switched to Automatic, and then the delay flag is set.
        /// </summary>
        private void DelayServiceItem(IServiceStartupItem startupItem)
        {
            switch (startupItem.CurrentState)
            {
                case BootStoreItemState.BOOT_DISABLED:
                    EnableServiceItem(startupItem);
                    goto case BootStoreItemState.BOOT_ENABLED;
                case BootStoreItemState.BOOT_ENABLED:
                case BootStoreItemState.BOOT_MANUAL:
                    // From disabled, EnableServiceItem has already set Automatic, and this check
                    // sets it again because CurrentState still reads BOOT_DISABLED.
                    if (startupItem.CurrentState != BootStoreItemState.BOOT_ENABLED)
                    {
                        SetServiceStartMode(startupItem, ServiceStartMode.Automatic);
                    }
                    EnabledToDelayed(startupItem);
                    break;
                default:
                    throw new Exception("unexpected current state");
            }
        }

        /// <summary>
        /// A delayed service loses its delay flag and a disabled one is fully re-enabled
        /// (Automatic), and then both end with the start mode set to Manual.
        /// </summary>
        private void ManualServiceItem(IServiceStartupItem startupItem)
        {
            switch (startupItem.CurrentState)
            {
                case BootStoreItemState.BOOT_DELAYED:
                    DelayedToEnabled(startupItem);
                    goto case BootStoreItemState.BOOT_ENABLED;
                case BootStoreItemState.BOOT_DISABLED:
                    EnableServiceItem(startupItem);
                    goto case BootStoreItemState.BOOT_ENABLED;
                case BootStoreItemState.BOOT_ENABLED:
                    SetServiceStartMode(startupItem, ServiceStartMode.Manual);
                    break;
                default:
                    throw new Exception("unexpected current state");
            }
        }

        /// <summary>
        /// Runs regardless of CurrentState: stops the service and then deletes its key under
        /// HKLM\SYSTEM\CurrentControlSet\Services.
        /// </summary>
        private void RemoveServiceItem(IServiceStartupItem startupItem)
        {
            ServicesBackend.StopService(startupItem.ItemName);
            RegistryBackend.DeleteKey("", Path.Combine(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services", startupItem.ItemName), true);
            if (startupItem.IsShadowCopyProtected)
            {
                // Items that are shadow-copy protected have a second key, named as the service key
                // plus ServicesBackend.ShadowSuffix, which is deleted as well.
                RegistryBackend.DeleteKey("", Path.Combine(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services", startupItem.ItemName) + ServicesBackend.ShadowSuffix, true);
            }
        }

        private void EnabledToDelayed(IServiceStartupItem startupItem)
        {
            DelayService(startupItem, true);
        }

        private void DelayedToEnabled(IServiceStartupItem startupItem)
        {
            DelayService(startupItem, false);
        }

        /// <summary>
        /// Uses the services backend unless the item is shadow-copy protected; if that is skipped
        /// or returns false, it falls back to writing the registry directly.
        /// </summary>
        private void DelayService(IServiceStartupItem startupItem, bool delayed)
        {
            if (!startupItem.IsShadowCopyProtected && ServicesBackend.DelayService(startupItem.ItemName, delayed))
            {
                return;
            }
            // change delay state in registry
            var regKey = Path.Combine(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services", startupItem.ItemName);
            // The DelayedAutoStart value, 1 for delayed and 0 otherwise, is written only if the
            // service key exists; a missing key leaves the state unchanged and raises no error.
            if (RegistryBackend.KeyExists("", regKey, true))
            {
                RegistryBackend.SetValue(regKey, 
                    "DelayedAutoStart", delayed? 1 : 0, RegistryValueKind.DWord, true);
            }
        }

        /// <summary>
        /// Same order as DelayService: first the services backend, then a direct registry write for
        /// protected items or when the backend call fails.
        /// </summary>
        private void SetServiceStartMode(IServiceStartupItem startupItem, ServiceStartMode startMode)
        {
            if (!startupItem.IsShadowCopyProtected && ServicesBackend.SetServiceStartMode(startupItem.ItemName, startMode))
            {
                return;
            }
            // change start mode in registry
            var regKey = Path.Combine(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services", startupItem.ItemName);
            if (RegistryBackend.KeyExists("", regKey, true))
            {
                // ServiceStartMode values are the Windows Start codes, so Automatic is written as
                // 2, Manual as 3 and Disabled as 4.
                RegistryBackend.SetValue(regKey,
                    "Start", (uint)startMode, RegistryValueKind.DWord, true);
            }
        }
    }
}
