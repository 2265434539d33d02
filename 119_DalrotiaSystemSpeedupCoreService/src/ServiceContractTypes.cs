// Contract types that the SystemSpeedup code uses and no file declares; enums and delegates that the
// Optimizer's contracts (031) have start from those, enums plus the members the SystemSpeedup code uses.
using System;
using System.Collections.Generic;
using Dalrotia.SystemSpeedup.Core.Common.Library.FileShredder.Model;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public enum CleanerName
    {
        // the cleaners: the device optimization worker's scanners (ScannerCommand) and the defragmenter
        Junk = 0, Registry = 1, Privacy = 2, Defrag = 3, Recycle = 5, Msi = 6,
        // the other names the code gives: ScannerService's licence groups, the master scan's backup items, the UI's statistics names
        Malware = 7, Performance = 8, Storage = 9, BackupSystem = 10, Base = 11, TEMP = 12,
    }

    public enum FilesOrFolders
    {
        File,
        Folder
    }

    [Serializable]
    public enum LicenseFeature
    {
        None = 0,

        OnWatchAutoOptimize,
        PowerModes,
        BootOptimizer,
        BootOptimizerFilters,
        UltraBootOptimizer,
        JunkCleanerAnalyse,
        RegistryCleanerAnalyse,
        PrivacyCleanerAnalyse,
        DefragCleanerAnalyse,
        JunkCleanerAnalyseFull,
        RegistryCleanerAnalyseFull,
        PrivacyCleanerAnalyseFull,
        DefragCleanerAnalyseFull,
        JunkCleanerOptimizeFull,
        RegistryCleanerOptimizeFull,
        PrivacyCleanerOptimizeFull,
        DefragCleanerOptimizeFull,
        AdditionalTools,
        ResultsToggleChecks,
        ResultsExportList,
        ResultsOpenLocation,
        ResultsSearchInGoogle,
        SilentMode,
        RepairAfterScan,
        ShutdownAfterRepair,
        StartupGuardDetails,
        StartupGuardProtectEntries,
        FileShredder,
        CleanerExpertMode,
        DesktopCleanerSettings,
        AdvancedCleanerOptimizeFull,
        OneClickFixFull,
        BootOptimizerFull,
        // used by the SystemSpeedup code, not in the earlier version
        AdvancedBootOptimizer,
        AdvancedCleaner,
        Antimalware,
        ApplicationUpdates,
        Autorun,
        BO_GROUP_POLICY,
        BootAnalyzer,
        BootGuard,
        BootOptimization,
        BootOptimizerProtectMyOptimizations,
        BootProtect,
        CleanerExcludedCategoryOptions,
        Cleaner_ApplicationJunk,
        ContextMenu,
        DEVICE_OPTIMIZATION,
        DEVICE_OPTIMIZATION_PRO,
        Defragmenter,
        DefragmenterDefragmentation,
        DesktopCleanerUnlimitedCleanAges,
        DeviceOptimizerRepairAfterScan,
        DeviceOptimizerShutdownAfterRepair,
        DisableSilentMode,
        ExpertMode,
        FeatureDynamicProfiles,
        FileSystemDefrag,
        FullOptimize,
        GamingMode,
        GamingOptimizer,
        HighBootOptimizer,
        JunkCleaner,
        LargeFileFinder,
        LargeFilesAndOld,
        MainJunkCleaner,
        MainPrivacyCleaner,
        MainRegistryCleaner,
        ModeSwitching,
        MonitoringTool,
        MultifileCleaner,
        MultifilePrivacy,
        NONE,
        OPTIMIZE_POWER_PROFILES,
        OneClickFixFullMode,
        OptimizeFeature,
        PRIVACY_OPTIMIZATION,
        PRIVACY_OPTIMIZATION_PRO,
        ProcessExplorer,
        Realtime,
        RecycleBinCleanerAnalyse,
        RecycleBinCleanerAnalyseFull,
        RepairJunk,
        RepairPrivacy,
        RepairRegistry,
        Repair_RepairOrQuarantine,
        ScannerFullMode,
        SecureDataClear,
        SelectivePrivacy,
        Services,
        ShredderToolsAccess,
        ShutdownAfterCleaning,
        SmartDeframenter,
        SpeedUpMalwarePrivacyJunkAnalysis,
        SpeedUpPerformanceAnalysis,
        SpeedUpStorageAnalysis,
        StartUpGuardForEveryone,
        Startup,
        StartupGuard,
        StartupGuardAdvanced,
        StartupItems,
        StartupManagementOptimizeSetting,
        SystemCare,
        SystemtoolsBoard,
        Tools,
        ToolsAccess,
        Tools_ToolsBoard,
        Ultra,
    }

    [Serializable]
    public enum LicenseFeatureAvailable
    {
        Yes,
        NoVisible,
        /// <summary>
        /// Use the member names as they stand, because serialized values rely on them.
        /// </summary>
        HoHidden,
        // used by the SystemSpeedup code, not in the earlier version: other names for the same answers
        // (available / not available / not decided), so a value set under one name reads the same under another
        Available = Yes,
        Disabled = NoVisible,
        Enabled = Yes,
        Full = Yes,
        LicenseFeatureAvailable = Yes,
        LicenseFeatureNotAvailable = NoVisible,
        LicenseFeatureUndecided = 3,
        Limited = NoVisible,
        No = NoVisible,
        None = NoVisible,
        NotTested = LicenseFeatureUndecided,
        True = Yes,
    }

    [Serializable]
	public enum LicenseProduct
	{
		Free  = 0x1,
        Pro   = 0x2,
        // used by the SystemSpeedup code, not in the earlier version
        Flex = 3,
        // the host's free and paid tiers: the feature store keys its tables by the Free (1) and Pro (2) ids
        LicenseTunerFree = Free,
        LicenseTunerPro = Pro,
        MacDevice = 6,
        None = 7,
        Premium = 8,
        StandardPaid = 9,
        Trial = 10,
    }

    [Serializable]
    public enum MasterScannerMode
    {
        OneClickFix = 0,
        Advanced = 1,
        // used by the SystemSpeedup code, not in the earlier version
        Auto = 2,
        Cleaner = 3,
        ClickFix = 4,
        Full = 5,
        MODE_COMPLETECHECK = 6,
        Manual = 7,
        MasterScannerModeScan = 8,
        OnAccess = 9,
        OneClick = 10,
        PreOptimization = 11,
        QuickScan = 12,
    }

    [Serializable]
    public enum MasterServiceScanner
    {
        PcIssues = 0,
        JunkFiles = 1,
        MoreSpace = 2,
        BootOptimization = 3,
        // used by the SystemSpeedup code, not in the earlier version
        BackUp = 4,
        BootSpeedup = 5,
        Cleaner = 6,
        PrivacyCleaner = 7,
        Registry = 8,
    }

    public enum MixpanelEventKey
    {
        None = 0,
        Section,
        Source,
        Target,
        Product,
        Reason,
        Data,
        // used by the SystemSpeedup code, not in the earlier version
        Action,
        CalculateTimeValue,
        CleanupKind,
        Duration,
        Error_identifier,
        FeatureUsedKey,
        GamingBoosterType,
        Href,
        MouseEventTypeKey,
        Names,
        PopupKey,
        RTOAverageBoostValue,
        RTOMedianBoostValue,
        RTOboostValueAverage,
        RTOboostValueMedian,
        Type,
        Unknown,
        UpdateResult,
        UpdateType,
        checked_items_found,
        checked_space_found,
        junk_files_found,
        mode,
        privacy_traces_found,
        registry_items_found,
        startup_programs_found,
        total_items_found,
        total_space_found,
        Value,
    }

    public enum MixpanelEventName
    {
        ShowScreen,
        ButtonClick,
        AppOpened,
        ErrorReport,
        ShowAdvertisment,
        AdvertismentClick,
        General,
        ActiveProduct,
        // used by the SystemSpeedup code, not in the earlier version
        CalculateTime,
        FeatureUsed,
        LargeFileFinderAction,
        Optimized,
        SpeedupStatistics,
        SpotlightUpdateResult,
        StatisticsNames,
        SystemCare,
        SystemSpeedupEvent,
        UserClicked,
        quick_optimizer_finished_scan,
        // the UI's names for the host's events
        AdvertismentShow = ShowAdvertisment,
        AppOpen = AppOpened,
        Error = ErrorReport,
        Screen = ShowScreen,
        ScreenShow = ShowScreen,
    }

    public enum PowerMode 
    {
        Unknown,
        Windows,
        Eco,
        Speed,
        // used by the SystemSpeedup code, not in the earlier version
        Balanced,
        BatteryBoost,
        Custom,
        HighPerformance,
        MAXIMUM_PERFORMANCE,
        MaxPerformance,
        NONE,
        PowerSaver,
    }

    public enum PowerState
    {
        Balanced
    }

    /// <summary>Boot optimizer groups (0 generic, 1 run key, 2 startup folder, 3 service, 4/5 tasks) as item kinds: the
    /// first field of a Boot exclusion record ("group;title;location"), which the boot scan (095) and the results page (140) share.</summary>
    public static class BootOptimizerGroups
    {
        public static int Of(BootStoreItemKind kind)
        {
            switch (kind)
            {
                case BootStoreItemKind.AutorunAll: case BootStoreItemKind.AutorunCurrent: case BootStoreItemKind.RunKey: case BootStoreItemKind.RegMachine: case BootStoreItemKind.RegUser: return 1;
                case BootStoreItemKind.StartupAll: case BootStoreItemKind.StartupCurrent: case BootStoreItemKind.File: case BootStoreItemKind.FileCommon: case BootStoreItemKind.FileUser: return 2;
                case BootStoreItemKind.Service: return 3;
                case BootStoreItemKind.Scheduler: case BootStoreItemKind.AutorunsTask: return 5;
                default: return 0;
            }
        }
    }

    /// <summary>The Windows power scheme of a mode (the system tools board's switch); the other modes take Balanced.</summary>
    public static class PowerModeConsts
    {
        public const string GuidPowerSaver = "{A1841308-3541-4FAB-BC81-F71556F20B4A}";
        public const string GuidHighPerformance = "{8C5E7FDA-E8BF-4A96-9A85-A6E23A8C635C}";
        public const string GuidBalanced = "{381B4222-F694-41F0-9685-FF5BB260DF2E}";

        public static string PowerModeToGuid(PowerMode powerMode) =>
            powerMode == PowerMode.PowerSaver || powerMode == PowerMode.Eco ? GuidPowerSaver
            : powerMode == PowerMode.HighPerformance || powerMode == PowerMode.Speed ? GuidHighPerformance
            : GuidBalanced;
    }

    public enum RealTimeOptimizerSettingsLists
    {
        AlwaysBoostList,
        AlwaysThrottleList,
        BoostNoThrottleList,
        HardcodedExcludeList,
        UserExcludeList
    }

    public enum RestoreType
    {
        Cleaner,
        Optimizer,
        Startup,
        registry,
        startup
    }

    [Serializable]
    public enum ScannerStartPriority
    {
        Low = 0,
        Default = 2,
        High = 3,
        // used by the SystemSpeedup code, not in the earlier version
        Background = 4,
        Highest = 5,
        Lowest = 6,
        Normal = 7,
    }

    public enum ScheduledTaskId
    {
        BootOptimizerTick,
        DisableSilentMode,
        MaintenanceTask,
        MergeScan,
        MigrateToMsconfigBootOptimizer,
        PeriodicCheckForMaintenance,
        PeriodicMaintenance,
        PeriodicMergeScan,
        SmartMaintenance
    }

    public enum ScheduledTaskType
	{
		OneTime   = 0,
		Periodic  = 1,
		Scheduled = 2,
        // used by the SystemSpeedup code, not in the earlier version
        Control = 3,
        Manual = 4,
        Repeat = 5,
        RunOnce = 6,
        Weekly = 7,
    }

    [Serializable]
	public enum ScoresCommandResult {
		Success = 0,
		Error = 1,
		Busy = 2,
        // used by the SystemSpeedup code, not in the earlier version
        Successful = 3,
    }

    /// <summary>The file search's orders: the host (095) orders by the first eight, the UI's sort commands (140) name them as below.</summary>
    public enum SearchOrder
    {
        DateAsc,
        DateDesc,
        FileNameAsc,
        FileNameDesc,
        FolderAsc,
        FolderDesc,
        SizeAsc,
        SizeDesc,
        FileDate = DateAsc,
        FileDateDesc = DateDesc,
        FileName = FileNameAsc,
        FilePath = FolderAsc,
        FilePathDesc = FolderDesc,
        FileSize = SizeAsc,
        FileSizeDesc = SizeDesc
    }

    public enum SmartStatus
	{
		Good = 0,
		Average = 1,
		Bad = 2,
        Unknown = 3,
        // the host's names (disk health, S.M.A.R.T. attributes, battery) for the four states
        Normal = Good,
        Healthy = Good,
        OK = Good,
        Warning = Average,
        Degraded = Average,
        Critical = Bad,
        Failed = Bad,
        SelfTestFailed = Bad,
        Undefined = Unknown,
        NoData = Unknown,
    }

    public enum StartupState
	{
		None 	 = -1,
		Enabled  =  0,
		Disabled =  1,
		Delayed  =  2,
		Manual   =  3,
		Removed  =  4
	}

    [Serializable]
    public enum StatisticsFilter
    {
        All,
        CheckedOnly,
        // used by the SystemSpeedup code, not in the earlier version
        Checked,
        Cleaner,
        Last,
    }

    public enum StatusTexts
    {
        LauncherStatusScanning = 0,
        LauncherStatusOptimizing,
        LauncherStatusOptimizedBootTimePlural,
        LauncherStatusOptimizedBootTime,
        LauncherStatusOptimized,
        LauncherStatusJunkDetected,
        LauncherStatusAnalyzing,
        LauncherStatusNoJunkDetected,
        LauncherStatusNothingOptimized,
        LauncherStatusAnalyzingDone,
        // used by the SystemSpeedup code, not in the earlier version
        BootOptimizerAnalyseStarted,
        BootOptimizerAnalyze,
        BootOptimizerAnalyzeDone,
        BootOptimizerListChangedPlural,
        BootOptimizerListChangedSingle,
        BootOptimizerOptimizeStart_Count_Title_Description,
        BootOptimizerOptimizeStarted,
        BootOptimizerOptimizeStopMoreItems_Count_Title_Description,
        BootOptimizerOptimizeStopOneItem_Count_Title_Description,
        BootOptimizerOptimizeStopZeroItems_Title_Description,
        BootOptimizerOptimizeSuccess,
        BootOptimizerOptimizeSuccessSingle,
        PendingCleanup,
        PendingScanning,
        RepairFinishedNoJunk,
        RepairTaskFinished,
        STARTUP_OPTIMIZER_SCAN_END,
        STARTUP_OPTIMIZER_SCAN_START,
        ScanningFinishedJunkFoundNeedCleanup,
        ScanningFinishedSystemClean,
        SelectStartupDisabled,
        StartBootOptimize,
        StartBottActive,
        StopBootOptimize,
    }

    [Serializable]
    public enum SystemRestoreCreateStatus
    {
        Idle,
        Starting,
        Finishing,
        // the names the host and the UI give the three states: resting (no restore point being made), starting one, finishing it
        Done = Idle,
        Ready = Idle,
        Undefined = Idle,
        Loading = Starting,
        Processing = Starting,
        Restoring = Finishing,
    }

    public enum SystemRestoreEventType
    {
        
    }

    public enum SystemRestorePointType
    {
        // Windows' RESTORETYPE numbers (CANCELLED_OPERATION for Undo; Manual: CHECKPOINT)
        ApplicationInstall = 0,
        ApplicationUninstall = 1,
        DeviceDriverInstall = 10,
        Manual = 7,
        ModifySettings = 12,
        Undo = 13
    }

    [Serializable]
    public enum SystemRestoreResult
    {
        Success,
        Failed,
        // used by the SystemSpeedup code, not in the earlier version
        Busy,
        Fail,
        OK,
    }

    public enum UserBenefit
    {
        // the benefits chart (140) reads 0, 1, 2; the host (095) asks with Size and Time
        DiskSpaceFreedUp = 0,
        SeconfOfBootTimeSaved = 1,
        IssuesFixed = 2,
        Size = DiskSpaceFreedUp,
        Time = SeconfOfBootTimeSaved,
    }

    [Serializable]
	public enum UtilsDriveType
	{
		Hdd = 0,
		Ssd = 1,
        // the host's and the UI's names for the two
        HDD = Hdd,
        SSD = Ssd,
        SolidState = Ssd,
    }

    [Serializable]
    public enum UtilsGetDrivesFlags
    {
        None     = 0x00000000,
        Ssd      = 0x00000002,
        // used by the SystemSpeedup code, not in the earlier version
        UTILS_GET_DRIVES_FLAG_COMPRESSED = 0x00000004,
    }

    [Serializable]
    public enum UtilsGetDrivesType
    {
        Unknown      = 0,
        NoRootDirectory,
        Removable,
        Fixed,
        Network,
        CDRom,
        Ram,
        // the UI's names for the fixed (hard disk) and removable drives
        Hd = Fixed,
        UTILS_GET_DRIVES_TYPE_NORMAL = Fixed,
        UTILS_GET_DRIVES_TYPE_REMOVEABLE_MEDIA = Removable,
    }

    public delegate void LicenseValidatedEventHandler(object sender);

    public delegate void OnGetListFinished(ExclusionListResponse response);

    public delegate void OnGetRestorePointsListFinished(SystemRestorePointsResponse response);

    public delegate void OnQueryPowerSchemesHandler(List<PowerScheme> result);

    public delegate void OnSwitchCurrentModeHandler(NotificationResult result);

    public delegate void ProgressEventHandler(object sender, DeletionProgressEventArgs e);

    public delegate void ScannerFinishedEventHandler(object sender, ScannerProgressEventArgs e);

    public delegate void ScannerNewStateEventHandler(object sender, EResponse e);

    public delegate void ScannerProgressEventHandler(object sender, ScannerProgressEventArgs e);

    public delegate void ScannerStartedEventHandler(object sender);

    public delegate void SettingsValueChangedEventHandler(object sender, SettingsSetArgs e);

    public delegate void StartedEventHandler(object sender);

    public delegate void OnGetApplicationsListFinished(ApplicationsListResponse response);

    public delegate void OnGetDriverListFinished(DriverListResponse response);

    public delegate void OnQueryCurrentStateHandler(PowerState state);

    public delegate void OnRestoreFinished(DefaultResponse response);

    public delegate void OnUninstallationProgressChanged(UninstallationProgressResponse response);

    public delegate void PartitionShredderDisksEventHandler(object sender, PartitionShredderQueryAllPhysicalDisksEventArgs e);

    public delegate void PartitionShredderFinishedEventHandler(object sender, PartitionShredderFinishedEventArgs e);

    public delegate void PartitionShredderProgressEventHandler(object sender, PartitionShredderProgressEventArgs e);

    public delegate void PartitionShredderStartedEventHandler(object sender);

    public delegate void RunningProcessListEventHandler(RealTimeOptimizerProcessListResponse response);

    public delegate void ToggleOnOffEventHandler(DefaultResponse response);

    public enum SettingsServiceRoot
	{
		Hklm,
		Hkcu,
        // used by the SystemSpeedup code, not in the earlier version
        Current_User = Hkcu,
        HKCU = Hkcu,
        HKLM = Hklm,
        Local_Machine = Hklm,
    }

    [Serializable]
    public enum ManualProductUpdateResult
    {
        NoUpdatesAvailable = 0,
        NewUpdatesAvailable,
        NewUpdatesInstalled,
        NewUpdatesDownloaded,
        UnknownError,
        // used by the SystemSpeedup code, not in the earlier version
        DOWNLOAD_COMPLETED = 6,
        ERROR = 8,
        Failed = 9,
        INSTALL_COMPLETED = 10,
        NoUpdate = 11,
        Outdated = 13,
        Success = 14,
        UPDATE_AVAILABLE = 15,
        UPDATE_DOWNLOADED = 16,
        UPDATE_ERROR = 17,
        // the UI's names for the host's answers
        DownloadCompleted = UPDATE_DOWNLOADED,
        UpdateAvailable = UPDATE_AVAILABLE,
        NoUpdateAvailable = UPDATE_ERROR,
        ConnectFailed = ERROR,
    }

    public enum ResultItemType
    {
        File = 0,
        Registry = 1,
        Database = 2,
        Startup = 3,
        Mixed = 4,
        // used by the SystemSpeedup code, not in the earlier version
        DatabaseResult = 5,
        DatabaseResultItem = 6,
        FileResult = 7,
        FileResultItem = 8,
        MixedResult = 9,
        MixedResultItem = 10,
        RegistryResult = 11,
        RegistryResultItem = 12,
        StartupResult = 13,
        StartupResultItem = 14,
    }

    public enum NotificationResult
    {
        NotDefined = 0,
        OK,
        TimedOut,
        // used by the SystemSpeedup code, not in the earlier version
        GpoOverrideError = 3,
        RestartRequired = 4,
        // the UI's and the proxy's names for a switch that ended
        Completed = OK,
        Success = OK,
    }

    public static class SettingsSections
	{
		public const string Scanner            = "Scanner";
		public const string BootOptimizer      = "BootOptimizer";
		public const string General            = "General";
		public const string Telemetry          = "Telemetry";
		public const string Scheduler          = "Scheduler";
		public const string SystemCare         = "SystemCare";
		public const string Defragmenter       = "Defragmenter";
		public const string UserInterface      = "UserInterface";
		public const string Tools              = "Tools";
		public const string MyA                = "MyA";
		public const string DesktopCleaner     = "DesktopCleaner";
		/// <summary>
		/// This value contains a space, unlike the other sections, and it must stay that way to
		/// match stored data.
		/// </summary>
		public const string PowerProfiles      = "Power Profiles";
		public const string DiskOptimizer      = "DiskOptimizer";
		public const string DiskTools          = "DiskTools";
	}

    /// <summary>Kind of a startup entry; the boot optimizer backend reports it as a number.</summary>
    public enum EntryType { Startup, Service, StartupAll, StartupCurrent, AutorunAll, AutorunCurrent }

    /// <summary>The boot optimizer of Speedup.dll (a Windows host part), as the host calls it.</summary>
    public interface IBootOptimizerBackend
    {
        int Analyze(SpeedupInterface.IBootOptimizerAnalyzeCallback callback, int sessionId);
        int Optimize(SpeedupInterface.BootOptimizerItem item, int newstate);
        int StartDelayed(int sessionId, int kind, bool async);
        int StartOptimize(string backupfile);
        int FinishOptimize();
        int Migrate(int sessionId);
    }
}

