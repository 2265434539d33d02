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
        Pro   = 0x2
	}

    [Serializable]
    public enum LicenseFeatureAvailable
    {
        Yes,
        NoVisible,
        /// <summary>
        /// Use the member names as they stand, because serialized values rely on them.
        /// </summary>
        HoHidden
    }

    /// <summary>
    /// Members after None are numbered implicitly from 1. Inserting one shifts the later values,
    /// which breaks persisted or transmitted values.
    /// </summary>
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
        BootOptimizerFull
}

    /// <summary>
    /// Flag values. Ssd is bit 1, so it can be combined with other flags.
    /// </summary>
    [Serializable]
    public enum UtilsGetDrivesFlags
    {
        None     = 0x00000000,
        Ssd      = 0x00000002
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
        Ram
    }

	/// <summary>
	/// Root hives used by the settings service.
	/// </summary>
	public enum SettingsServiceRoot
	{
		Hklm,
		Hkcu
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
        Unknown = 3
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
        CheckedOnly
    }

    [Serializable]
    public enum SystemRestoreCreateStatus
    {
        Idle,
        Starting,
        Finishing
    }

    [Serializable]
    public enum MasterScannerMode
    {
        OneClickFix = 0,
        Advanced = 1
    }

    [Serializable]
    public enum MasterServiceScanner
    {
        PcIssues = 0,
        JunkFiles = 1,
        MoreSpace = 2,
        BootOptimization = 3
    }

    [Serializable]
    public enum ManualProductUpdateResult
    {
        NoUpdatesAvailable = 0,
        NewUpdatesAvailable,
        NewUpdatesInstalled,
        NewUpdatesDownloaded,
        UnknownError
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
        LauncherStatusAnalyzingDone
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
    }

    public enum UserBenefit
    {
        SpaceFreed,
        TimeSaved,
        IssuesFixed
    }
}
