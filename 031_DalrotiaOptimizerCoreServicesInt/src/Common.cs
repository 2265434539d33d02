using System;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
	/// <summary>
	/// None is -1 so that the zero value means Enabled. Values may be persisted, so keep the
	/// numbers.
	/// </summary>
	public enum StartupState
	{
		None 	 = -1,
		Enabled  =  0,
		Disabled =  1,
		Delayed  =  2,
		Manual   =  3,
		Removed  =  4
	}

	/// <summary>
	/// Values are explicit. Serialized data depends on 1 for Free and 2 for Pro.
	/// </summary>
	[Serializable]
	public enum LicenseProduct
	{
		Free  = 0x1,
        Pro   = 0x2,
		// Members the code uses.
		Invalid,
        // Further names the UI uses.
        ProfessionalSpeedUp = 0x4, QuaneTo = 0x8,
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
        // Names the host and the UI use for Yes (None: no restriction).
        Available = Yes, Allowed = Yes, Unrestricted = Yes, None = Yes,
    }

    /// <summary>
    /// Members after None are numbered implicitly from 1. Inserting one shifts the later values,
    /// which breaks persisted or transmitted values.
    /// </summary>
    [Serializable]
    public enum LicenseFeature
    {
        None = 0,
        FreeFeature = None,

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
        // Members the code uses.
        OPTIMIZER_BOOT,
        OptimizerPopup,
        HyperBoostAll,
        HyperBoostMaxItems,
        BootOptimizerOureth,
        BootOptimizerProtection,
        BootOptimizerCache,
        OptimizerUsage,
        Ipm,
        Firewall,
        BrowserProtection,
        DuplicateFinder,
        FileEncryption,
        SecureDelete,
        VaultTransfer,
        ExploitProtection,
        RemediateModule,
        RemediateSafe,
        RemediateNormal,
        CleanCategoryGreyOut,
        // Further names the UI uses.
        AccessProTools, Always_On, CleanAdvanced, CleanerAutoRepairFeature, CleanerAutoShutdownFeature, DisableSilentModeOptions, HyperBoost, OptimizeFeature, OptimizerFeature, ScannerFullMode, Tools, ToolsToolbox,
        // Other names the callers use for features above: the power mode switch, and the cleaners' analyses that the
        // scanners (028) ask for as their quick (AnalyseFeature) and full (AnalyseFullFeature) analysis.
        PowerModeSwitching = PowerModes,
        FeatureCleanRegistryQuick = RegistryCleanerAnalyse, FeatureCleanRegistry = RegistryCleanerAnalyseFull,
        FeatureDeleteHistoryQuick = PrivacyCleanerAnalyse, FeatureDeleteHistory = PrivacyCleanerAnalyseFull,
        FeatureDeleteTempFilesQuick = JunkCleanerAnalyse, FeatureDeleteTempFiles = JunkCleanerAnalyseFull,
    }

    /// <summary>
    /// Flag values. Ssd is bit 1, so it can be combined with other flags.
    /// </summary>
    [Serializable]
    public enum UtilsGetDrivesFlags
    {
        None     = 0x00000000,
        Ssd      = 0x00000002,
        // Further names the UI uses.
        IsSsd = Ssd,
    }

    /// <summary>
    /// Implicit numbering from 0 to 6. Keep the order.
    /// </summary>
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
        // The names the drive list uses for the two kinds it lists.
        SecondHardDrive = Removable, FourthHardDrive = Fixed
    }

	/// <summary>
	/// Root hives used by the settings service.
	/// </summary>
	public enum SettingsServiceRoot
	{
		Hklm,
		Hkcu,
		// The names the code uses for the two hives.
		LocalMachine = Hklm,
		CurrentUser = Hkcu
    }

	[Serializable]
	public enum UtilsDriveType
	{
		Hdd = 0,
		Ssd = 1
	}

	public enum SmartStatus
	{
		Good = 0,
		Average = 1,
		Bad = 2,
        Unknown = 3,
		// Members the code uses.
		Warning,
        // Further names the UI uses.
        SmartStatusBad = Bad, SmartStatusGood = Good, SmartStatusUnknown = Unknown, SmartStatusWarning = Warning,
    }

	/// <summary>
	/// The explicit values go over the wire. Busy is 2.
	/// </summary>
	[Serializable]
	public enum ScoresCommandResult {
		Success = 0,
		Error = 1,
		Busy = 2
	}

	/// <summary>
	/// Decides which IScheduledTask fields apply: Period for Periodic, and ScheduledTime with
	/// ScheduledDays for Scheduled.
	/// </summary>
	public enum ScheduledTaskType
	{
		OneTime   = 0,
		Periodic  = 1,
		Scheduled = 2
	}

    [Serializable]
    public enum StatisticsFilter
    {
        All,
        CheckedOnly,
        // Members the code uses.
        FilterChecked,
        Checked,
        // Further names the UI uses.
        LastAutoCleaner, RelevantFlag,
    }

    [Serializable]
    public enum SystemRestoreCreateStatus
    {
        Idle,
        Starting,
        Finishing,
        // Names the code uses for the states above.
        None = Idle,
        FinishingCreate = Finishing,
        StartingCreate = Starting
    }

    [Serializable]
    public enum MasterScannerMode
    {
        OneClickFix = 0,
        Advanced = 1,
        // Members the code uses.
        Scan,
        Full,
        Clean,
        Recommended,
        ActionCenter,
        // Further names the UI uses.
        AnalyzeModeSimple, FixItNow, RepairModeSimple, ScanOnly,
        // Members the code uses.
        Complete, DEFAULT,
    }

    [Serializable]
    public enum MasterServiceScanner
    {
        PcIssues = 0,
        JunkFiles = 1,
        MoreSpace = 2,
        BootOptimization = 3,
        // Members the code uses.
        Database,
        Registry,
        Files,
        Boot,
        // Names the UI uses for the files' found size.
        AdvancedCleaner = Files, Cleaner = Files,
    }

    [Serializable]
    public enum ManualProductUpdateResult
    {
        NoUpdatesAvailable = 0,
        NewUpdatesAvailable,
        NewUpdatesInstalled,
        NewUpdatesDownloaded,
        UnknownError,
        // Members the code uses.
        Error,
        Installed,
        Downloaded,
        NoUpdate,
        UpdateAvailable,
        // Further names the UI uses.
        DOWNLOADED = Downloaded, ERROR = Error, NOUPDATEAVAILABLE = NoUpdate, UPDATEAVAILABLE = UpdateAvailable,
    }

    /// <summary>
    /// Members are numbered from 0 in order, so appending is the only change that keeps existing
    /// values.
    /// </summary>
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
        // Members the code uses.
        StartScanning,
        JunkFilesFound,
        ScanFinishedNoJunkFilesFound,
        StartCleaning,
        RepairFinished,
        RepairFinishedNoFilesDeleted,
        BootOptimizerOptimizeStart,
        BootOptimizerOptimizeStopZeroItems,
        BootOptimizerOptimizeStopOneItem,
        BootOptimizerOptimizeStopItems,
        BootOptimizerAnalyze,
        BootOptimizerAnalyzeDone
    }

    /// <summary>
    /// Value 1 is unused. Default is 2 and High is 3.
    /// </summary>
    [Serializable]
    public enum ScannerStartPriority
    {
        Low = 0,
        Default = 2,
        High = 3,
        // Members the code uses.
        Middle,
        // Members the code uses.
        Background = Low, Interactive = Default, ReadOnly = High,
    }

    public enum UserBenefit
    {
        SpaceFreed,
        TimeSaved,
        IssuesFixed,
        // Names the host and the UI use for the benefits above.
        BootOptimizerBenefit = TimeSaved,
        CleanerSizeBenefit = SpaceFreed,
        FreedupSpaceMb = SpaceFreed, BootTimeMs = TimeSaved,
    }
}
