/*
 * Moves Windows startup entries (startup-folder files, registry Run values, services and Task
 * Scheduler tasks) from the state they are in (CurrentState) to the state chosen for them
 * (OptimizedState). Change picks a per-kind dispatcher from the item's interface; each dispatcher
 * switches on OptimizedState and calls an Enable, Disable, Delay or Remove method that switches on
 * CurrentState, often first bringing the item back to enabled through another of these methods.
 * The backends and settings service arrive by Unity property injection, and setting Container
 * creates the shared MsconfigStartup used to enable and disable entries. LoadUserEnvironment sets
 * the session and the SID that per-user registry paths need, so it has to run before user items
 * change. Scheduler changes store the task XML in SystemRestore, and RestoreSchedulerItem
 * registers that XML again.
 */
namespace Dalrotia.SystemSpeedup.Core.Host.Services.Startup
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.ServiceProcess;
    using System.Xml;
    using Dalrotia.Optimizer.Common.Tools;
    using Dalrotia.SystemSpeedup.Core.Common.Library;
    using Log = Dalrotia.SystemSpeedup.Core.Common.Library.Log;
    using LogModule = Dalrotia.SystemSpeedup.Core.Common.Library.LogModule;
    using Dalrotia.SystemSpeedup.Core.Host.Interfaces;
    using Dalrotia.SystemSpeedup.Core.Services.Interface;
    using Microsoft.Practices.Unity;
    using Microsoft.Win32;
    using Microsoft.Win32.TaskScheduler;

    /// <summary>
    /// The startup change helper.
    /// </summary>
    public class StartupChangeHelper
    {
        /// <summary>
        /// Created and resolved in the Container setter, so it is null until the container has been
        /// injected; every file, registry and service enable or disable goes through it.
        /// </summary>
        private MsconfigStartup _msconfigStartup;

        /// <summary>
        /// Backing field for Container; its setter also fills _msconfigStartup.
        /// </summary>
        private IUnityContainer _container;

        /// <summary>
        /// Passed to the MsconfigStartup constructor when the container registers that type.
        /// </summary>
        private readonly bool _isWin8OrHigher;

        /// <summary>
        /// SID of the user in the loaded session, set by LoadUserEnvironment: empty for session 0,
        /// null before the first load. CurrentUserRun puts it into the HKEY_USERS path.
        /// </summary>
        private string _sid;

        /// <summary>
        /// -1 means the delay setting has not been read yet; GetDelayTimeInMin caches the parsed
        /// value here.
        /// </summary>
        private int _delayInMin = -1; 

        public StartupChangeHelper(bool isWin8OrHigher)
        {
            _isWin8OrHigher = isWin8OrHigher;
        }

        /// <summary>
        /// Restores the scheduler item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>true is ok</returns>
        public bool RestoreSchedulerItem(ISchedulerStartupItem item)
        {
            // Puts back the task recorded in item.SystemRestore. A task removed by the optimizer
            // no longer exists and is created again; any other state overwrites the existing task
            // with the saved XML. Auto is not a valid scheduler state and throws. The method
            // returns true or throws, never false.
            switch (item.CurrentState)
            {
                case BootStoreItemState.DISABLED_BY_OPTIMIZER:
                    RestoreRemovedSchedulerItem(item);
                    break;

                case BootStoreItemState.Auto:
                    throw new Exception("unexpected current state");

                default:
                    // User and logon type come from the saved XML, so the task is registered again
                    // under the account it had when it was saved.
                    var username = GetUserFromXml(item.SystemRestore);
                    var logonType = GetTaskLogonTypeFromXml(item.SystemRestore);
                    this.TaskSchedulerBackend.RegisterTask(item.Path, item.SystemRestore, TaskCreation.CreateOrUpdate, username, null,
                                                           logonType, null);
                    break;
            }

            return true;
        }

        /// <summary>
        /// Changes the scheduler startup state.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>true if it was ok</returns>
        /// <exception cref="System.Exception"></exception>
        private bool ChangeSchedulerStartupState(ISchedulerStartupItem item)
        {
            // Chooses the action from the target state. Each action inspects CurrentState itself,
            // so the same target can need different steps depending on where the task starts. Auto
            // and unknown targets throw, and Change turns the throw into false.
            switch (item.OptimizedState)
            {
                case BootStoreItemState.ENABLED:
                    Log.Verbose(LogModule.BackgroundServices, "Enabling scheduler startup item: " + item.Path);
                    EnableSchedulerItem(item);
                    break;

                case BootStoreItemState.DISABLED_BY_APP:
                    Log.Verbose(LogModule.BackgroundServices, "Disabling scheduler startup item: " + item.Path);
                    DisableSchedulerItem(item);
                    break;

                case BootStoreItemState.DELAYED:
                    Log.Verbose(LogModule.BackgroundServices, "Delaying scheduler startup item: " + item.Path);
                    DelaySchedulerItem(item);
                    break;

                case BootStoreItemState.DISABLED_BY_OPTIMIZER:
                    Log.Verbose(LogModule.BackgroundServices, "Removing scheduler startup item: " + item.Path);
                    RemoveSchedulerItem(item);
                    break;

                default:
                    throw new Exception("unexpected optimized state");
            }

            return true;
        }

        /// <summary>
        /// Removes the scheduler item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <exception cref="System.Exception"></exception>
        private void RemoveSchedulerItem(ISchedulerStartupItem item)
        {
            // Deletes the task but keeps its XML in SystemRestore so RestoreRemovedSchedulerItem
            // can register it again. A task already removed is left alone.
            switch (item.CurrentState)
            {
                case BootStoreItemState.DISABLED_BY_OPTIMIZER:
                    return;

                case BootStoreItemState.Auto:
                    throw new Exception("unexpected current state");

                default:
                    Task task = this.TaskSchedulerBackend.GetTask(item.Path);

                    // A missing task is only logged; the method returns normally, so Change still
                    // reports success.
                    if (task == null)
                    {
                        Log.Error(LogModule.BackgroundServices, "Could not find scheduler task to remove: $" + item.Path);
                        return;
                    }

                    // Every trigger's start boundary is set to midnight tomorrow, e.g. a call made
                    // today gives tomorrow 00:00. A task restored from this XML therefore cannot
                    // fire before then.
                    foreach (Trigger trigger in task.Definition.Triggers)
                    {
                        trigger.StartBoundary = DateTime.Today + TimeSpan.FromDays(1);
                    }

                    // A running instance is stopped before the task is deleted.
                    if (task.IsActive)
                    {
                        task.Stop();
                    }

                    // The XML, including the edited triggers, is read from the definition before
                    // the task is deleted.
                    item.SystemRestore = task.Definition.XmlText;

                    // SystemRestore has to be filled before this delete, because the task cannot
                    // be read afterwards.
                    this.TaskSchedulerBackend.DeleteTask(item.Path);

                    break;
            }
        }

        /// <summary>
        /// Delays the scheduler item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <exception cref="System.Exception"></exception>
        private void DelaySchedulerItem(ISchedulerStartupItem item)
        {
            // Delaying needs an enabled, registered task. A task disabled by the app is enabled
            // first, and a removed one is registered again first; both then continue into the
            // default branch.
            switch (item.CurrentState)
            {
                case BootStoreItemState.DISABLED_BY_APP:
                    EnableSchedulerItem(item);
                    goto default;

                case BootStoreItemState.DELAYED:
                    return;

                case BootStoreItemState.DISABLED_BY_OPTIMIZER:
                    RestoreRemovedSchedulerItem(item);
                    goto default;

                case BootStoreItemState.Auto:
                    throw new Exception("unexpected current state");

                default:
                    // The task is read again after the enable or restore step, so the definition
                    // edited below includes those changes.
                    Task task = this.TaskSchedulerBackend.GetTask(item.Path);

                    if (task == null)
                    {
                        Log.Error(LogModule.BackgroundServices, "Could not find scheduler task to delay: $" + item.Path);
                        return;
                    }

                    // Only triggers that StartupSearchHelper counts as startup triggers are
                    // changed. A delay is raised to the configured minutes but never lowered: with
                    // 5 configured, a 30-second delay becomes 5 minutes and a 10-minute delay
                    // stays 10. Any startup trigger also sets RunOnlyIfIdle on the whole task.
                    foreach (Trigger trigger in task.Definition.Triggers)
                    {
                        if (StartupSearchHelper.TriggerIsStartupType(trigger))
                        {
                            ITriggerDelay triggerDelay = trigger as ITriggerDelay;

                            if (triggerDelay != null && triggerDelay.Delay < TimeSpan.FromMinutes(GetDelayTimeInMin()))
                            {
                                triggerDelay.Delay = TimeSpan.FromMinutes(GetDelayTimeInMin());
                            }

                            task.Definition.Settings.RunOnlyIfIdle = true;
                        }
                    }

                    // Writes the edited definition back to the scheduler, then keeps the resulting
                    // XML as the restore copy.
                    this.TaskSchedulerBackend.RegisterTaskDefinition(task.Path, task.Definition);

                    item.SystemRestore = task.Xml;

                    break;
            }
        }

        /// <summary>
        /// Reads BootOptimizer/TaskSchedulerDelayTimeInMin once, with a default of "5", and caches
        /// the result. int.TryParse writes 0 when the text does not parse, so bad text is cached as
        /// 0. A stored negative number keeps the cache below zero, so the setting is read again on
        /// every call.
        /// </summary>
        private int GetDelayTimeInMin()
        {
            if (_delayInMin < 0)
            {
                int.TryParse(
                    this.SettingsService
                        .GetValue(new SettingsGetArgs
                        {
                            Section = "BootOptimizer",
                            Key = "TaskSchedulerDelayTimeInMin",
                            Default = 5.ToString()
                        })
                        .Value, out _delayInMin);
            }

            return _delayInMin;
        }

        /// <summary>
        /// Gets the task logon type from XML.
        /// </summary>
        /// <param name="xml">The XML.</param>
        /// <returns>the logon type</returns>
        private TaskLogonType GetTaskLogonTypeFromXml(string xml)
        {
            // The resolver is null, so the loaded XML cannot pull in external resources.
            var xmlDocument = new XmlDocument { XmlResolver = null };
            xmlDocument.LoadXml(xml);

            TaskLogonType result;

            // Follows Task/Principals/Principal/LogonType. The parse ignores case, so
            // "InteractiveToken" yields TaskLogonType.InteractiveToken. A missing element or text
            // that is not an enum name falls back to S4U.
            return !Enum.TryParse(
                    xmlDocument["Task"]?["Principals"]?["Principal"]?["LogonType"]?.InnerText,
                    true,
                    out result)
                   ? TaskLogonType.S4U
                   : result;
        }

        /// <summary>
        /// Gets the user from XML.
        /// </summary>
        /// <param name="xml">The XML.</param>
        /// <returns>The user</returns>
        private string GetUserFromXml(string xml)
        {
            var xmlDocument = new XmlDocument { XmlResolver = null };
            xmlDocument.LoadXml(xml);

            // Returns null when any element on the Task/Principals/Principal/UserId path is
            // missing, for example for a principal that has no UserId element.
            return xmlDocument["Task"]?["Principals"]?["Principal"]?["UserId"]?.InnerText;
        }

        /// <summary>
        /// Restores the removed scheduler item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <exception cref="System.Exception"></exception>
        private void RestoreRemovedSchedulerItem(ISchedulerStartupItem item)
        {
            // Only a task that is not currently registered is created again. States in which the
            // task still exists return without doing anything, and Auto throws.
            switch (item.CurrentState)
            {
                case BootStoreItemState.ENABLED:
                case BootStoreItemState.DISABLED_BY_APP:
                case BootStoreItemState.DELAYED:
                    return;

                case BootStoreItemState.Auto:
                    throw new Exception("unexpected current state");

                case BootStoreItemState.DISABLED_BY_OPTIMIZER:
                default:
                    // Registers through its own TaskService instead of TaskSchedulerBackend, and
                    // with TaskCreation.Create rather than the CreateOrUpdate that
                    // RestoreSchedulerItem uses. No password is given.
                    using (var scheduler = new TaskService())
                    {
                        var username = GetUserFromXml(item.SystemRestore);
                        var logonType = GetTaskLogonTypeFromXml(item.SystemRestore);

                        scheduler.RootFolder.RegisterTask(item.Path, item.SystemRestore, TaskCreation.Create, username, null, logonType);
                    }

                    break;
            }
        }

        /// <summary>
        /// Disables the scheduler item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <exception cref="System.Exception"></exception>
        private void DisableSchedulerItem(ISchedulerStartupItem item)
        {
            // A delayed task goes through EnableSchedulerItem first, which resets its
            // startup-trigger delay and idle condition before it is disabled. A removed task is
            // registered again first. An enabled task goes straight to the default branch.
            switch (item.CurrentState)
            {
                case BootStoreItemState.DISABLED_BY_APP:
                    return;

                case BootStoreItemState.DELAYED:
                    EnableSchedulerItem(item);
                    goto default;

                case BootStoreItemState.DISABLED_BY_OPTIMIZER:
                    RestoreRemovedSchedulerItem(item);
                    goto default;

                case BootStoreItemState.Auto:
                    throw new Exception("unexpected current state");

                default:
                    Task task = this.TaskSchedulerBackend.GetTask(item.Path);

                    if (task == null)
                    {
                        Log.Error(LogModule.BackgroundServices, "Could not find scheduler task to delay: $" + item.Path);
                        return;
                    }
                    
                    // Disabling only clears the task's Enabled setting. The triggers stay, so
                    // enabling later restores the task as it was.
                    task.Definition.Settings.Enabled = false;

                    this.TaskSchedulerBackend.RegisterTaskDefinition(task.Path, task.Definition);

                    item.SystemRestore = task.Xml;

                    break;
            }
        }

        /// <summary>
        /// Enables the scheduler item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <exception cref="System.Exception"></exception>
        private void EnableSchedulerItem(ISchedulerStartupItem item)
        {
            // The switch has no default, so DISABLED_BY_APP and DELAYED continue to the code below
            // just as a restored DISABLED_BY_OPTIMIZER task does.
            switch (item.CurrentState)
            {
                case BootStoreItemState.ENABLED:
                    return;

                case BootStoreItemState.DISABLED_BY_OPTIMIZER:
                    RestoreRemovedSchedulerItem(item);
                    break;

                case BootStoreItemState.Auto:
                    throw new Exception("unexpected current state");
            }

            Task task = this.TaskSchedulerBackend.GetTask(item.Path);

            if (task == null)
            {
                Log.Error(LogModule.BackgroundServices, "Could not find scheduler task to delay: $" + item.Path);
                return;
            }
            
            task.Definition.Settings.Enabled = true;

            // Undoes DelaySchedulerItem. A startup-trigger delay is reset to zero only when it
            // equals the configured minutes exactly, so a trigger that already had 10 minutes,
            // with 5 configured, keeps its 10. RunOnlyIfIdle is cleared for any task with a
            // startup trigger.
            foreach (Trigger trigger in task.Definition.Triggers)
            {
                if (StartupSearchHelper.TriggerIsStartupType(trigger))
                {
                    ITriggerDelay triggerDelay = trigger as ITriggerDelay;

                    if (triggerDelay != null && triggerDelay.Delay == TimeSpan.FromMinutes(GetDelayTimeInMin()))
                    {
                        triggerDelay.Delay = TimeSpan.Zero;
                    }

                    task.Definition.Settings.RunOnlyIfIdle = false;
                }
            }

            // Saves the definition and keeps the new XML as the restore copy.
            this.TaskSchedulerBackend.RegisterTaskDefinition(task.Path, task.Definition);

            item.SystemRestore = task.Xml;
        }

        /// <summary>
        /// Gets or sets the container.
        /// </summary>
        /// <value>
        /// The container.
        /// </value>
        [Dependency]
        public IUnityContainer Container
        {
            // Unity fills this because of the Dependency attribute.
            get
            {
                return _container;
            }

            set
            {
                // MsconfigStartup is registered as a container-controlled singleton built with
                // _isWin8OrHigher, then resolved once. Assigning a different container repeats
                // both steps and replaces _msconfigStartup.
                _container = value;

                _container.RegisterType<MsconfigStartup>(
                    new ContainerControlledLifetimeManager(), new InjectionConstructor(_isWin8OrHigher));

                _msconfigStartup = _container.Resolve<MsconfigStartup>();
            }
        }

        /// <summary>
        /// Gets or sets the file system backend.
        /// </summary>
        /// <value>
        /// The file system backend.
        /// </value>
        [Dependency]
        public IFileSystemBackend FileSystemBackend { get; set; }

        /// <summary>
        /// Gets or sets the registry backend.
        /// </summary>
        /// <value>
        /// The registry backend.
        /// </value>
        [Dependency]
        public IRegistryBackend RegistryBackend { get; set; }

        /// <summary>
        /// Gets or sets the services backend.
        /// </summary>
        /// <value>
        /// The services backend.
        /// </value>
        [Dependency]
        public IServicesBackend ServicesBackend { get; set; }

        /// <summary>
        /// Gets or sets the user mode helper backend.
        /// </summary>
        /// <value>
        /// The user mode helper backend.
        /// </value>
        [Dependency]
        public IUserModeHelperBackend UserModeHelperBackend { get; set; }

        /// <summary>
        /// Gets or sets the task scheduler backend.
        /// </summary>
        /// <value>
        /// The task scheduler backend.
        /// </value>
        [Dependency]
        public ITaskSchedulerBackend TaskSchedulerBackend { get; set; }

        /// <summary>
        /// Gets or sets the settings service.
        /// </summary>
        /// <value>
        /// The settings service.
        /// </value>
        [Dependency]
        public ISettingsServiceHost SettingsService { get; set; }

        /// <summary>
        /// Loads the user environment.
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        public void LoadUserEnvironment(int sessionId)
        {
            // Points the user-mode helper and MsconfigStartup at the session, then derives the SID
            // from that session's user name. Session 0 gets an empty SID. A failure is logged and
            // swallowed, which leaves any earlier _sid in place.
            try
            {
                this.UserModeHelperBackend.SessionId = sessionId;

               _msconfigStartup.SessionId = sessionId;

                _sid = sessionId > 0 ? this.RegistryBackend.GetSidByUserName(this.UserModeHelperBackend.GetUserName()) : "";
            }
            catch (Exception e)
            {
                Log.Error(
                    LogModule.BackgroundServices, 
                    string.Format("Failed to load environment for session {0}, error = {1}", sessionId, e.Message));
            }
        }

        /// <summary>
        /// Change specified startup item.
        /// </summary>
        /// <param name="startupItem">The startup item</param>
        /// <returns>
        /// True if the item was changed to the optimized state
        /// </returns>
        public bool Change(IStartupItemBase startupItem)
        {
            // The interface checks run in a fixed order, so an object that implements more than
            // one interface goes down the first matching path. Every exception, including the one
            // for an unknown type, is logged here and turned into a false return.
            try
            {
                if (startupItem is IFileStartupItem)
                {
                    return ChangeFileStartupState(startupItem as IFileStartupItem);
                }

                if (startupItem is IRegistryStartupItem)
                {
                    return ChangeRegistryStartupState(startupItem as IRegistryStartupItem);
                }

                if (startupItem is IServiceStartupItem)
                {
                    return ChangeServiceStartupState(startupItem as IServiceStartupItem);
                }

                if (startupItem is ISchedulerStartupItem)
                {
                    return ChangeSchedulerStartupState(startupItem as ISchedulerStartupItem);
                }

                throw new Exception("Unknown startup type");
            }
            catch (Exception e)
            {
                // Service items are logged by ItemName; all other kinds are logged by Title.
                string itemName = startupItem is IServiceStartupItem ? (startupItem as IServiceStartupItem).ItemName : startupItem.Title;

                Log.Error(
                    LogModule.BackgroundServices,
                    string.Format("Can't change {0} \"{1}\" from {2} to {3}, error: {4}",
                        startupItem.GetType().Name, itemName, startupItem.CurrentState, startupItem.OptimizedState, e.Message));
            }

            return false;
        }

        /// <summary>
        /// Change specified file startup item.
        /// </summary>
        /// <param name="item">The startup item</param>
        /// <returns>
        /// True if the item was changed to the optimized state
        /// </returns>
        private bool ChangeFileStartupState(IFileStartupItem item)
        {
            // Same dispatch as for the other kinds. A file item cannot target Auto, so that case
            // throws.
            switch (item.OptimizedState)
            {
                case BootStoreItemState.ENABLED:
                    Log.Verbose(LogModule.BackgroundServices, "Enabling file startup item: " + item.ItemFileName);
                    EnableFileItem(item);
                    break;

                case BootStoreItemState.DISABLED_BY_APP:
                    Log.Verbose(LogModule.BackgroundServices, "Disabling file startup item: " + item.ItemFileName);
                    DisableFileItem(item);
                    break;

                case BootStoreItemState.DELAYED:
                    Log.Verbose(LogModule.BackgroundServices, "Delaying file startup item: " + item.ItemFileName);
                    DelayFileItem(item);
                    break;

                case BootStoreItemState.DISABLED_BY_OPTIMIZER:
                    Log.Verbose(LogModule.BackgroundServices, "Removing file startup item: " + item.ItemFileName);
                    RemoveFileItem(item);
                    break;

                default:
                    throw new Exception("unexpected optimized state");
            }

            return true;
        }

        /// <summary>
        /// Change specified registry startup item.
        /// </summary>
        /// <param name="item">The startup item</param>
        /// <returns>
        /// True if the item was changed to the optimized state
        /// </returns>
        private bool ChangeRegistryStartupState(IRegistryStartupItem item)
        {
            // Registry items support the same four targets as file items, and Auto throws here
            // too.
            switch (item.OptimizedState)
            {
                case BootStoreItemState.ENABLED:
                    Log.Verbose(LogModule.BackgroundServices, "Enabling registry startup item: " + item.Key);
                    EnableRegistryItem(item);
                    break;

                case BootStoreItemState.DISABLED_BY_APP:
                    Log.Verbose(LogModule.BackgroundServices, "Disabling registry startup item: " + item.Key);
                    DisableRegistryItem(item);
                    break;

                case BootStoreItemState.DELAYED:
                    Log.Verbose(LogModule.BackgroundServices, "Delaying registry startup item: " + item.Key);
                    DelayRegistryItem(item);
                    break;

                case BootStoreItemState.DISABLED_BY_OPTIMIZER:
                    Log.Verbose(LogModule.BackgroundServices, "Removing registry startup item: " + item.Key);
                    RemoveRegistryItem(item);
                    break;

                default:
                    throw new Exception("unexpected optimized state");
            }

            return true;
        }

        /// <summary>
        /// Change specified service startup item.
        /// </summary>
        /// <param name="item">The startup item</param>
        /// <returns>
        /// True if the item was changed to the optimized state
        /// </returns>
        private bool ChangeServiceStartupState(IServiceStartupItem item)
        {
            // Unlike the other kinds, services accept Auto as a target, and it is carried out as a
            // switch to manual start through ManualServiceItem.
            switch (item.OptimizedState)
            {
                case BootStoreItemState.ENABLED:
                    Log.Verbose(LogModule.BackgroundServices, "Enabling service startup item: " + item.ItemName);
                    EnableServiceItem(item);
                    break;

                case BootStoreItemState.DISABLED_BY_APP:
                    Log.Verbose(LogModule.BackgroundServices, "Disabling service startup item: " + item.ItemName);
                    DisableServiceItem(item);
                    break;

                case BootStoreItemState.DELAYED:
                    Log.Verbose(LogModule.BackgroundServices, "Delaying service startup item: " + item.ItemName);
                    DelayServiceItem(item);
                    break;

                case BootStoreItemState.Auto:
                    Log.Verbose(LogModule.BackgroundServices, "Manualing service startup item: " + item.ItemName);
                    ManualServiceItem(item);
                    break;

                case BootStoreItemState.DISABLED_BY_OPTIMIZER:
                    Log.Verbose(LogModule.BackgroundServices, "Removing service startup item: " + item.ItemName);
                    RemoveServiceItem(item);
                    break;

                default:
                    throw new Exception("unexpected optimized state");
            }

            return true;
        }

        /// <summary>
        /// Gets the common startup folder location.
        /// </summary>
        public string CommonStartup
        {
            get
            {
                // All-users startup folder as seen by this process.
                return Environment.GetFolderPath(Environment.SpecialFolder.CommonStartup);
            }
        }

        /// <summary>
        /// Gets the user startup folder location.
        /// </summary>
        public string UserStartup
        {
            get
            {
                // An empty string here makes Path.Combine return just the file name, so paths
                // built from it become relative.
                if (this.UserModeHelperBackend == null)
                {
                    return "";
                }
                
                // Resolved through the user-mode helper, so the folder belongs to the session set
                // by LoadUserEnvironment.
                return this.UserModeHelperBackend.GetShlVar(Environment.SpecialFolder.Startup);
            }
        }

        /// <summary>
        /// Gets the common delay load folder location.
        /// </summary>
        private string CommonDelayLoad
        {
            get
            {
                // Folder under the expanded all-users AppData path that holds file items delayed
                // for every user.
                return Path.Combine(Environment.ExpandEnvironmentVariables(StartupDefinitions.GetAppData(false)), "Delay Load for ALL");
            }
        }

        /// <summary>
        /// Gets the user delay load folder location.
        /// </summary>
        private string UserDelayLoad
        {
            get
            {
                // Per-user counterpart of CommonDelayLoad. Variables are expanded by
                // UserModeHelperBackend rather than by Environment.
                return Path.Combine(this.UserModeHelperBackend.ExpandEnvironmentVariables(StartupDefinitions.GetAppData(true)), "Delay Load for Current");
            }
        }

        /// <summary>
        /// Enables the file item.
        /// </summary>
        /// <param name="startupItem">The startup item.</param>
        /// <exception cref="System.Exception">unexpected current state</exception>
        private void EnableFileItem(IFileStartupItem startupItem)
        {
            // Only disabled or delayed files can be enabled; an item already ENABLED throws, and
            // Change reports that as false.
            switch (startupItem.CurrentState)
            {
                case BootStoreItemState.DISABLED_BY_APP:
                    // RegRootKey separates the two scopes: 0 for an all-users file with no
                    // UserName, 1 for a per-user one.
                    _msconfigStartup.EnableEntry(
                        new MsconfigItemInfo
                        {
                            EntityType = MscEntityType.Link, 
                            Name = Path.GetFileName(startupItem.ItemFileName), 
                            RegRootKey = (uint)(string.IsNullOrEmpty(startupItem.UserName) ? 0 : 1),
                            Command = startupItem.ItemFileName,
                            UserName = startupItem.UserName
                        });
                    break;

                case BootStoreItemState.DELAYED:
                    DelayedToEnabled(startupItem);
                    break;

                default:
                    throw new Exception("unexpected current state");
            }
        }

        /// <summary>
        /// Disables the file item.
        /// </summary>
        /// <param name="startupItem">The startup item.</param>
        /// <exception cref="System.Exception">unexpected current state</exception>
        private void DisableFileItem(IFileStartupItem startupItem)
        {
            // A delayed file is first moved back into its startup folder, so the entry disabled
            // below is the one in the startup folder. Other starting states throw.
            switch (startupItem.CurrentState)
            {
                case BootStoreItemState.ENABLED:
                    break;

                case BootStoreItemState.DELAYED:
                    DelayedToEnabled(startupItem);
                    break;

                default:
                    throw new Exception("unexpected current state");
            }

            _msconfigStartup.DisableEntry(
                new MsconfigItemInfo
                {
                    EntityType = MscEntityType.Link,
                    Name = Path.GetFileName(startupItem.ItemFileName),
                    RegRootKey = (uint)(string.IsNullOrEmpty(startupItem.UserName) ? 0 : 1),
                    Command = startupItem.ItemFileName,
                    Path = "",
                    UserName = startupItem.UserName
                });
        }

        /// <summary>
        /// Delays the file item.
        /// </summary>
        /// <param name="startupItem">The startup item.</param>
        /// <exception cref="System.Exception">unexpected current state</exception>
        private void DelayFileItem(IFileStartupItem startupItem)
        {
            // A file disabled by the app is enabled first, so EnabledToDelayed finds it in the
            // startup folder. A file that is already delayed throws.
            switch (startupItem.CurrentState)
            {
                case BootStoreItemState.ENABLED:
                    break;

                case BootStoreItemState.DISABLED_BY_APP:
                    EnableFileItem(startupItem);
                    break;

                default:
                    throw new Exception("unexpected current state");
            }

            EnabledToDelayed(startupItem);
        }

        /// <summary>
        /// Removes the file item.
        /// </summary>
        /// <param name="startupItem">The startup item.</param>
        /// <exception cref="System.Exception">unexpected current state</exception>
        private void RemoveFileItem(IFileStartupItem startupItem)
        {
            // Whatever state the file is in, it is brought back to enabled before being deleted,
            // so no msconfig record or delay-folder copy is left behind.
            switch (startupItem.CurrentState)
            {
                case BootStoreItemState.DISABLED_BY_APP:
                case BootStoreItemState.DELAYED:
                    EnableFileItem(startupItem);
                    // Records the enabled state before the delete, so if the delete throws, the
                    // state that Change logs matches what is on disk.
                    startupItem.CurrentState = BootStoreItemState.ENABLED;
                    break;

                case BootStoreItemState.ENABLED:
                    break;

                default:
                    throw new Exception("unexpected current state");
            }

            this.FileSystemBackend.DeleteFile(startupItem.ItemFileName);
        }

        /// <summary>
        /// Moves the file item from enabled to delayed.
        /// </summary>
        /// <param name="startupItem">The startup item.</param>
        /// <exception cref="System.Exception">failed to move file</exception>
        private void EnabledToDelayed(IFileStartupItem startupItem)
        {
            // Both paths are rebuilt from the file name alone, so the name must be present.
            if (string.IsNullOrEmpty(startupItem.ItemFileName))
            {
                throw new Exception("startup file name is null or empty");
            }

            // No UserName means an all-users file. Such files move between CommonStartup and
            // CommonDelayLoad; per-user files use UserStartup and UserDelayLoad.
            string delayedDir = string.IsNullOrEmpty(startupItem.UserName) ? CommonDelayLoad : UserDelayLoad;

            if (!this.FileSystemBackend.DirectoryExists(delayedDir))
            {
                this.FileSystemBackend.ForceDirectories(delayedDir);
            }

            // For example, an all-users "Tool.lnk" moves from the common startup folder to
            // "...\Delay Load for ALL\Tool.lnk".
            string delayedFile = Path.Combine(delayedDir, Path.GetFileName(startupItem.ItemFileName));
            string enabledFile = Path.Combine(string.IsNullOrEmpty(startupItem.UserName) ? CommonStartup : this.UserStartup, Path.GetFileName(startupItem.ItemFileName));

            if (!this.FileSystemBackend.MoveFile(enabledFile, delayedFile, true))
            {
                throw new Exception("failed to move file");
            }

            // BackupFile points at the delayed copy until DelayedToEnabled moves it back.
            startupItem.BackupFile = delayedFile;
        }

        /// <summary>
        /// Moves the file item from delayed to enabled.
        /// </summary>
        /// <param name="startupItem">The startup item.</param>
        /// <exception cref="System.Exception">failed to move file</exception>
        private void DelayedToEnabled(IFileStartupItem startupItem)
        {
            if (string.IsNullOrEmpty(startupItem.ItemFileName))
            {
                throw new Exception("startup file name is null or empty");
            }

            string delayedFile = Path.Combine(string.IsNullOrEmpty(startupItem.UserName) ? CommonDelayLoad : UserDelayLoad, Path.GetFileName(startupItem.ItemFileName));
            string enabledFile = Path.Combine(string.IsNullOrEmpty(startupItem.UserName) ? CommonStartup : UserStartup, Path.GetFileName(startupItem.ItemFileName));

            // If a file with the same name is already in the startup folder, that file is kept and
            // the delayed copy is deleted instead of moved.
            if (this.FileSystemBackend.FileExists(enabledFile))
            {
                this.FileSystemBackend.DeleteFile(delayedFile);
            }
            else
            {
                if (!this.FileSystemBackend.MoveFile(delayedFile, enabledFile, false))
                {
                    throw new Exception("failed to move file");
                }

                // BackupFile is cleared only when it still names this delayed copy, so a backup
                // set elsewhere is kept.
                if (startupItem.BackupFile == delayedFile)
                {
                    startupItem.BackupFile = string.Empty;
                }
            }
        }

        /// <summary>
        /// Gets the local machine Run.
        /// </summary>
        public string LocalMachineRun
        {
            get
            {
                // Path.Combine joins the hive name and subkey with a backslash, giving
                // "HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Run".
                return Path.Combine(Registry.LocalMachine.Name, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run");
            }
        }

        /// <summary>
        /// Gets the current users Run.
        /// </summary>
        public string CurrentUserRun
        {
            get
            {
                // Reaches the session user's hive through HKEY_USERS\<sid>. Path.Combine skips an
                // empty segment, so with the session-0 SID of "" the result is
                // "HKEY_USERS\SOFTWARE\...\Run".
                return Path.Combine(Registry.Users.Name, _sid, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run");
            }
        }

        /// <summary>
        /// Enables the registry item.
        /// </summary>
        /// <param name="startupItem">The startup item.</param>
        /// <exception cref="System.Exception">unexpected current state</exception>
        private void EnableRegistryItem(IRegistryStartupItem startupItem)
        {
            // Same rules as EnableFileItem: only disabled or delayed values can be enabled, and
            // ENABLED throws.
            switch (startupItem.CurrentState)
            {
                case BootStoreItemState.DISABLED_BY_APP:
                    // The cast to uint wraps these negative literals, -2147483646 to 2147483650
                    // (the same number the service entries pass) and -2147483645 to 2147483651,
                    // choosing between the all-users and per-user cases.
                    _msconfigStartup.EnableEntry(
                        new MsconfigItemInfo
                        {
                            EntityType = MscEntityType.Registry, 
                            Name = startupItem.Title, 
                            RegRootKey = (uint)(string.IsNullOrEmpty(startupItem.UserName) ? -2147483646 : -2147483645), 
                            Path = startupItem.Key, 
                            Command = startupItem.Value,
                            UserName = startupItem.UserName,
                            IsWow64 = startupItem.IsWow64
                        });
                    break;

                case BootStoreItemState.DELAYED:
                    DelayedToEnabled(startupItem);
                    break;

                default:
                    throw new Exception("unexpected current state");
            }
        }

        /// <summary>
        /// Disables the registry item.
        /// </summary>
        /// <param name="startupItem">The startup item.</param>
        /// <exception cref="System.Exception">unexpected current state</exception>
        private void DisableRegistryItem(IRegistryStartupItem startupItem)
        {
            // A delayed value is first moved back into its Run key, so the value disabled below is
            // in the Run key. Any other starting state throws.
            switch (startupItem.CurrentState)
            {
                case BootStoreItemState.ENABLED:
                    break;

                case BootStoreItemState.DELAYED:
                    DelayedToEnabled(startupItem);
                    break;

                default:
                    throw new Exception("unexpected current state");
            }

            _msconfigStartup.DisableEntry(
                new MsconfigItemInfo
                {
                    EntityType = MscEntityType.Registry, 
                    Name = startupItem.Title, 
                    RegRootKey = (uint)(string.IsNullOrEmpty(startupItem.UserName) ? -2147483646 : -2147483645), 
                    Path = startupItem.Key, 
                    Command = startupItem.Value,
                    UserName = startupItem.UserName,
                    IsWow64 = startupItem.IsWow64
                });
        }

        /// <summary>
        /// Delays the registry item.
        /// </summary>
        /// <param name="startupItem">The startup item.</param>
        /// <exception cref="System.Exception">unexpected current state</exception>
        private void DelayRegistryItem(IRegistryStartupItem startupItem)
        {
            // A disabled value is enabled first so that the move below finds it in the Run key. An
            // already delayed value throws.
            switch (startupItem.CurrentState)
            {
                case BootStoreItemState.ENABLED:
                    break;

                case BootStoreItemState.DISABLED_BY_APP:
                    EnableRegistryItem(startupItem);
                    break;

                default:
                    throw new Exception("unexpected current state");
            }

            EnabledToDelayed(startupItem);
        }

        /// <summary>
        /// Removes the registry item.
        /// </summary>
        /// <param name="startupItem">The startup item.</param>
        /// <exception cref="System.Exception">unexpected current state</exception>
        private void RemoveRegistryItem(IRegistryStartupItem startupItem)
        {
            // Like RemoveFileItem, the value is brought back to enabled and that state recorded
            // before the value named Title is deleted from startupItem.Key.
            switch (startupItem.CurrentState)
            {
                case BootStoreItemState.DISABLED_BY_APP:
                case BootStoreItemState.DELAYED:
                    EnableRegistryItem(startupItem);
                    startupItem.CurrentState = BootStoreItemState.ENABLED;
                    break;

                case BootStoreItemState.ENABLED:
                    break;

                default:
                    throw new Exception("unexpected current state");
            }

            this.RegistryBackend.DeleteValue(startupItem.Key, startupItem.Title, startupItem.IsWow64);
        }

        /// <summary>
        /// Moves the registry item from enabled to delayed.
        /// </summary>
        /// <param name="startupItem">The startup item.</param>
        /// <exception cref="System.Exception">failed to move registry value</exception>
        private void EnabledToDelayed(IRegistryStartupItem startupItem)
        {
            // Uses the fixed Run key for the scope, not startupItem.Key. The value named Title
            // moves into the RegistryOptimizerDelayed subkey below that Run key, for example
            // HKLM\...\Run to HKLM\...\Run\<RegistryOptimizerDelayed>.
            string enabledKeyPath = string.IsNullOrEmpty(startupItem.UserName) ? LocalMachineRun : CurrentUserRun;
            string delayedKeyPath = Path.Combine(enabledKeyPath, StartupDefinitions.RegistryOptimizerDelayed);

            if (!this.RegistryBackend.MoveValue(enabledKeyPath, delayedKeyPath, startupItem.Title, startupItem.IsWow64))
            {
                throw new Exception("failed to move registry value");
            }
        }

        /// <summary>
        /// Moves the registry item from delayed to enabled.
        /// </summary>
        /// <param name="startupItem">The startup item.</param>
        /// <exception cref="System.Exception">failed to move registry value</exception>
        private void DelayedToEnabled(IRegistryStartupItem startupItem)
        {
            string enabledKeyPath = string.IsNullOrEmpty(startupItem.UserName) ? LocalMachineRun : CurrentUserRun;
            string delayedKeyPath = Path.Combine(enabledKeyPath, StartupDefinitions.RegistryOptimizerDelayed);

            // If a value with this name is already back in the Run key, it is kept and the delayed
            // copy is deleted. Otherwise the delayed value is moved back, and a failed move
            // throws.
            if (this.RegistryBackend.ValueExists(enabledKeyPath, startupItem.Title, startupItem.IsWow64))
            {
                this.RegistryBackend.DeleteValue(delayedKeyPath, startupItem.Title, startupItem.IsWow64);
            }
            else
            {
                bool moved = this.RegistryBackend.MoveValue(delayedKeyPath, enabledKeyPath, startupItem.Title, startupItem.IsWow64);

                if (!moved)
                {
                    throw new Exception("failed to move registry value");
                }
            }
        }

        /// <summary>
        /// Enables the service item.
        /// </summary>
        /// <param name="startupItem">The startup item.</param>
        /// <exception cref="System.Exception">unexpected current state</exception>
        private void EnableServiceItem(IServiceStartupItem startupItem)
        {
            // The three accepted states all end in the Auto block. DISABLED_BY_APP arrives there
            // after the msconfig enable and is set to Automatic. DELAYED arrives after its delay
            // flag is cleared and skips the start-mode change. An Auto item is simply set to
            // Automatic. ENABLED throws.
            switch (startupItem.CurrentState)
            {
                case BootStoreItemState.DISABLED_BY_APP:
                    _msconfigStartup.EnableEntry(
                        new MsconfigItemInfo
                        {
                            EntityType = MscEntityType.Service, 
                            Name = startupItem.ItemName,
                            RegRootKey = 2147483650u
                        });

                    goto case BootStoreItemState.Auto;

                case BootStoreItemState.DELAYED:
                    DelayedToEnabled(startupItem);

                    goto case BootStoreItemState.Auto;

                case BootStoreItemState.Auto:
                    // CurrentState still holds the original state after a goto, which is what lets
                    // DELAYED skip this step.
                    if (startupItem.CurrentState != BootStoreItemState.DELAYED)
                    {
                        SetServiceStartMode(startupItem, ServiceStartMode.Automatic);
                    }

                    break;

                default:
                    throw new Exception("unexpected current state");
            }
        }

        /// <summary>
        /// Disables the service item.
        /// </summary>
        /// <param name="startupItem">The startup item.</param>
        /// <exception cref="System.Exception">unexpected current state</exception>
        private void DisableServiceItem(IServiceStartupItem startupItem)
        {
            // A delayed service has its delay flag cleared, then goes through the same path as an
            // enabled or Auto service: start mode Disabled first, then the msconfig entry is
            // disabled. DISABLED_BY_APP throws.
            switch (startupItem.CurrentState)
            {
                case BootStoreItemState.DELAYED:
                    DelayedToEnabled(startupItem);

                    goto case BootStoreItemState.ENABLED;

                case BootStoreItemState.ENABLED:
                case BootStoreItemState.Auto:
                    SetServiceStartMode(startupItem, ServiceStartMode.Disabled);

                    _msconfigStartup.DisableEntry(
                        new MsconfigItemInfo
                        {
                            EntityType = MscEntityType.Service,
                            Name = startupItem.ItemName,
                            RegRootKey = 2147483650u
                        });

                    break;

                default:
                    throw new Exception("unexpected current state");
            }
        }

        /// <summary>
        /// Delays the service item.
        /// </summary>
        /// <param name="startupItem">The startup item.</param>
        /// <exception cref="System.Exception">unexpected current state</exception>
        private void DelayServiceItem(IServiceStartupItem startupItem)
        {
            // A disabled service is enabled first, then joins the ENABLED path. Because
            // CurrentState is still DISABLED_BY_APP there, it is set to Automatic a second time.
            // An Auto service is set to Automatic, and an ENABLED one keeps its start mode. All
            // three then get the delay flag.
            switch (startupItem.CurrentState)
            {
                case BootStoreItemState.DISABLED_BY_APP:
                    EnableServiceItem(startupItem);
                    goto case BootStoreItemState.ENABLED;

                case BootStoreItemState.ENABLED:
                case BootStoreItemState.Auto:
                    if (startupItem.CurrentState != BootStoreItemState.ENABLED)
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
        /// Sets the service item to manual start.
        /// </summary>
        /// <param name="startupItem">The startup item.</param>
        /// <exception cref="System.Exception">unexpected current state</exception>
        private void ManualServiceItem(IServiceStartupItem startupItem)
        {
            // Brings a delayed or app-disabled service back to enabled, then sets start mode
            // Manual. An item whose current state is Auto throws, because only ENABLED is handled
            // in the final step.
            switch (startupItem.CurrentState)
            {
                case BootStoreItemState.DELAYED:
                    DelayedToEnabled(startupItem);

                    goto case BootStoreItemState.ENABLED;

                case BootStoreItemState.DISABLED_BY_APP:
                    EnableServiceItem(startupItem);

                    goto case BootStoreItemState.ENABLED;

                case BootStoreItemState.ENABLED:
                    SetServiceStartMode(startupItem, ServiceStartMode.Manual);

                    break;

                default:
                    throw new Exception("unexpected current state");
            }
        }

        /// <summary>
        /// Removes the service item.
        /// </summary>
        /// <param name="startupItem">The startup item.</param>
        private void RemoveServiceItem(IServiceStartupItem startupItem)
        {
            // Stops the service, then deletes its key under
            // HKLM\SYSTEM\CurrentControlSet\Services. No current-state check is made, and the
            // backend results are not checked.
            this.ServicesBackend.StopService(startupItem.ItemName);
            this.RegistryBackend.DeleteKey("", Path.Combine(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services", startupItem.ItemName), true);

            // A shadow-copy-protected service also has a second key, named with ShadowSuffix
            // appended to the service key path, and that key is deleted too.
            if (startupItem.IsShadowCopyProtected)
            {
                this.RegistryBackend.DeleteKey(
                    "", Path.Combine(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services", startupItem.ItemName) + this.ServicesBackend.ShadowSuffix, true);
            }
        }

        /// <summary>
        /// Moves the service item from enabled to delayed.
        /// </summary>
        private void EnabledToDelayed(IServiceStartupItem startupItem)
        {
            // Sets the service's delayed-start flag.
            DelayService(startupItem, true);
        }

        /// <summary>
        /// Moves the service item from delayed to enabled.
        /// </summary>
        private void DelayedToEnabled(IServiceStartupItem startupItem)
        {
            // Clears the service's delayed-start flag.
            DelayService(startupItem, false);
        }

        /// <summary>
        /// Delays the specified service.
        /// </summary>
        /// <param name="startupItem">The startup item.</param>
        private void DelayService(IServiceStartupItem startupItem, bool delayed)
        {
            // The services backend is tried first, but never for shadow-copy-protected services.
            // When it is skipped or returns false, DelayedAutoStart is written directly as a
            // DWORD, 1 to delay and 0 to clear. If the service key is missing, nothing is written
            // and no error is raised.
            if (!startupItem.IsShadowCopyProtected && this.ServicesBackend.DelayService(startupItem.ItemName, delayed))
            {
                return;
            }

            string path = Path.Combine(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services", startupItem.ItemName);

            if (this.RegistryBackend.KeyExists("", path, true))
            {
                this.RegistryBackend.SetValue(path, "DelayedAutoStart", delayed ? 1 : 0, RegistryValueKind.DWord, true);
            }
        }

        /// <summary>
        /// Sets the service startup mode.
        /// </summary>
        /// <param name="startupItem">The startup item.</param>
        /// <param name="startMode">The start mode.</param>
        private void SetServiceStartMode(IServiceStartupItem startupItem, ServiceStartMode startMode)
        {
            // Same fallback as DelayService. The registry Start value takes the ServiceStartMode
            // number directly, e.g. Disabled writes 4 and Manual writes 3. Nothing is written if
            // the service key does not exist.
            if (!startupItem.IsShadowCopyProtected && this.ServicesBackend.SetServiceStartMode(startupItem.ItemName, startMode))
            {
                return;
            }

            string path = Path.Combine(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services", startupItem.ItemName);

            if (this.RegistryBackend.KeyExists("", path, true))
            {
                this.RegistryBackend.SetValue(path, "Start", (uint)startMode, RegistryValueKind.DWord, true);
            }
        }
    }
}
