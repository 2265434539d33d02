namespace Dalrotia.SystemSpeedup.UI.Resources.Text {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    public partial class Localization {
        
        public static string RestoreToolRevertStartupTitle {
            get {
                return ResourceManager.GetString("RestoreToolRevertStartupTitle", resourceCulture);
            }
        }
        
        public static string RestoreToolRevertStartupToDate {
            get {
                return ResourceManager.GetString("RestoreToolRevertStartupToDate", resourceCulture);
            }
        }
        
        public static string RestoreToolSuccessBoot {
            get {
                return ResourceManager.GetString("RestoreToolSuccessBoot", resourceCulture);
            }
        }
        
        public static string RestoreToolSuccessRegistry {
            get {
                return ResourceManager.GetString("RestoreToolSuccessRegistry", resourceCulture);
            }
        }
        
        public static string RestoreToolTitle {
            get {
                return ResourceManager.GetString("RestoreToolTitle", resourceCulture);
            }
        }
        
        public static string ResultsTooManySelected {
            get {
                return ResourceManager.GetString("ResultsTooManySelected", resourceCulture);
            }
        }
        
        public static string SaturdayShort {
            get {
                return ResourceManager.GetString("SaturdayShort", resourceCulture);
            }
        }
        
        public static string Save {
            get {
                return ResourceManager.GetString("Save", resourceCulture);
            }
        }
        
        public static string Scan {
            get {
                return ResourceManager.GetString("Scan", resourceCulture);
            }
        }
        
        public static string ScanCanceled {
            get {
                return ResourceManager.GetString("ScanCanceled", resourceCulture);
            }
        }

        public static string ScanFinished {
            get {
                return ResourceManager.GetString("ScanFinished", resourceCulture);
            }
        }
        
        public static string ScannedAreas {
            get {
                return ResourceManager.GetString("ScannedAreas", resourceCulture);
            }
        }
        
        public static string Scanner {
            get {
                return ResourceManager.GetString("Scanner", resourceCulture);
            }
        }
        
        public static string Scanning {
            get {
                return ResourceManager.GetString("Scanning", resourceCulture);
            }
        }
        
        public static string ScanningSelectAll {
            get {
                return ResourceManager.GetString("ScanningSelectAll", resourceCulture);
            }
        }
        
        public static string ScanningSelectAllConfirmation {
            get {
                return ResourceManager.GetString("ScanningSelectAllConfirmation", resourceCulture);
            }
        }
        
        public static string ScanningSelectedHint {
            get {
                return ResourceManager.GetString("ScanningSelectedHint", resourceCulture);
            }
        }
        
        public static string ScanningSelectedTotal {
            get {
                return ResourceManager.GetString("ScanningSelectedTotal", resourceCulture);
            }
        }
        
        public static string ScanNow {
            get {
                return ResourceManager.GetString("ScanNow", resourceCulture);
            }
        }
        
        public static string ScanResultHint {
            get {
                return ResourceManager.GetString("ScanResultHint", resourceCulture);
            }
        }
        
        public static string ScanSettings {
            get {
                return ResourceManager.GetString("ScanSettings", resourceCulture);
            }
        }
        
        public static string Scheduler {
            get {
                return ResourceManager.GetString("Scheduler", resourceCulture);
            }
        }
        
        public static string SchedulerSetText {
            get {
                return ResourceManager.GetString("SchedulerSetText", resourceCulture);
            }
        }
        
        public static string SchedulerText {
            get {
                return ResourceManager.GetString("SchedulerText", resourceCulture);
            }
        }
        
        public static string ScoresCalculating {
            get {
                return ResourceManager.GetString("ScoresCalculating", resourceCulture);
            }
        }
        
        public static string SearchInGoogle {
            get {
                return ResourceManager.GetString("SearchInGoogle", resourceCulture);
            }
        }
        
        public static string Seconds {
            get {
                return ResourceManager.GetString("Seconds", resourceCulture);
            }
        }
        
        public static string SecondsShort {
            get {
                return ResourceManager.GetString("SecondsShort", resourceCulture);
            }
        }
        
        public static string SelectAll {
            get {
                return ResourceManager.GetString("SelectAll", resourceCulture);
            }
        }
        
        public static string SelectAnItemToShowADescription {
            get {
                return ResourceManager.GetString("SelectAnItemToShowADescription", resourceCulture);
            }
        }
        
        public static string Selected {
            get {
                return ResourceManager.GetString("Selected", resourceCulture);
            }
        }
        
        public static string SelectedSizeDescr {
            get {
                return ResourceManager.GetString("SelectedSizeDescr", resourceCulture);
            }
        }
        
        public static string ServiceManager {
            get {
                return ResourceManager.GetString("ServiceManager", resourceCulture);
            }
        }
        
        public static string ServiceManagerOpen {
            get {
                return ResourceManager.GetString("ServiceManagerOpen", resourceCulture);
            }
        }
        
        public static string ServiceManagerText {
            get {
                return ResourceManager.GetString("ServiceManagerText", resourceCulture);
            }
        }
        
        public static string Settings {
            get {
                return ResourceManager.GetString("Settings", resourceCulture);
            }
        }
        
        public static string SettingsAdvancedBrowserSettingsDescription {
            get {
                return ResourceManager.GetString("SettingsAdvancedBrowserSettingsDescription", resourceCulture);
            }
        }
        
        public static string SettingsAppMRU {
            get {
                return ResourceManager.GetString("SettingsAppMRU", resourceCulture);
            }
        }
        
        public static string SettingsAppMRUDescription {
            get {
                return ResourceManager.GetString("SettingsAppMRUDescription", resourceCulture);
            }
        }
        
        public static string SettingsBatteryBoostPowerMode {
            get {
                return ResourceManager.GetString("SettingsBatteryBoostPowerMode", resourceCulture);
            }
        }
        
        public static string SettingsBootOptimizerDescription {
            get {
                return ResourceManager.GetString("SettingsBootOptimizerDescription", resourceCulture);
            }
        }
        
        public static string SettingsBootTime {
            get {
                return ResourceManager.GetString("SettingsBootTime", resourceCulture);
            }
        }
        
        public static string SettingsBootTimeDescription {
            get {
                return ResourceManager.GetString("SettingsBootTimeDescription", resourceCulture);
            }
        }
        
        public static string SettingsBrowser {
            get {
                return ResourceManager.GetString("SettingsBrowser", resourceCulture);
            }
        }
        
        public static string SettingsBrowserCacheTmp {
            get {
                return ResourceManager.GetString("SettingsBrowserCacheTmp", resourceCulture);
            }
        }
        
        public static string SettingsBrowserCacheTmpDescription {
            get {
                return ResourceManager.GetString("SettingsBrowserCacheTmpDescription", resourceCulture);
            }
        }
        
        public static string SettingsBrowserChrome {
            get {
                return ResourceManager.GetString("SettingsBrowserChrome", resourceCulture);
            }
        }
        
        public static string SettingsBrowserChromium {
            get {
                return ResourceManager.GetString("SettingsBrowserChromium", resourceCulture);
            }
        }
        
        public static string SettingsBrowserCookies {
            get {
                return ResourceManager.GetString("SettingsBrowserCookies", resourceCulture);
            }
        }
        
        public static string SettingsBrowserCookiesDescription {
            get {
                return ResourceManager.GetString("SettingsBrowserCookiesDescription", resourceCulture);
            }
        }
        
        public static string SettingsBrowserDescription {
            get {
                return ResourceManager.GetString("SettingsBrowserDescription", resourceCulture);
            }
        }
        
        public static string SettingsBrowserFirefox {
            get {
                return ResourceManager.GetString("SettingsBrowserFirefox", resourceCulture);
            }
        }
        
        public static string SettingsBrowserHistory {
            get {
                return ResourceManager.GetString("SettingsBrowserHistory", resourceCulture);
            }
        }
        
        public static string SettingsBrowserHistoryDescription {
            get {
                return ResourceManager.GetString("SettingsBrowserHistoryDescription", resourceCulture);
            }
        }
        
        public static string SettingsBrowserIExplore {
            get {
                return ResourceManager.GetString("SettingsBrowserIExplore", resourceCulture);
            }
        }
        
        public static string SettingsBrowserInput {
            get {
                return ResourceManager.GetString("SettingsBrowserInput", resourceCulture);
            }
        }
        
        public static string SettingsBrowserInputDescription {
            get {
                return ResourceManager.GetString("SettingsBrowserInputDescription", resourceCulture);
            }
        }
        
        public static string SettingsBrowserOpera {
            get {
                return ResourceManager.GetString("SettingsBrowserOpera", resourceCulture);
            }
        }
        
        public static string SettingsBrowserSafari {
            get {
                return ResourceManager.GetString("SettingsBrowserSafari", resourceCulture);
            }
        }
        
        public static string SettingsBrowserScout {
            get {
                return ResourceManager.GetString("SettingsBrowserScout", resourceCulture);
            }
        }
        
        public static string SettingsBrowserSession {
            get {
                return ResourceManager.GetString("SettingsBrowserSession", resourceCulture);
            }
        }
        
        public static string SettingsBrowserSessionDescription {
            get {
                return ResourceManager.GetString("SettingsBrowserSessionDescription", resourceCulture);
            }
        }
        
        public static string SettingsBrowserVivaldi {
            get {
                return ResourceManager.GetString("SettingsBrowserVivaldi", resourceCulture);
            }
        }
        
        public static string SettingsCheckStartupList {
            get {
                return ResourceManager.GetString("SettingsCheckStartupList", resourceCulture);
            }
        }
        
        public static string SettingsCheckStartupListDescription {
            get {
                return ResourceManager.GetString("SettingsCheckStartupListDescription", resourceCulture);
            }
        }
        
        public static string SettingsClipboard {
            get {
                return ResourceManager.GetString("SettingsClipboard", resourceCulture);
            }
        }
        
        public static string SettingsClipboardDescription {
            get {
                return ResourceManager.GetString("SettingsClipboardDescription", resourceCulture);
            }
        }
        
        public static string SettingsCompleteLogging {
            get {
                return ResourceManager.GetString("SettingsCompleteLogging", resourceCulture);
            }
        }
        
        public static string SettingsCompleteLoggingDescription {
            get {
                return ResourceManager.GetString("SettingsCompleteLoggingDescription", resourceCulture);
            }
        }
        
        public static string SettingsCreateRestorePoint {
            get {
                return ResourceManager.GetString("SettingsCreateRestorePoint", resourceCulture);
            }
        }
        
        public static string SettingsCreateRestorePointDescription {
            get {
                return ResourceManager.GetString("SettingsCreateRestorePointDescription", resourceCulture);
            }
        }
        
        public static string SettingsDefragAnalyzeWhenScan {
            get {
                return ResourceManager.GetString("SettingsDefragAnalyzeWhenScan", resourceCulture);
            }
        }
        
        public static string SettingsDefragAnalyzeWhenScanDescription {
            get {
                return ResourceManager.GetString("SettingsDefragAnalyzeWhenScanDescription", resourceCulture);
            }
        }
        
        public static string SettingsDescription {
            get {
                return ResourceManager.GetString("SettingsDescription", resourceCulture);
            }
        }
        
        public static string SettingsDescriptionRTOAlwaysBoost {
            get {
                return ResourceManager.GetString("SettingsDescriptionRTOAlwaysBoost", resourceCulture);
            }
        }
        
        public static string SettingsDescriptionRTOAlwaysThrottle {
            get {
                return ResourceManager.GetString("SettingsDescriptionRTOAlwaysThrottle", resourceCulture);
            }
        }
        
        public static string SettingsDescriptionRTOBoostNoThrottle {
            get {
                return ResourceManager.GetString("SettingsDescriptionRTOBoostNoThrottle", resourceCulture);
            }
        }
        
        public static string SettingsDescriptionRTOUserExclude {
            get {
                return ResourceManager.GetString("SettingsDescriptionRTOUserExclude", resourceCulture);
            }
        }
        
        public static string SettingsDesktopCleanerContextMenu {
            get {
                return ResourceManager.GetString("SettingsDesktopCleanerContextMenu", resourceCulture);
            }
        }
        
        public static string SettingsDesktopCleanerCustomFolder {
            get {
                return ResourceManager.GetString("SettingsDesktopCleanerCustomFolder", resourceCulture);
            }
        }
        
        public static string SettingsDesktopCleanerCustomFolderDescription {
            get {
                return ResourceManager.GetString("SettingsDesktopCleanerCustomFolderDescription", resourceCulture);
            }
        }
        
        public static string SettingsDesktopCleanerDescription {
            get {
                return ResourceManager.GetString("SettingsDesktopCleanerDescription", resourceCulture);
            }
        }
        
        public static string SettingsDeviceOptimizerDescription {
            get {
                return ResourceManager.GetString("SettingsDeviceOptimizerDescription", resourceCulture);
            }
        }
        
        public static string SettingsExclusionsDescription {
            get {
                return ResourceManager.GetString("SettingsExclusionsDescription", resourceCulture);
            }
        }
        
        public static string SettingsExclusionTabBoot {
            get {
                return ResourceManager.GetString("SettingsExclusionTabBoot", resourceCulture);
            }
        }
        
        public static string SettingsExclusionTabCookies {
            get {
                return ResourceManager.GetString("SettingsExclusionTabCookies", resourceCulture);
            }
        }
        
        public static string SettingsExclusionTabFileFolder {
            get {
                return ResourceManager.GetString("SettingsExclusionTabFileFolder", resourceCulture);
            }
        }
        
        public static string SettingsExclusionTabRegistry {
            get {
                return ResourceManager.GetString("SettingsExclusionTabRegistry", resourceCulture);
            }
        }
        
        public static string SettingsExclusionTabTitle {
            get {
                return ResourceManager.GetString("SettingsExclusionTabTitle", resourceCulture);
            }
        }
        
        public static string SettingsExplorerMRU {
            get {
                return ResourceManager.GetString("SettingsExplorerMRU", resourceCulture);
            }
        }
        
        public static string SettingsExplorerMRUDescription {
            get {
                return ResourceManager.GetString("SettingsExplorerMRUDescription", resourceCulture);
            }
        }
        
        public static string SettingsFileSearchDescription {
            get {
                return ResourceManager.GetString("SettingsFileSearchDescription", resourceCulture);
            }
        }
        
        public static string SettingsFileSearchExcluded {
            get {
                return ResourceManager.GetString("SettingsFileSearchExcluded", resourceCulture);
            }
        }
        
        public static string SettingsFileSearchExcludedDescription {
            get {
                return ResourceManager.GetString("SettingsFileSearchExcludedDescription", resourceCulture);
            }
        }
        
        public static string SettingsFileSearchHideInaccessible {
            get {
                return ResourceManager.GetString("SettingsFileSearchHideInaccessible", resourceCulture);
            }
        }
        
        public static string SettingsFileSearchHideInaccessibleDescription {
            get {
                return ResourceManager.GetString("SettingsFileSearchHideInaccessibleDescription", resourceCulture);
            }
        }
        
        public static string SettingsFileSearchShowHidden {
            get {
                return ResourceManager.GetString("SettingsFileSearchShowHidden", resourceCulture);
            }
        }
        
        public static string SettingsFileSearchShowHiddenDescription {
            get {
                return ResourceManager.GetString("SettingsFileSearchShowHiddenDescription", resourceCulture);
            }
        }
        
        public static string SettingsFileSearchShowSystem {
            get {
                return ResourceManager.GetString("SettingsFileSearchShowSystem", resourceCulture);
            }
        }
        
        public static string SettingsFileSearchShowSystemDescription {
            get {
                return ResourceManager.GetString("SettingsFileSearchShowSystemDescription", resourceCulture);
            }
        }
        
        public static string SettingsGeneralDescription {
            get {
                return ResourceManager.GetString("SettingsGeneralDescription", resourceCulture);
            }
        }
        
        public static string SettingsGuardOptimizedEntries {
            get {
                return ResourceManager.GetString("SettingsGuardOptimizedEntries", resourceCulture);
            }
        }
        
        public static string SettingsGuardOptimizedEntriesDescription {
            get {
                return ResourceManager.GetString("SettingsGuardOptimizedEntriesDescription", resourceCulture);
            }
        }
        
        public static string SettingsHideManualChecked {
            get {
                return ResourceManager.GetString("SettingsHideManualChecked", resourceCulture);
            }
        }
        
        public static string SettingsHideManualCheckedDescription {
            get {
                return ResourceManager.GetString("SettingsHideManualCheckedDescription", resourceCulture);
            }
        }
        
        public static string SettingsHideMicrosoft {
            get {
                return ResourceManager.GetString("SettingsHideMicrosoft", resourceCulture);
            }
        }
        
        public static string SettingsHideMicrosoftDescription {
            get {
                return ResourceManager.GetString("SettingsHideMicrosoftDescription", resourceCulture);
            }
        }
        
        public static string SettingsHideSysTrayIcon {
            get {
                return ResourceManager.GetString("SettingsHideSysTrayIcon", resourceCulture);
            }
        }
        
        public static string SettingsHideSysTrayIconDescription {
            get {
                return ResourceManager.GetString("SettingsHideSysTrayIconDescription", resourceCulture);
            }
        }
        
        public static string SettingsLanguage {
            get {
                return ResourceManager.GetString("SettingsLanguage", resourceCulture);
            }
        }
        
        public static string SettingsLanguageDescription {
            get {
                return ResourceManager.GetString("SettingsLanguageDescription", resourceCulture);
            }
        }
        
        public static string SettingsMaintenance {
            get {
                return ResourceManager.GetString("SettingsMaintenance", resourceCulture);
            }
        }
        
        public static string SettingsMaintenanceDescription {
            get {
                return ResourceManager.GetString("SettingsMaintenanceDescription", resourceCulture);
            }
        }
        
        public static string SettingsMaintenanceSetting1 {
            get {
                return ResourceManager.GetString("SettingsMaintenanceSetting1", resourceCulture);
            }
        }
        
        public static string SettingsMaintenanceSetting2 {
            get {
                return ResourceManager.GetString("SettingsMaintenanceSetting2", resourceCulture);
            }
        }
        
        public static string SettingsMaintenanceSetting3 {
            get {
                return ResourceManager.GetString("SettingsMaintenanceSetting3", resourceCulture);
            }
        }
        
        public static string SettingsMaintenanceSetting4 {
            get {
                return ResourceManager.GetString("SettingsMaintenanceSetting4", resourceCulture);
            }
        }
        
        public static string SettingsMaintenanceWarning {
            get {
                return ResourceManager.GetString("SettingsMaintenanceWarning", resourceCulture);
            }
        }
        
        public static string SettingsMRU {
            get {
                return ResourceManager.GetString("SettingsMRU", resourceCulture);
            }
        }
        
        public static string SettingsMRUDescription {
            get {
                return ResourceManager.GetString("SettingsMRUDescription", resourceCulture);
            }
        }
        
        public static string SettingsNoScanIfYoungerThan {
            get {
                return ResourceManager.GetString("SettingsNoScanIfYoungerThan", resourceCulture);
            }
        }
        
        public static string SettingsNoScanIfYoungerThanDescription {
            get {
                return ResourceManager.GetString("SettingsNoScanIfYoungerThanDescription", resourceCulture);
            }
        }
        
        public static string SettingsOfficeMRU {
            get {
                return ResourceManager.GetString("SettingsOfficeMRU", resourceCulture);
            }
        }
        
        public static string SettingsOfficeMRUDescription {
            get {
                return ResourceManager.GetString("SettingsOfficeMRUDescription", resourceCulture);
            }
        }
        
        public static string SettingsPowerMode {
            get {
                return ResourceManager.GetString("SettingsPowerMode", resourceCulture);
            }
        }
        
        public static string SettingsPowerModeAeroEffect {
            get {
                return ResourceManager.GetString("SettingsPowerModeAeroEffect", resourceCulture);
            }
        }
        
        public static string SettingsPowerModeAeroEffectDescription {
            get {
                return ResourceManager.GetString("SettingsPowerModeAeroEffectDescription", resourceCulture);
            }
        }
        
        public static string SettingsPowerModeAppCache {
            get {
                return ResourceManager.GetString("SettingsPowerModeAppCache", resourceCulture);
            }
        }
        
        public static string SettingsPowerModeAppCacheDescription {
            get {
                return ResourceManager.GetString("SettingsPowerModeAppCacheDescription", resourceCulture);
            }
        }
        
        public static string SettingsPowerModeAudio {
            get {
                return ResourceManager.GetString("SettingsPowerModeAudio", resourceCulture);
            }
        }
        
        public static string SettingsPowerModeAudioDescription {
            get {
                return ResourceManager.GetString("SettingsPowerModeAudioDescription", resourceCulture);
            }
        }
        
        public static string SettingsPowerModeBasic {
            get {
                return ResourceManager.GetString("SettingsPowerModeBasic", resourceCulture);
            }
        }
        
        public static string SettingsPowerModeBasicDescription {
            get {
                return ResourceManager.GetString("SettingsPowerModeBasicDescription", resourceCulture);
            }
        }
        
        public static string SettingsPowerModeDevicesSettings {
            get {
                return ResourceManager.GetString("SettingsPowerModeDevicesSettings", resourceCulture);
            }
        }
        
        public static string SettingsPowerModeDevicesSettingsDescription {
            get {
                return ResourceManager.GetString("SettingsPowerModeDevicesSettingsDescription", resourceCulture);
            }
        }
        
        public static string SettingsPowerModeDisplayBrightness {
            get {
                return ResourceManager.GetString("SettingsPowerModeDisplayBrightness", resourceCulture);
            }
        }
        
        public static string SettingsPowerModeDisplayBrightnessDescription {
            get {
                return ResourceManager.GetString("SettingsPowerModeDisplayBrightnessDescription", resourceCulture);
            }
        }
        
        public static string SettingsPowerModeLanshare {
            get {
                return ResourceManager.GetString("SettingsPowerModeLanshare", resourceCulture);
            }
        }
        
        public static string SettingsPowerModeLanshareDescription {
            get {
                return ResourceManager.GetString("SettingsPowerModeLanshareDescription", resourceCulture);
            }
        }
        
        public static string SettingsPowerModeLanView {
            get {
                return ResourceManager.GetString("SettingsPowerModeLanView", resourceCulture);
            }
        }
        
        public static string SettingsPowerModeLanViewDescription {
            get {
                return ResourceManager.GetString("SettingsPowerModeLanViewDescription", resourceCulture);
            }
        }
        
        public static string SettingsPowerModeNetwork {
            get {
                return ResourceManager.GetString("SettingsPowerModeNetwork", resourceCulture);
            }
        }
        
        public static string SettingsPowerModeNetworkDescription {
            get {
                return ResourceManager.GetString("SettingsPowerModeNetworkDescription", resourceCulture);
            }
        }
        
        public static string SettingsPowerModeNetworkSettings {
            get {
                return ResourceManager.GetString("SettingsPowerModeNetworkSettings", resourceCulture);
            }
        }
        
        public static string SettingsPowerModeNetworkSettingsDescription {
            get {
                return ResourceManager.GetString("SettingsPowerModeNetworkSettingsDescription", resourceCulture);
            }
        }
        
        public static string SettingsPowerModePrinterSupport {
            get {
                return ResourceManager.GetString("SettingsPowerModePrinterSupport", resourceCulture);
            }
        }
        
        public static string SettingsPowerModePrinterSupportDescription {
            get {
                return ResourceManager.GetString("SettingsPowerModePrinterSupportDescription", resourceCulture);
            }
        }
        
        public static string SettingsPowerModeProxyAutoDetect {
            get {
                return ResourceManager.GetString("SettingsPowerModeProxyAutoDetect", resourceCulture);
            }
        }
        
        public static string SettingsPowerModeProxyAutoDetectDescription {
            get {
                return ResourceManager.GetString("SettingsPowerModeProxyAutoDetectDescription", resourceCulture);
            }
        }
        
        public static string SettingsPowerModeScanner {
            get {
                return ResourceManager.GetString("SettingsPowerModeScanner", resourceCulture);
            }
        }
        
        public static string SettingsPowerModeScannerDescription {
            get {
                return ResourceManager.GetString("SettingsPowerModeScannerDescription", resourceCulture);
            }
        }
        
        public static string SettingsPowerModesDescription {
            get {
                return ResourceManager.GetString("SettingsPowerModesDescription", resourceCulture);
            }
        }
        
        public static string SettingsPowerModeShareMedia {
            get {
                return ResourceManager.GetString("SettingsPowerModeShareMedia", resourceCulture);
            }
        }
        
        public static string SettingsPowerModeShareMediaDescription {
            get {
                return ResourceManager.GetString("SettingsPowerModeShareMediaDescription", resourceCulture);
            }
        }
        
        public static string SettingsPowerModeSleepMode {
            get {
                return ResourceManager.GetString("SettingsPowerModeSleepMode", resourceCulture);
            }
        }
        
        public static string SettingsPowerModeSleepModeDescription {
            get {
                return ResourceManager.GetString("SettingsPowerModeSleepModeDescription", resourceCulture);
            }
        }
        
        public static string SettingsPowerModeSystemAndDeviceSettings {
            get {
                return ResourceManager.GetString("SettingsPowerModeSystemAndDeviceSettings", resourceCulture);
            }
        }
        
        public static string SettingsPowerModeSystemAndDeviceSettingsDescription {
            get {
                return ResourceManager.GetString("SettingsPowerModeSystemAndDeviceSettingsDescription", resourceCulture);
            }
        }
        
        public static string SettingsPowerModeTabletInput {
            get {
                return ResourceManager.GetString("SettingsPowerModeTabletInput", resourceCulture);
            }
        }
        
        public static string SettingsPowerModeTabletInputDescription {
            get {
                return ResourceManager.GetString("SettingsPowerModeTabletInputDescription", resourceCulture);
            }
        }
        
        public static string SettingsPowerModeTasks {
            get {
                return ResourceManager.GetString("SettingsPowerModeTasks", resourceCulture);
            }
        }
        
        public static string SettingsPowerModeTasksDescription {
            get {
                return ResourceManager.GetString("SettingsPowerModeTasksDescription", resourceCulture);
            }
        }
        
        public static string SettingsPowerModeVideo {
            get {
                return ResourceManager.GetString("SettingsPowerModeVideo", resourceCulture);
            }
        }
        
        public static string SettingsPowerModeVideoDescription {
            get {
                return ResourceManager.GetString("SettingsPowerModeVideoDescription", resourceCulture);
            }
        }
        
        public static string SettingsPowerModeWindowsUpdates {
            get {
                return ResourceManager.GetString("SettingsPowerModeWindowsUpdates", resourceCulture);
            }
        }
        
        public static string SettingsPowerModeWindowsUpdatesDescription {
            get {
                return ResourceManager.GetString("SettingsPowerModeWindowsUpdatesDescription", resourceCulture);
            }
        }
        
        public static string SettingsPrivacyAdvancedSettings {
            get {
                return ResourceManager.GetString("SettingsPrivacyAdvancedSettings", resourceCulture);
            }
        }
        
        public static string SettingsPrivacyCache {
            get {
                return ResourceManager.GetString("SettingsPrivacyCache", resourceCulture);
            }
        }
        
        public static string SettingsPrivacyCacheDescription {
            get {
                return ResourceManager.GetString("SettingsPrivacyCacheDescription", resourceCulture);
            }
        }
        
        public static string SettingsPrivacyDescription {
            get {
                return ResourceManager.GetString("SettingsPrivacyDescription", resourceCulture);
            }
        }
        
        public static string SettingsPrivacyTabBrowsers {
            get {
                return ResourceManager.GetString("SettingsPrivacyTabBrowsers", resourceCulture);
            }
        }
        
        public static string SettingsPrivacyTabMRU {
            get {
                return ResourceManager.GetString("SettingsPrivacyTabMRU", resourceCulture);
            }
        }
        
        public static string SettingsRecentDocs {
            get {
                return ResourceManager.GetString("SettingsRecentDocs", resourceCulture);
            }
        }
        
        public static string SettingsRecentDocsDescription {
            get {
                return ResourceManager.GetString("SettingsRecentDocsDescription", resourceCulture);
            }
        }
        
        public static string SettingsRepairAfterScan {
            get {
                return ResourceManager.GetString("SettingsRepairAfterScan", resourceCulture);
            }
        }
        
        public static string SettingsRepairAfterScanDescription {
            get {
                return ResourceManager.GetString("SettingsRepairAfterScanDescription", resourceCulture);
            }
        }
        
        public static string SettingsReset {
            get {
                return ResourceManager.GetString("SettingsReset", resourceCulture);
            }
        }
        
        public static string SettingsResetButton {
            get {
                return ResourceManager.GetString("SettingsResetButton", resourceCulture);
            }
        }
        
        public static string SettingsResetConfirmation {
            get {
                return ResourceManager.GetString("SettingsResetConfirmation", resourceCulture);
            }
        }
        
        public static string SettingsResetDescription {
            get {
                return ResourceManager.GetString("SettingsResetDescription", resourceCulture);
            }
        }
        
        public static string SettingsRTOAddProcess {
            get {
                return ResourceManager.GetString("SettingsRTOAddProcess", resourceCulture);
            }
        }
        
        public static string SettingsRTOAlwaysBoost {
            get {
                return ResourceManager.GetString("SettingsRTOAlwaysBoost", resourceCulture);
            }
        }
        
        public static string SettingsRTOAlwaysThrottle {
            get {
                return ResourceManager.GetString("SettingsRTOAlwaysThrottle", resourceCulture);
            }
        }
        
        public static string SettingsRTOApplications {
            get {
                return ResourceManager.GetString("SettingsRTOApplications", resourceCulture);
            }
        }
        
        public static string SettingsRTOBoostNoThrottle {
            get {
                return ResourceManager.GetString("SettingsRTOBoostNoThrottle", resourceCulture);
            }
        }
        
        public static string SettingsRTOCheckboxOnOff {
            get {
                return ResourceManager.GetString("SettingsRTOCheckboxOnOff", resourceCulture);
            }
        }
        
        public static string SettingsRTODescription {
            get {
                return ResourceManager.GetString("SettingsRTODescription", resourceCulture);
            }
        }
        
        public static string SettingsRTOErrorAlreadyInListGeneric {
            get {
                return ResourceManager.GetString("SettingsRTOErrorAlreadyInListGeneric", resourceCulture);
            }
        }
        
        public static string SettingsRTOErrorAlreadyInListSpecific {
            get {
                return ResourceManager.GetString("SettingsRTOErrorAlreadyInListSpecific", resourceCulture);
            }
        }
        
        public static string SettingsRTOHardcodedExclude {
            get {
                return ResourceManager.GetString("SettingsRTOHardcodedExclude", resourceCulture);
            }
        }
        
        public static string SettingsRTORefreshList {
            get {
                return ResourceManager.GetString("SettingsRTORefreshList", resourceCulture);
            }
        }
        
        public static string SettingsRTORunningProcesses {
            get {
                return ResourceManager.GetString("SettingsRTORunningProcesses", resourceCulture);
            }
        }
        
        public static string SettingsRTOUserExclude {
            get {
                return ResourceManager.GetString("SettingsRTOUserExclude", resourceCulture);
            }
        }
        
        public static string SettingsRunOnStartup {
            get {
                return ResourceManager.GetString("SettingsRunOnStartup", resourceCulture);
            }
        }
        
        public static string SettingsRunOnStartupDescription {
            get {
                return ResourceManager.GetString("SettingsRunOnStartupDescription", resourceCulture);
            }
        }
        
        public static string SettingsScanMode {
            get {
                return ResourceManager.GetString("SettingsScanMode", resourceCulture);
            }
        }
        
        public static string SettingsScanModeDescription {
            get {
                return ResourceManager.GetString("SettingsScanModeDescription", resourceCulture);
            }
        }
        
        public static string SettingsScanner {
            get {
                return ResourceManager.GetString("SettingsScanner", resourceCulture);
            }
        }
        
        public static string SettingsScannerDescription {
            get {
                return ResourceManager.GetString("SettingsScannerDescription", resourceCulture);
            }
        }
        
        public static string SettingsShowBootReport {
            get {
                return ResourceManager.GetString("SettingsShowBootReport", resourceCulture);
            }
        }
        
        public static string SettingsShowBootReportDescription {
            get {
                return ResourceManager.GetString("SettingsShowBootReportDescription", resourceCulture);
            }
        }
        
        public static string SettingsShowBootTime {
            get {
                return ResourceManager.GetString("SettingsShowBootTime", resourceCulture);
            }
        }
        
        public static string SettingsShowBootTimeDescription {
            get {
                return ResourceManager.GetString("SettingsShowBootTimeDescription", resourceCulture);
            }
        }
        
        public static string SettingsShutdownAfterRepair {
            get {
                return ResourceManager.GetString("SettingsShutdownAfterRepair", resourceCulture);
            }
        }
        
        public static string SettingsShutdownAfterRepairDescription {
            get {
                return ResourceManager.GetString("SettingsShutdownAfterRepairDescription", resourceCulture);
            }
        }
        
        public static string SettingsSilentMode {
            get {
                return ResourceManager.GetString("SettingsSilentMode", resourceCulture);
            }
        }
    }
}
