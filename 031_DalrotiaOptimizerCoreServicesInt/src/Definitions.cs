using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Dalrotia.Optimizer.Core.Common.Library.FileShredder.Model;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    /// <summary>
    /// Event signatures for the Acp connection and its subscription notifications.
    /// </summary>
    public delegate void AcpServiceConnected(object sender);
    public delegate void AcpSubscriptionNotification(object sender, string verb, string path);

    /// <summary>
    /// The explicit values are part of the contract, so members must not be renumbered. The member
    /// name is used as it stands.
    /// </summary>
    public enum AcpStatusTag
    {
        Gerneral = 0,
        BootTime = 1,
        Junk = 2,
        Task = 3
    }

    /// <summary>
    /// Uses implicit values 0 to 2, so inserting a member in the middle shifts the later values.
    /// </summary>
    [Serializable]
    public enum ConnectSection
    {
        Login,
        Dashboard,
        BuyUrl,
        // Members the code uses.
        Buy,
        // Further names the UI uses.
        NONE, UpdateCheck,
    }
}

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    /// <summary>
    /// Boot-Optimizer mode selection
    /// </summary>
    public enum BootOptimizerMode
    {
        /// <summary>
        /// Normal mode
        /// </summary>
        Normal,
        /// <summary>
        /// High-Performance mode
        /// </summary>
        High,
    }

    /// <summary>
    /// Boot optimization mode
    /// </summary>
    public enum BootOptimizeMode
    {
        /// <summary>
        /// Normal mode
        /// </summary>
        Normal = 0,
        /// <summary>
        /// High-Performance mode
        /// </summary>
        High = 1,
        // Members the code uses.
        Automatic,
        Manual,
        BootOptimize,
        // Further names the UI uses.
        Cleanup, HyperBoost = Automatic,
    }

    /// <summary>
    /// The progress updates reported to UI during boot optimization
    /// </summary>
    public enum BootOptimizationStage
    {
        /// <summary>
        /// Unknown we should never get this
        /// </summary>
        None = 0,
        /// <summary>
        /// We are creating the restore point
        /// </summary>
        CreatingRestorePoint = 1,
        /// <summary>
        /// We are optimizing the startup
        /// </summary>
        StartupOptimization = 2,
        /// <summary>
        /// Running the registered PreDefrag Scripts
        /// </summary>
        PreDefragmentScripts = 3,
        /// <summary>
        /// Defragmentation is running
        /// </summary>
        Defragmentation = 4,
        /// <summary>
        /// Finished state
        /// </summary>
        Finished = 5,
        /// <summary>
        /// The process is being stopped
        /// </summary>
        Cancelling = 6,
        // Names the host and the UI use for the stages above.
        RestorePointCreation = CreatingRestorePoint,
        ItemsOptimization = StartupOptimization,
        Completed = Finished,
        PreDefragmentationScript = PreDefragmentScripts,
        CreateRestorePoint = CreatingRestorePoint, OptimizeStartupItems = StartupOptimization, PreDefragment = PreDefragmentScripts, Defragment = Defragmentation,
    }

    /// <summary>
    /// Boot-Time system state
    /// </summary>
    public enum BootTimeSystemState
    {
        /// <summary>
        /// The Boot-Time system is booting
        /// </summary>
        Booting = 0,

        /// <summary>
        /// The Boot-Time system is running
        /// </summary>
        Running = 1,
        // Members the code uses.
        Ready,
        Unknown
    }

    /// <summary>
    /// Tells whether a boot item was found as is or is in its optimized location.
    /// </summary>
    public enum BootStoreLocation
    {
        Found,
        Optimized,
        // The boot watch's own sets.
        Autostart = 6,
        Ignore = 7,
        // Other names the callers use for the two locations: the scan's found items and the store's two locks.
        Optimizable = Found, System = Found, User = Optimized,
        NOTOPTIMIZED = Found, SystemStartup = Found, App = Found, Main = Found, All = Found, Local = Found,
        OPTIMIZED = Optimized, SystemOptimized = Optimized
    }

    /// <summary>
    /// The values are distinct bits and are meant to be OR-combined, for example 3 means both
    /// SysWow64 and ShadowCopyProtected. They are kept as int constants rather than an enum.
    /// </summary>
    public static class BootStoreItemAttribute
    {
        public const int None = 0;
        public const int SysWow64 = 1;
        public const int ShadowCopyProtected = 2;
    }

    /// <summary>
    /// Uses implicit values, so the member order is significant wherever values are stored.
    /// </summary>
    public enum BootStoreItemState
    {
        Enabled,
        Disabled,
        Delayed,
        Manual,
        Removed,
        // Members the code uses.
        Orig,
        IgnoredByUser,
        BootRestore,
        Missing,
        RunDelayed,
        // A manually started service (the startup search shows it as optimized), and the state an item's original
        // state must have for the item to count as safe.
        Optimized,
        Unchanged,
        BOOT_ENABLED = Enabled,
        BOOT_DISABLED = Disabled,
        BOOT_DELAYED = Delayed,
        BOOT_DELETED = Removed,
        BOOT_MANUAL = Manual,
        // The delayed state under the name the startup search gives it (items in the delay-load folders and key,
        // services with delayed start, and the state it recommends for enabled items).
        OnDemand = Delayed
    }

    public enum BootStoreItemKind
    {
        /// <summary>
        /// Autorun entry of all users
        /// </summary>
        AutorunAll = 0,

        /// <summary>
        /// Autorun entry of current user
        /// </summary>
        AutorunCurrent,

        /// <summary>
        /// Startup item of all users
        /// </summary>
        StartupAll,

        /// <summary>
        /// Startup item of current user
        /// </summary>
        StartupCurrent,

        /// <summary>
        /// Service item
        /// </summary>
        Service,
        // Members the code uses.
        FilePerUser,
        File,
        Registry,
        RegistryPerUser,
        CurrentUserRun,
        LocalMachineRun,
        Shortcut,
        NormalExe,
        RunKey,
        Unknown,
        AutorunsTask,
        ActiveXMachine,
        ShellExecute,
        ShellExecuteMachine
    }

    /// <summary>
    /// Days of the week that can be combined.
    /// </summary>
    [Flags]
    public enum DaysOfWeek
    {
        /// <summary>
        /// The values are single bits, so days combine with OR. For example, Monday | Friday is 17,
        /// and all seven days together are 127.
        /// </summary>
        Monday = 1,
        Tuesday = 2,
        Wednesday = 4,
        Thursday = 8,
        Friday = 16,
        Saturday = 32,
        Sunday = 64,
    }

    /// <summary>
    /// Default setting values.
    /// </summary>
    public static class DefaultValue
    {
        /// <summary>
        /// Settings are stored as strings, so boolean settings use these "0" and "1" values.
        /// </summary>
        public const string No = "0";
        public const string Yes = "1";
    }

    /// <summary>
    /// The module that requested a defragmentation.
    /// </summary>
    public enum DefragRequester
    {
        /// <summary>
        /// The explicit values keep stored or exchanged values stable.
        /// </summary>
        DeviceOptimizer = 0,
        BootOptimizer = 1,
        DiskDefragmenter = 2,
        MyDevice = DeviceOptimizer, Booster = BootOptimizer, Defragmenter = DiskDefragmenter,
        // Members the code uses.
        BootApply,
        // Further names the UI uses.
        OptimizeOSTab, User, Service,
    }

    /// <summary>
    /// Kinds of exclusions.
    /// </summary>
    public enum ExclusionType
    {
        File = 0,
        RegKey = 1,
        CookieKeep = 2,
        CookieRemove = 3,
        Boot = 4,
        // Members the code uses.
        StartupItemGuid = 7,
        FileName,
        RegistryEntryKey,
        DatabaseKey,
        DatabaseValue,
        // The names under which the host, the UI and the scanners ask for the lists above.
        FileSystem = File, FilesIs = File, PrivacyDatabaseValueIs = CookieKeep, RegistryIs = RegKey,
        Registry = RegKey, Cookies = CookieKeep, BootOptimizer = Boot, FileOrFolder = File, FilesAndFolders = File, RemoveCookies = CookieRemove,
    }

    /// <summary>
    /// Keys for direct access to different settings information from Boot Optimizer GUI.
    /// </summary>
    public static class BootOptimizerKeys
    {
        /// <summary>
        /// These constants are settings lookup keys. Renaming a value breaks access to settings
        /// already saved under the old key, though the constant names themselves can be changed.
        /// </summary>
        public const string HideMicrosoftApps = "HideMicrosoft";
        public const string ShowBootTime = "ShowBootTime";

        public const string StartupGuardNotifications = "StartupGuardNotifications";
        public const string StartupGuardNotifyDelay = "StartupGuardNotifyDelay";
        public const string RestartsLeft = "RestartsLeft";
        public const string NumberOfRestarts = "NumberOfRestarts";
        public const string SecondsToRestart = "SecondsToRestart";

        public const string GuardOptimizedEntries = "GuardOptimizedEntries";

        public const string CreateRestorePoint = "CreateRestorePoint";
        public const string ScheduledStartup = "ScheduledStartup";
        public const string Optimized = "Optimized";
    }

    /// <summary>
    /// Keys for direct access to different settings information from General GUI items.
    /// </summary>
    public static class GeneralKeys
    {
        /// <summary>
        /// Changing a value here loses access to existing stored settings under that key.
        /// </summary>
        public const string UILanguage = "UILanguage";
        public const string LicenseType = "LicenseType";
        public const string LicenseCheckPeriod = "LicenseCheckPeriod";
        public const string PopupTest = "PopupTest";
        public const string Updated = "Updated";
        public const string FirstInstall = "FirstInstall";
        public const string ServiceAutoStarted = "ServiceAutoStarted";
        public const string NewFeature = "NewFeature";
        public const string LastPromoFeatureId = "LastPromoFeatureId";
        public const string Installed = "Installed";
    }

    /// <summary>
    /// Keys for direct access to different settings information from Disk Optimizer GUI.
    /// </summary>
    public static class DiskOptimizerKeys
    {
        public const string ActiveProfile = "ActiveProfile";
    }

    /// <summary>
    /// Keys for direct access to different settings information from Desktop Cleaner GUI.
    /// </summary>
    public static class DesktopCleanerKeys
    {
        /// <summary>
        /// These are settings key strings. The values are what get stored.
        /// </summary>
        public const string AccessedDaysOld = "AccessedDaysOld";
        public const string CreatedDaysOld = "CreatedDaysOld";
        public const string ShellContextMenu = "ShellContextMenu";
        public const string CustomBackupFolder = "CustomBackupFolder";
        public const string CustomBackupFolderName = "CustomBackupFolderName";
    }

    [Serializable]
    public enum DesktopCleanerConsolidationType : int
    {
        Documents = 1, 
        Images = 2, 
    } 

    [Serializable]
    public enum DiskExplorerFolder
    {
        Desktop = 0,
        MyDocuments = 1,
        MyMusic = 2,
        MyPictures = 3,
        MyVideos = 4,
        Downloads = 5,
        // Members the code uses.
        Documents,
        Music,
        Pictures,
        Videos,
        // Further names the UI uses.
        Other_Disk,
    }
    [Serializable]
    public enum DiskOptimizerProfilePowerOption
    {
        High = 0,
        Battery = 1,
        Balanced = 2,
        // Members the code uses.
        DoNothing,
        TurnOffTheDisc,
        // Further names the UI uses.
        Custom,
    }

    [Serializable]
    public enum DiskOptimizerProfileVirtualMemory
    {
        SystemManaged = 0,
        NoneSystemManaged = 1,
        Custom = 2,
        // Members the code uses.
        NoPagingFile,
        // Further names the UI uses.
        Automatic = SystemManaged, Manual = Custom,
    }

    [Serializable]
    public enum DiskOptimizerProfileType
    {
        Capacity = 0,
        Reliability = 1,
        Performance = 2,
        Custom = 3,
        AtomicReplace = 4,
        Invalid = -1,
    }

    [Serializable]
    public enum DiskOptimizerShortcut
    {
        VirtualMemory = 0,
        SystemRestore = 1,
        PowerOption = 2,
        // Other names the callers use.
        VIRTUAL_MEMORY = VirtualMemory, RESTORE_POINT = SystemRestore, POWER_PLAN = PowerOption, PowerOptions = PowerOption,
    }

    /// <summary>
    /// Keys needed on DiskTools GUI
    /// </summary>
    public static class DiskToolsKeys
    {
        public const string SmartStatusTest = "SmartStatusTest";
    }

    /// <summary>
    /// Result codes.
    /// </summary>
    [Serializable]
    public enum EResponse
    {
        /// <summary>
        /// Error is 0, so a default-initialized response reads as Error until it is set to Ok. New
        /// members belong at the end to keep the existing values.
        /// </summary>
        Error,
        Ok,
        Denied,
        Finished,
        InProgress,
        Initializing,
        Busy,
        Invalid,
        ConnectionError,
        Cancelling,
        Cancelled,

        // Further states the callers use.
        Unknown, DataManipulated, ScanRequiersConfirmation, NotNeeded, Duplicate, Paused, Idle, None = 19, NotStarted, Clean,
        // The boot optimization's answer when its licence feature is off.
        LicenseDisabled,

        // Other names the callers use for the states above.
        Success = Ok, OK = Ok, SUCCESS = Ok, Succeeded = Ok, Successful = Ok,
        Done = Finished, Completed = Finished, Ready = Finished,
        Failed = Error, Failure = Error, Fail = Error, FAIL = Error, RESPONSE_ERROR = Error, ERROR_INTERNAL = Error, InternalError = Error,
        Running = InProgress, WORKING = InProgress, Processing = InProgress, ServiceInProgress = InProgress, ServiceWorking = InProgress,
        Started = InProgress, Pending = InProgress,
        AlreadyRunning = Busy, PENDING = Busy, RequestSentOtherProcessRunning = Busy,
        InvalidParameter = Invalid, InvalidArgument = Invalid, NotAllowed = Denied,
        Canceling = Cancelling, Canceled = Cancelled, Cancel = Cancelled, CancelSuccess = Cancelled,
    }

    /// <summary>
    /// Delegate for deletion finished events.
    /// </summary>
    public delegate void FinishedEventHandler(object sender, DeletionFinishedEventArgs args);

    /// <summary>
    /// Delegate for a file that the file shredder failed to delete.
    /// </summary>
    public delegate void FileShredderFileFailedHandler(String path, DeletionErrors reason);

    /// <summary>
    /// Boot status event handler
    /// </summary>
    public delegate void BootTimeSystemIsReadyEventHandler(object sender, BootTimeSystemIsReadyEventArgs e);

    /// <summary>
    /// Delegate to optimizer display new item event.
    /// </summary>
    public delegate void BootOptimizerDisplayNewItemEventHandler(BootOptimizerDisplayNewItemArgs args);

    /// <summary>
    /// Delegate to optimizer progress event.
    /// </summary>
    public delegate void BootOptimizerProgressEventHandler(BootOptimizerProgressEventArgs e);

    /// <summary>
    /// Delegate of BootOptimizerStartedEvent. 
    /// </summary>
    public delegate void BootOptimizerStartedEventHandler();

    /// <summary>
    /// Delegate of BootOptimizerFinishedEvent. 
    /// </summary>
    public delegate void BootOptimizerFinishedEventHandler(BootOptimizerFinishedEventArgs e);

    /// <summary>
    /// Delegate to boot scan progress event.
    /// </summary>
    public delegate void BootScanProgressEventHandler(BootScanGetStatusResponse e);

    /// <summary>
    /// Delegate for BootScanStarted Event.
    /// </summary>
    public delegate void BootScanStartedEventHandler();

    /// <summary>
    /// Delegate for BootScanFinished Event.
    /// </summary>
    public delegate void BootScanFinishedEventHandler(bool cancelled);

    /// <summary>
    /// Delegate for BootApplyProgress Event.
    /// </summary>
    public delegate void BootApplyProgressEventHandler(BootOptimizerCommandStatusResponse e);

    /// <summary>
    /// Delegate for BootApplyStarted Event.
    /// </summary>
    public delegate void BootApplyStartedEventHandler();

    /// <summary>
    /// Delegate for BootApplyFinished Event.
    /// </summary>
    public delegate void BootApplyFinishedEventHandler(bool optimized, bool cancelled);


    /// <summary>
    /// Delegate for connection timeout.
    /// </summary>
    public delegate void ConnectionTimeoutEventHandler();

    #region Cleaner Items query delegates

    /// <summary>
    /// Delegate for cleaner item query events. 
    /// </summary>
    public delegate void CleanerItemsQueryAllSubItemsCheckedEventHandler(object sender, EResponse e);

    /// <summary>
    /// Delegate for cleaner item query events. 
    /// </summary>
    public delegate void CleanerItemsQueryCategoryDataEventHandler(object sender, List<CleanerItemsCategoryData> e);

    /// <summary>
    /// Delegate for cleaner item query events. 
    /// </summary>
    public delegate void CleanerItemsQuerySubcategoryDataEventHandler(object sender, List<CleanerItemsSubcategoryItemData> e);

    /// <summary>
    /// Report SubCategory Summary Event
    /// </summary>
    public delegate void CleanerItemsNewSubcategorySummary(object sender, CleanerItemsSubcategoriesSummaryResponse e);


    /// <summary>
    /// Report SubCategory Export Event
    /// </summary>
    public delegate void CleanerItemsNewSubcategoryExport(object sender, List<string> e);

    /// <summary>
    /// Report CleanerBackendSummary Event
    /// </summary>
    public delegate void CleanerBackendSummaryEventHandler(object sender, CleanerBackendSummary e);
    #endregion

}