// The parts of the Speedup.dll COM interop (namespace SpeedupInterface) that its other members and the host
// code use and no file declares: declarations only (Speedup.dll is a Windows host part).
namespace SpeedupInterface
{
    public enum CleanerItemContent { File, Registry, Database, Startup }

    public enum CleanerItemReason
    {
        reUndefined, reRegFileNotFound, reRegValueNotFound, reRegEmptyKey, reRegUnusedMRU, reRegUnusedRegItem,
        reJunkTemporary, reJunkSizeTooBig, reJunkOrphaned, reRegPrivateData
    }

    /// <summary>Passed through as the component reports it.</summary>
    public enum CleanerItemFormat { }

    /// <summary>The coclass interface of a boot optimizer item.</summary>
    public interface BootOptimizerItem : IBootOptimizerItem { }

    public interface IPrivacyBrowserInfoGetCallback
    {
        void OnInitialize();
        void OnNewItem(string id, string name, string process);
        void OnDeinitialize();
    }

    /// <summary>Coclass interface of the cookie-removal list of Speedup.dll: the domains, comma-separated.</summary>
    public interface CookieRemoveList
    {
        string GetList(int sessionId);
    }
}

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>Key names within the Scanner section (after the Optimizer's ScannerKeys, 031), those the SystemSpeedup code reads.</summary>
    public static class ScannerKeys
    {
        public const string SkipCreatedWithinEnabled = "SkipCreatedWithinEnabled";
        public const string SkipCreatedWithin = "SkipCreatedWithin";
        public const string JunkMergeScan = "JunkMergeScan";
        public const string MergeScan = "MergeScan";
        public const string JunkCleanerIssueScore = "JunkCleanerIssueScore";
        public const string JunkCleanerSizeScore = "JunkCleanerSizeScore";
        public const string JunkCleanerTimestamp = "JunkCleanerTimestamp";
        public const string PrivacyCleanerIssueScore = "PrivacyCleanerIssueScore";
        public const string PrivacyCleanerSizeScore = "PrivacyCleanerSizeScore";
        public const string PrivacyCleanerTimestamp = "PrivacyCleanerTimestamp";
        public const string RegistryCleanerIssueScore = "RegistryCleanerIssueScore";
        public const string RegistryCleanerSizeScore = "RegistryCleanerSizeScore";
        public const string RegistryCleanerTimestamp = "RegistryCleanerTimestamp";
        public const string SecondsSinceLastScan = "SecondsSinceLastScan";
        public const string TotalSystemUpSeconds = "TotalSystemUpSeconds";
    }
}

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>Key names within the SystemCare section (used by 080 and the maintenance task; the stored names the host's OnWatchService reads).</summary>
    public static class SystemCareKeys
    {
        public const string MinNumberOfIssues = "MinNumberOfIssues";
        public const string MinSizeOfJunk = "MinSizeOfJunk";
        public const string MaintenanceMode = "OnWatchMode";
        public const string ShowCleanupResults = "ShowCleanupResults";
    }
}
