/*
 * Holds setting key names as string constants, grouped by area into static classes. Because they
 * are const, C# copies each value into every assembly that references it at compile time. Changing
 * a value therefore requires rebuilding those assemblies as well, or they keep using the old
 * string.
 */
namespace Dalrotia.Optimizer.Core.Services.Interface
{
	/// <summary>
	/// Scanner keys that cover repair and shutdown after scans, restore points, skip rules,
	/// category selection, exclusions and defragmentation logging.
	/// </summary>
	public static class ScannerKeys
	{
		public const string RepairAfterScan = "RepairAfterScan";
		public const string ShutdownAfterRepair = "ShutdownAfterRepair";
		public const string CheckLockWhenScan = "CheckLockWhenScan";
		public const string CreateRestorePoint = "CreateRestorePoint";
		public const string SkipCreatedWithinEnabled = "SkipCreatedWithinEnabled";
		public const string SkipCreatedWithin = "SkipCreatedWithin";
		public const string AdvancedSettings = "AdvancedSettings";
		public const string AdditionalLocations = "AdditionalLocations";
		public const string JunkMergeScan = "JunkMergeScan";
		public const string ShowHarmfulCheckConfirmation = "ShowHarmfulCheckConfirmation";
		public const string DefragLogLevel   = "DefragLogLevel";
		public const string DefragDrive      = "DefragDrive";

        public const string JunkSelected = "JunkSelected";
        public const string RegistrySelected = "RegistrySelected";
        public const string PrivacySelected = "PrivacySelected";
        public const string NotifyUnreliableRestorePoints = "NotifyUnreliableRestorePoints";
        public const string ExclusionsExpPeriod = "ExclusionsExpPeriod";
        public const string RemoveDuplicates = "RemoveDuplicates";
        public const string ExcludeCleaned = "ExcludeCleaned";
	}

    /// <summary>
    /// Keys for the file shredder's algorithm and its last military setting.
    /// </summary>
    public static class ToolsKeys
    {
        public const string FileShredderAlgorithm = "FileShredderAlgorithm";
        public const string FileShredderLastMilitary = "FileShredderLastMilitary";
    }
	
	/// <summary>
	/// User interface keys for silent mode and its timeout, and for whether feedback was shown.
	/// </summary>
	public static class UserInterfaceKeys
	{
		public const string SilentMode        = "SilentMode";
		public const string SilentModeOff     = "SilentModeOff";
		public const string SilentModeTimeout = "SilentModeTimeout";
        public const string FeedbackShown = "FeedbackShown";
	}

	/// <summary>
	/// Keys for the on-watch schedule, thresholds and notification period.
	/// </summary>
	public static class SystemCareKeys
	{
		public const string OnWatchEnabled    = "OnWatchEnabled";
		public const string MinNumberOfIssues = "MinNumberOfIssues";
		public const string MinSizeOfJunk     = "MinSizeOfJunk";
		public const string OnWatchPeriod     = "OnWatchPeriod";
		/// <summary>
		/// The constant's name and its value differ: code refers to MaintenanceMode, but the key
		/// string is OnWatchMode.
		/// </summary>
		public const string MaintenanceMode    = "OnWatchMode";
		public const string ShowCleanupResults = "ShowCleanupResults";
		public const string OnWatchNotificationPeriod = "OnWatchNotificationPeriod";
	}

	/// <summary>
	/// Browser data keys for cookies, history, cache, input and session.
	/// </summary>
	public static class PrivacyCleanerKeys
	{
		public const string BrowserCookies    = "BrowserCookies";
		public const string BrowserHistory    = "BrowserHistory";
		public const string BrowserCacheTmp   = "BrowserCacheTmp";
		public const string BrowserInput      = "BrowserInput";
		public const string BrowserSession    = "BrowserSession";
	}

	/// <summary>
	/// Keys for MyA's first check delay and check period.
	/// </summary>
	public static class MyAKeys
	{
		public const string FirstCheckDelay   = "FirstCheckDelay";
        public const string CheckPeriod       = "CheckPeriod";
	}

    /// <summary>
    /// Keys for the Windows mode and power mode values.
    /// </summary>
    public static class PowerProfilesKeys
    {
        public const string WindowsMode = "WindowsMode";
        public const string PowerMode = "PowerMode";
    }
}
