namespace Dalrotia.SystemSpeedup.UI.Resources.Text {
    public partial class Localization {
        
        public static string MenuFileSearch {
            get {
                return ResourceManager.GetString("MenuFileSearch", resourceCulture);
            }
        }
        
        public static string MenuGameBooster {
            get {
                return ResourceManager.GetString("MenuGameBooster", resourceCulture);
            }
        }
        
        public static string MenuHelpShow {
            get {
                return ResourceManager.GetString("MenuHelpShow", resourceCulture);
            }
        }
        
        public static string MenuLicenseAndSettings {
            get {
                return ResourceManager.GetString("MenuLicenseAndSettings", resourceCulture);
            }
        }
        
        public static string MenuMaintenanceBoard {
            get {
                return ResourceManager.GetString("MenuMaintenanceBoard", resourceCulture);
            }
        }
        
        public static string MenuOverview {
            get {
                return ResourceManager.GetString("MenuOverview", resourceCulture);
            }
        }
        
        public static string MenuPerformanceBoard {
            get {
                return ResourceManager.GetString("MenuPerformanceBoard", resourceCulture);
            }
        }
        
        public static string MenuSystemTools {
            get {
                return ResourceManager.GetString("MenuSystemTools", resourceCulture);
            }
        }
        
        public static string MenuTools {
            get {
                return ResourceManager.GetString("MenuTools", resourceCulture);
            }
        }
        
        public static string MergeScan {
            get {
                return ResourceManager.GetString("MergeScan", resourceCulture);
            }
        }
        
        public static string MergeScanDescription {
            get {
                return ResourceManager.GetString("MergeScanDescription", resourceCulture);
            }
        }
        
        public static string MilliWattHours {
            get {
                return ResourceManager.GetString("MilliWattHours", resourceCulture);
            }
        }
        
        public static string MondayShort {
            get {
                return ResourceManager.GetString("MondayShort", resourceCulture);
            }
        }
        
        public static string MyAccount {
            get {
                return ResourceManager.GetString("MyAccount", resourceCulture);
            }
        }
        
        public static string Name {
            get {
                return ResourceManager.GetString("Name", resourceCulture);
            }
        }
        
        public static string Native_Dutch {
            get {
                return ResourceManager.GetString("Native_Dutch", resourceCulture);
            }
        }
        
        public static string Native_English {
            get {
                return ResourceManager.GetString("Native_English", resourceCulture);
            }
        }
        
        public static string Native_French {
            get {
                return ResourceManager.GetString("Native_French", resourceCulture);
            }
        }
        
        public static string Native_German {
            get {
                return ResourceManager.GetString("Native_German", resourceCulture);
            }
        }
        
        public static string Native_Indonesian {
            get {
                return ResourceManager.GetString("Native_Indonesian", resourceCulture);
            }
        }
        
        public static string Native_Italian {
            get {
                return ResourceManager.GetString("Native_Italian", resourceCulture);
            }
        }
        
        public static string Native_Japanese {
            get {
                return ResourceManager.GetString("Native_Japanese", resourceCulture);
            }
        }
        
        public static string Native_Polish {
            get {
                return ResourceManager.GetString("Native_Polish", resourceCulture);
            }
        }
        
        public static string Native_Portuguese {
            get {
                return ResourceManager.GetString("Native_Portuguese", resourceCulture);
            }
        }
        
        public static string Native_Russian {
            get {
                return ResourceManager.GetString("Native_Russian", resourceCulture);
            }
        }
        
        public static string Native_Simplified_Chinese {
            get {
                return ResourceManager.GetString("Native_Simplified_Chinese", resourceCulture);
            }
        }
        
        public static string Native_Spanish {
            get {
                return ResourceManager.GetString("Native_Spanish", resourceCulture);
            }
        }
        
        public static string Native_Traditional_Chinese {
            get {
                return ResourceManager.GetString("Native_Traditional_Chinese", resourceCulture);
            }
        }
        
        public static string Native_Turkish {
            get {
                return ResourceManager.GetString("Native_Turkish", resourceCulture);
            }
        }
        
        public static string NetworkManager {
            get {
                return ResourceManager.GetString("NetworkManager", resourceCulture);
            }
        }
        
        public static string NetworkManagerText {
            get {
                return ResourceManager.GetString("NetworkManagerText", resourceCulture);
            }
        }
        
        public static string NetworkTrafficManager {
            get {
                return ResourceManager.GetString("NetworkTrafficManager", resourceCulture);
            }
        }
        
        public static string NetworkTrafficManagerAnalyze {
            get {
                return ResourceManager.GetString("NetworkTrafficManagerAnalyze", resourceCulture);
            }
        }
        
        public static string NetworkTrafficManagerIn {
            get {
                return ResourceManager.GetString("NetworkTrafficManagerIn", resourceCulture);
            }
        }
        
        public static string NetworkTrafficManagerOut {
            get {
                return ResourceManager.GetString("NetworkTrafficManagerOut", resourceCulture);
            }
        }
        
        public static string Next {
            get {
                return ResourceManager.GetString("Next", resourceCulture);
            }
        }
        
        public static string No {
            get {
                return ResourceManager.GetString("No", resourceCulture);
            }
        }
        
        public static string NoBatteryFound {
            get {
                return ResourceManager.GetString("NoBatteryFound", resourceCulture);
            }
        }
        
        public static string NoInvalidEntriesFound {
            get {
                return ResourceManager.GetString("NoInvalidEntriesFound", resourceCulture);
            }
        }
        
        public static string NoInvalidEntriesFoundSubtitle {
            get {
                return ResourceManager.GetString("NoInvalidEntriesFoundSubtitle", resourceCulture);
            }
        }
        
        public static string NoNewEntriesFound {
            get {
                return ResourceManager.GetString("NoNewEntriesFound", resourceCulture);
            }
        }
        
        public static string NoNewEntriesFoundSubtitle {
            get {
                return ResourceManager.GetString("NoNewEntriesFoundSubtitle", resourceCulture);
            }
        }
        
        public static string NoSmartInfoSubtitle {
            get {
                return ResourceManager.GetString("NoSmartInfoSubtitle", resourceCulture);
            }
        }
        
        public static string NoSmartInfoTitle {
            get {
                return ResourceManager.GetString("NoSmartInfoTitle", resourceCulture);
            }
        }
        
        public static string NoSpeedupRestorePointsAvailable {
            get {
                return ResourceManager.GetString("NoSpeedupRestorePointsAvailable", resourceCulture);
            }
        }
        
        public static string NoThanks {
            get {
                return ResourceManager.GetString("NoThanks", resourceCulture);
            }
        }
        
        public static string NothingSelected {
            get {
                return ResourceManager.GetString("NothingSelected", resourceCulture);
            }
        }
        
        public static string NotYetActivated {
            get {
                return ResourceManager.GetString("NotYetActivated", resourceCulture);
            }
        }
        
        public static string NoUnoptimizedEntriesFound {
            get {
                return ResourceManager.GetString("NoUnoptimizedEntriesFound", resourceCulture);
            }
        }
        
        public static string NoUnoptimizedEntriesFoundSubtitle {
            get {
                return ResourceManager.GetString("NoUnoptimizedEntriesFoundSubtitle", resourceCulture);
            }
        }
        
        public static string NoWindowsRestorePointsAvailable {
            get {
                return ResourceManager.GetString("NoWindowsRestorePointsAvailable", resourceCulture);
            }
        }
        
        public static string NumberOfItems {
            get {
                return ResourceManager.GetString("NumberOfItems", resourceCulture);
            }
        }
        
        public static string NumberOfItemsSingular {
            get {
                return ResourceManager.GetString("NumberOfItemsSingular", resourceCulture);
            }
        }
        
        public static string ObserveRuleUnchecked {
            get {
                return ResourceManager.GetString("ObserveRuleUnchecked", resourceCulture);
            }
        }
        
        public static string ObserveRuleUncheckedDescription {
            get {
                return ResourceManager.GetString("ObserveRuleUncheckedDescription", resourceCulture);
            }
        }
        
        public static string OK {
            get {
                return ResourceManager.GetString("OK", resourceCulture);
            }
        }
        
        public static string OneClickFixOptimize {
            get {
                return ResourceManager.GetString("OneClickFixOptimize", resourceCulture);
            }
        }
        
        public static string OneClickFixReviewResults {
            get {
                return ResourceManager.GetString("OneClickFixReviewResults", resourceCulture);
            }
        }
        
        public static string OneClickFixScanningBootOptimization {
            get {
                return ResourceManager.GetString("OneClickFixScanningBootOptimization", resourceCulture);
            }
        }
        
        public static string OneClickFixScanningDescription {
            get {
                return ResourceManager.GetString("OneClickFixScanningDescription", resourceCulture);
            }
        }
        
        public static string OneClickFixScanningHeadline {
            get {
                return ResourceManager.GetString("OneClickFixScanningHeadline", resourceCulture);
            }
        }
        
        public static string OneClickFixScanningJunkFiles {
            get {
                return ResourceManager.GetString("OneClickFixScanningJunkFiles", resourceCulture);
            }
        }
        
        public static string OneClickFixScanningMoreCleaning1 {
            get {
                return ResourceManager.GetString("OneClickFixScanningMoreCleaning1", resourceCulture);
            }
        }
        
        public static string OneClickFixScanningMoreCleaning2 {
            get {
                return ResourceManager.GetString("OneClickFixScanningMoreCleaning2", resourceCulture);
            }
        }
        
        public static string OneClickFixScanningMoreCleaning3 {
            get {
                return ResourceManager.GetString("OneClickFixScanningMoreCleaning3", resourceCulture);
            }
        }
        
        public static string OneClickFixScanningMoreCleaning4 {
            get {
                return ResourceManager.GetString("OneClickFixScanningMoreCleaning4", resourceCulture);
            }
        }
        
        public static string OneClickFixScanningMoreCleaning5 {
            get {
                return ResourceManager.GetString("OneClickFixScanningMoreCleaning5", resourceCulture);
            }
        }
        
        public static string OneClickFixScanningMoreSpace {
            get {
                return ResourceManager.GetString("OneClickFixScanningMoreSpace", resourceCulture);
            }
        }
        
        public static string OneClickFixScanningPcIssues {
            get {
                return ResourceManager.GetString("OneClickFixScanningPcIssues", resourceCulture);
            }
        }
        
        public static string OneClickFixSelectedItmems {
            get {
                return ResourceManager.GetString("OneClickFixSelectedItmems", resourceCulture);
            }
        }
        
        public static string OneClickFixSelectedSize {
            get {
                return ResourceManager.GetString("OneClickFixSelectedSize", resourceCulture);
            }
        }
        
        public static string Open {
            get {
                return ResourceManager.GetString("Open", resourceCulture);
            }
        }
        
        public static string OpenLocation {
            get {
                return ResourceManager.GetString("OpenLocation", resourceCulture);
            }
        }
        
        public static string OptimizationCanceled {
            get {
                return ResourceManager.GetString("OptimizationCanceled", resourceCulture);
            }
        }
        
        public static string OptimizationDescription {
            get {
                return ResourceManager.GetString("OptimizationDescription", resourceCulture);
            }
        }
        
        public static string OptimizationFinished {
            get {
                return ResourceManager.GetString("OptimizationFinished", resourceCulture);
            }
        }
        
        public static string OptimizationSystemRestorePointName {
            get {
                return ResourceManager.GetString("OptimizationSystemRestorePointName", resourceCulture);
            }
        }
        
        public static string OptimizationTitle {
            get {
                return ResourceManager.GetString("OptimizationTitle", resourceCulture);
            }
        }
        
        public static string OptimizationUpgradeNow {
            get {
                return ResourceManager.GetString("OptimizationUpgradeNow", resourceCulture);
            }
        }
        
        public static string Optimize {
            get {
                return ResourceManager.GetString("Optimize", resourceCulture);
            }
        }
        
        public static string Optimized {
            get {
                return ResourceManager.GetString("Optimized", resourceCulture);
            }
        }
        
        public static string OptimizeNow {
            get {
                return ResourceManager.GetString("OptimizeNow", resourceCulture);
            }
        }
        
        public static string OptimizerFoundItems {
            get {
                return ResourceManager.GetString("OptimizerFoundItems", resourceCulture);
            }
        }
        
        public static string OptimizerFoundItemsNoSize {
            get {
                return ResourceManager.GetString("OptimizerFoundItemsNoSize", resourceCulture);
            }
        }
        
        public static string Optimizing {
            get {
                return ResourceManager.GetString("Optimizing", resourceCulture);
            }
        }
        
        public static string OptimizingServices {
            get {
                return ResourceManager.GetString("OptimizingServices", resourceCulture);
            }
        }
        
        public static string OptimizingState {
            get {
                return ResourceManager.GetString("OptimizingState", resourceCulture);
            }
        }
        
        public static string OverviewGoodState {
            get {
                return ResourceManager.GetString("OverviewGoodState", resourceCulture);
            }
        }
        
        public static string OverviewGreeting1 {
            get {
                return ResourceManager.GetString("OverviewGreeting1", resourceCulture);
            }
        }
        
        public static string OverviewHowMuchWeCanClean {
            get {
                return ResourceManager.GetString("OverviewHowMuchWeCanClean", resourceCulture);
            }
        }
        
        public static string OverviewQuery1 {
            get {
                return ResourceManager.GetString("OverviewQuery1", resourceCulture);
            }
        }
        
        public static string OverviewQuery2 {
            get {
                return ResourceManager.GetString("OverviewQuery2", resourceCulture);
            }
        }
        
        public static string OverviewStart {
            get {
                return ResourceManager.GetString("OverviewStart", resourceCulture);
            }
        }
        
        public static string OverviewTimeToClean {
            get {
                return ResourceManager.GetString("OverviewTimeToClean", resourceCulture);
            }
        }
        
        public static string OverviewTimeToCleanExplanation {
            get {
                return ResourceManager.GetString("OverviewTimeToCleanExplanation", resourceCulture);
            }
        }
        
        public static string OverviewUseStartupBoost {
            get {
                return ResourceManager.GetString("OverviewUseStartupBoost", resourceCulture);
            }
        }
        
        public static string PartitionShredder {
            get {
                return ResourceManager.GetString("PartitionShredder", resourceCulture);
            }
        }
        
        public static string PartitionShredderFailedShred {
            get {
                return ResourceManager.GetString("PartitionShredderFailedShred", resourceCulture);
            }
        }
        
        public static string PartitionShredderSelectDrives {
            get {
                return ResourceManager.GetString("PartitionShredderSelectDrives", resourceCulture);
            }
        }
        
        public static string PartitionShredderShred {
            get {
                return ResourceManager.GetString("PartitionShredderShred", resourceCulture);
            }
        }
        
        public static string PartitionShredderShredded {
            get {
                return ResourceManager.GetString("PartitionShredderShredded", resourceCulture);
            }
        }
        
        public static string PartitionShredderShreddedDisks {
            get {
                return ResourceManager.GetString("PartitionShredderShreddedDisks", resourceCulture);
            }
        }
        
        public static string PartitionShredderShreddingSubtitle {
            get {
                return ResourceManager.GetString("PartitionShredderShreddingSubtitle", resourceCulture);
            }
        }
        
        public static string PartitionShredderShreddingTitle {
            get {
                return ResourceManager.GetString("PartitionShredderShreddingTitle", resourceCulture);
            }
        }
        
        public static string PartitionShredderSubTitle {
            get {
                return ResourceManager.GetString("PartitionShredderSubTitle", resourceCulture);
            }
        }
        
        public static string PartitionShredderText {
            get {
                return ResourceManager.GetString("PartitionShredderText", resourceCulture);
            }
        }
        
        public static string Path {
            get {
                return ResourceManager.GetString("Path", resourceCulture);
            }
        }
        
        public static string Percentage {
            get {
                return ResourceManager.GetString("Percentage", resourceCulture);
            }
        }
        
        public static string Performance {
            get {
                return ResourceManager.GetString("Performance", resourceCulture);
            }
        }
        
        public static string PerformanceScores {
            get {
                return ResourceManager.GetString("PerformanceScores", resourceCulture);
            }
        }
        
        public static string PersonalFolders {
            get {
                return ResourceManager.GetString("PersonalFolders", resourceCulture);
            }
        }
        
        public static string PopupCleaned {
            get {
                return ResourceManager.GetString("PopupCleaned", resourceCulture);
            }
        }
        
        public static string PopupFound {
            get {
                return ResourceManager.GetString("PopupFound", resourceCulture);
            }
        }
        
        public static string PowerModesBetterEnergySaving {
            get {
                return ResourceManager.GetString("PowerModesBetterEnergySaving", resourceCulture);
            }
        }
        
        public static string PowerModesBetterPerformance {
            get {
                return ResourceManager.GetString("PowerModesBetterPerformance", resourceCulture);
            }
        }
        
        public static string PowerModesDescr {
            get {
                return ResourceManager.GetString("PowerModesDescr", resourceCulture);
            }
        }
        
        public static string PowerModeSelectButton {
            get {
                return ResourceManager.GetString("PowerModeSelectButton", resourceCulture);
            }
        }
        
        public static string PowerModesTitle {
            get {
                return ResourceManager.GetString("PowerModesTitle", resourceCulture);
            }
        }
        
        public static string PowerSchemeBalanced {
            get {
                return ResourceManager.GetString("PowerSchemeBalanced", resourceCulture);
            }
        }
        
        public static string PowerSchemeHighPerformance {
            get {
                return ResourceManager.GetString("PowerSchemeHighPerformance", resourceCulture);
            }
        }
        
        public static string PowerSchemePowerSaver {
            get {
                return ResourceManager.GetString("PowerSchemePowerSaver", resourceCulture);
            }
        }
        
        public static string PowerSchemes {
            get {
                return ResourceManager.GetString("PowerSchemes", resourceCulture);
            }
        }
        
        public static string PreDefragmentDescription {
            get {
                return ResourceManager.GetString("PreDefragmentDescription", resourceCulture);
            }
        }
        
        public static string Privacy {
            get {
                return ResourceManager.GetString("Privacy", resourceCulture);
            }
        }
        
        public static string PrivacyAndEncryption {
            get {
                return ResourceManager.GetString("PrivacyAndEncryption", resourceCulture);
            }
        }
        
        public static string PrivacyCleaner {
            get {
                return ResourceManager.GetString("PrivacyCleaner", resourceCulture);
            }
        }
        
        public static string PrivacyCleanerResultsTitle {
            get {
                return ResourceManager.GetString("PrivacyCleanerResultsTitle", resourceCulture);
            }
        }
        
        public static string ProBadgeText {
            get {
                return ResourceManager.GetString("ProBadgeText", resourceCulture);
            }
        }
        
        public static string Problems {
            get {
                return ResourceManager.GetString("Problems", resourceCulture);
            }
        }
        
        public static string ProBootOptimizerSubtitle {
            get {
                return ResourceManager.GetString("ProBootOptimizerSubtitle", resourceCulture);
            }
        }
        
        public static string ProBootOptimizerTitle {
            get {
                return ResourceManager.GetString("ProBootOptimizerTitle", resourceCulture);
            }
        }
        
        public static string ProcessingServices {
            get {
                return ResourceManager.GetString("ProcessingServices", resourceCulture);
            }
        }
        
        public static string ProcessingServicesInit {
            get {
                return ResourceManager.GetString("ProcessingServicesInit", resourceCulture);
            }
        }
        
        public static string ProcessManager {
            get {
                return ResourceManager.GetString("ProcessManager", resourceCulture);
            }
        }
        
        public static string ProcessManagerManage {
            get {
                return ResourceManager.GetString("ProcessManagerManage", resourceCulture);
            }
        }
        
        public static string ProcessManagerText {
            get {
                return ResourceManager.GetString("ProcessManagerText", resourceCulture);
            }
        }
        
        public static string ProDeviceOptimizerSubtitle {
            get {
                return ResourceManager.GetString("ProDeviceOptimizerSubtitle", resourceCulture);
            }
        }
        
        public static string ProDeviceOptimizerSubtitleGeneral {
            get {
                return ResourceManager.GetString("ProDeviceOptimizerSubtitleGeneral", resourceCulture);
            }
        }
        
        public static string ProDeviceOptimizerTitle {
            get {
                return ResourceManager.GetString("ProDeviceOptimizerTitle", resourceCulture);
            }
        }
        
        public static string ProDeviceOptimizerTitleGeneral {
            get {
                return ResourceManager.GetString("ProDeviceOptimizerTitleGeneral", resourceCulture);
            }
        }
        
        public static string ProEnergySaverSubtitle {
            get {
                return ResourceManager.GetString("ProEnergySaverSubtitle", resourceCulture);
            }
        }
        
        public static string ProEnergySaverTitle {
            get {
                return ResourceManager.GetString("ProEnergySaverTitle", resourceCulture);
            }
        }
        
        public static string ProGeneralSubtitle {
            get {
                return ResourceManager.GetString("ProGeneralSubtitle", resourceCulture);
            }
        }
        
        public static string ProGeneralTitle {
            get {
                return ResourceManager.GetString("ProGeneralTitle", resourceCulture);
            }
        }
        
        public static string PromoPopupButtonText {
            get {
                return ResourceManager.GetString("PromoPopupButtonText", resourceCulture);
            }
        }
        
        public static string PromoPopupText {
            get {
                return ResourceManager.GetString("PromoPopupText", resourceCulture);
            }
        }
        
        public static string PromoPopupTitle {
            get {
                return ResourceManager.GetString("PromoPopupTitle", resourceCulture);
            }
        }
        
        public static string PromoPopupURL {
            get {
                return ResourceManager.GetString("PromoPopupURL", resourceCulture);
            }
        }
        
        public static string ProOnWatchSubtitle {
            get {
                return ResourceManager.GetString("ProOnWatchSubtitle", resourceCulture);
            }
        }
        
        public static string ProOnWatchTitle {
            get {
                return ResourceManager.GetString("ProOnWatchTitle", resourceCulture);
            }
        }
        
        public static string ProPowerBoostSubtitle {
            get {
                return ResourceManager.GetString("ProPowerBoostSubtitle", resourceCulture);
            }
        }
        
        public static string ProPowerBoostTitle {
            get {
                return ResourceManager.GetString("ProPowerBoostTitle", resourceCulture);
            }
        }
        
        public static string ProStartupGuardSubtitle {
            get {
                return ResourceManager.GetString("ProStartupGuardSubtitle", resourceCulture);
            }
        }
        
        public static string ProStartupGuardTitle {
            get {
                return ResourceManager.GetString("ProStartupGuardTitle", resourceCulture);
            }
        }
        
        public static string ProToolsSubtitle {
            get {
                return ResourceManager.GetString("ProToolsSubtitle", resourceCulture);
            }
        }
        
        public static string ProToolsTitle {
            get {
                return ResourceManager.GetString("ProToolsTitle", resourceCulture);
            }
        }
        
        public static string Publisher {
            get {
                return ResourceManager.GetString("Publisher", resourceCulture);
            }
        }
        
        public static string PUFeedback {
            get {
                return ResourceManager.GetString("PUFeedback", resourceCulture);
            }
        }
        
        public static string PUFeedbackBtn {
            get {
                return ResourceManager.GetString("PUFeedbackBtn", resourceCulture);
            }
        }
        
        public static string PUFeedbackText {
            get {
                return ResourceManager.GetString("PUFeedbackText", resourceCulture);
            }
        }
        
        public static string PULaterBtn {
            get {
                return ResourceManager.GetString("PULaterBtn", resourceCulture);
            }
        }
        
        public static string QuickScan {
            get {
                return ResourceManager.GetString("QuickScan", resourceCulture);
            }
        }
        
        public static string QuickScanDescription {
            get {
                return ResourceManager.GetString("QuickScanDescription", resourceCulture);
            }
        }
        
        public static string ReadyForRestarts {
            get {
                return ResourceManager.GetString("ReadyForRestarts", resourceCulture);
            }
        }
        
        public static string ReadyForRestartsDescription {
            get {
                return ResourceManager.GetString("ReadyForRestartsDescription", resourceCulture);
            }
        }
        
        public static string RealTimeOptimizer {
            get {
                return ResourceManager.GetString("RealTimeOptimizer", resourceCulture);
            }
        }
        
        public static string RecentlyDeletedFiles {
            get {
                return ResourceManager.GetString("RecentlyDeletedFiles", resourceCulture);
            }
        }
        
        public static string RecentlyDeletedFilesAnalyze {
            get {
                return ResourceManager.GetString("RecentlyDeletedFilesAnalyze", resourceCulture);
            }
        }
        
        public static string Refresh {
            get {
                return ResourceManager.GetString("Refresh", resourceCulture);
            }
        }
        
        public static string RefreshList {
            get {
                return ResourceManager.GetString("RefreshList", resourceCulture);
            }
        }
        
        public static string Register {
            get {
                return ResourceManager.GetString("Register", resourceCulture);
            }
        }
        
        public static string RegistryCleaner {
            get {
                return ResourceManager.GetString("RegistryCleaner", resourceCulture);
            }
        }
        
        public static string RegistryCleanerResultsTitle {
            get {
                return ResourceManager.GetString("RegistryCleanerResultsTitle", resourceCulture);
            }
        }
        
        public static string RegistryDefragmentation {
            get {
                return ResourceManager.GetString("RegistryDefragmentation", resourceCulture);
            }
        }
        
        public static string RegistryDefragmentationAnalyze {
            get {
                return ResourceManager.GetString("RegistryDefragmentationAnalyze", resourceCulture);
            }
        }
        
        public static string RegistryDefragmentationText {
            get {
                return ResourceManager.GetString("RegistryDefragmentationText", resourceCulture);
            }
        }
        
        public static string RegistryKey {
            get {
                return ResourceManager.GetString("RegistryKey", resourceCulture);
            }
        }
        
        public static string RegistryKeys {
            get {
                return ResourceManager.GetString("RegistryKeys", resourceCulture);
            }
        }
        
        public static string RegistryValue {
            get {
                return ResourceManager.GetString("RegistryValue", resourceCulture);
            }
        }
        
        public static string ReinstallSuggestion {
            get {
                return ResourceManager.GetString("ReinstallSuggestion", resourceCulture);
            }
        }
        
        public static string Remove {
            get {
                return ResourceManager.GetString("Remove", resourceCulture);
            }
        }
        
        public static string RemoveInvalidItemsWarning {
            get {
                return ResourceManager.GetString("RemoveInvalidItemsWarning", resourceCulture);
            }
        }
        
        public static string RemoveSelected {
            get {
                return ResourceManager.GetString("RemoveSelected", resourceCulture);
            }
        }
        
        public static string RenewNow {
            get {
                return ResourceManager.GetString("RenewNow", resourceCulture);
            }
        }
        
        public static string RepairNetworkLSP {
            get {
                return ResourceManager.GetString("RepairNetworkLSP", resourceCulture);
            }
        }
        
        public static string RepairNetworkLSPOpen {
            get {
                return ResourceManager.GetString("RepairNetworkLSPOpen", resourceCulture);
            }
        }
        
        public static string RepairNetworkLSPText {
            get {
                return ResourceManager.GetString("RepairNetworkLSPText", resourceCulture);
            }
        }
        
        public static string RescanNow {
            get {
                return ResourceManager.GetString("RescanNow", resourceCulture);
            }
        }
        
        public static string RestartLater {
            get {
                return ResourceManager.GetString("RestartLater", resourceCulture);
            }
        }
        
        public static string RestartNote {
            get {
                return ResourceManager.GetString("RestartNote", resourceCulture);
            }
        }
        
        public static string RestartNow {
            get {
                return ResourceManager.GetString("RestartNow", resourceCulture);
            }
        }
        
        public static string RestartsLeft {
            get {
                return ResourceManager.GetString("RestartsLeft", resourceCulture);
            }
        }
        
        public static string RestartsPopupDescription {
            get {
                return ResourceManager.GetString("RestartsPopupDescription", resourceCulture);
            }
        }
        
        public static string RestartsPopupRestartsIn {
            get {
                return ResourceManager.GetString("RestartsPopupRestartsIn", resourceCulture);
            }
        }
        
        public static string RestartsPopupRestartSoon {
            get {
                return ResourceManager.GetString("RestartsPopupRestartSoon", resourceCulture);
            }
        }
        
        public static string RestartsPopupSecondsCount {
            get {
                return ResourceManager.GetString("RestartsPopupSecondsCount", resourceCulture);
            }
        }
        
        public static string RestartText {
            get {
                return ResourceManager.GetString("RestartText", resourceCulture);
            }
        }
        
        public static string RestartTitle {
            get {
                return ResourceManager.GetString("RestartTitle", resourceCulture);
            }
        }
        
        public static string Restore {
            get {
                return ResourceManager.GetString("Restore", resourceCulture);
            }
        }
        
        public static string RestoreApplicationInstall {
            get {
                return ResourceManager.GetString("RestoreApplicationInstall", resourceCulture);
            }
        }
        
        public static string RestoreApplicationUninstall {
            get {
                return ResourceManager.GetString("RestoreApplicationUninstall", resourceCulture);
            }
        }
        
        public static string RestoreCancelledOperation {
            get {
                return ResourceManager.GetString("RestoreCancelledOperation", resourceCulture);
            }
        }
        
        public static string RestoreChanges {
            get {
                return ResourceManager.GetString("RestoreChanges", resourceCulture);
            }
        }
        
        public static string RestoreChangesOpen {
            get {
                return ResourceManager.GetString("RestoreChangesOpen", resourceCulture);
            }
        }
        
        public static string RestoreChangesText {
            get {
                return ResourceManager.GetString("RestoreChangesText", resourceCulture);
            }
        }
        
        public static string RestoreConfirmation {
            get {
                return ResourceManager.GetString("RestoreConfirmation", resourceCulture);
            }
        }
        
        public static string RestoreCustom {
            get {
                return ResourceManager.GetString("RestoreCustom", resourceCulture);
            }
        }
        
        public static string RestoreDefaults {
            get {
                return ResourceManager.GetString("RestoreDefaults", resourceCulture);
            }
        }
        
        public static string RestoreDriverInstall {
            get {
                return ResourceManager.GetString("RestoreDriverInstall", resourceCulture);
            }
        }
        
        public static string RestoreModifySettings {
            get {
                return ResourceManager.GetString("RestoreModifySettings", resourceCulture);
            }
        }
        
        public static string RestorePoint {
            get {
                return ResourceManager.GetString("RestorePoint", resourceCulture);
            }
        }
        
        public static string RestorePointCreated {
            get {
                return ResourceManager.GetString("RestorePointCreated", resourceCulture);
            }
        }
        
        public static string RestorePointInfo {
            get {
                return ResourceManager.GetString("RestorePointInfo", resourceCulture);
            }
        }
        
        public static string RestorePointManager {
            get {
                return ResourceManager.GetString("RestorePointManager", resourceCulture);
            }
        }
        
        public static string RestorePointManagerShow {
            get {
                return ResourceManager.GetString("RestorePointManagerShow", resourceCulture);
            }
        }
        
        public static string RestorePointType {
            get {
                return ResourceManager.GetString("RestorePointType", resourceCulture);
            }
        }
        
        public static string RestoreRegistryConfirmation {
            get {
                return ResourceManager.GetString("RestoreRegistryConfirmation", resourceCulture);
            }
        }
        
        public static string RestoreToolBootEntry {
            get {
                return ResourceManager.GetString("RestoreToolBootEntry", resourceCulture);
            }
        }
        
        public static string RestoreToolChangesCount {
            get {
                return ResourceManager.GetString("RestoreToolChangesCount", resourceCulture);
            }
        }
        
        public static string RestoreToolDesc {
            get {
                return ResourceManager.GetString("RestoreToolDesc", resourceCulture);
            }
        }
        
        public static string RestoreToolErrorBoot {
            get {
                return ResourceManager.GetString("RestoreToolErrorBoot", resourceCulture);
            }
        }
        
        public static string RestoreToolErrorDescription {
            get {
                return ResourceManager.GetString("RestoreToolErrorDescription", resourceCulture);
            }
        }
        
        public static string RestoreToolErrorRegistry {
            get {
                return ResourceManager.GetString("RestoreToolErrorRegistry", resourceCulture);
            }
        }
        
        public static string RestoreToolRegistryEntry {
            get {
                return ResourceManager.GetString("RestoreToolRegistryEntry", resourceCulture);
            }
        }
        
        public static string RestoreToolRestore {
            get {
                return ResourceManager.GetString("RestoreToolRestore", resourceCulture);
            }
        }
        
        public static string RestoreToolRevertDetails {
            get {
                return ResourceManager.GetString("RestoreToolRevertDetails", resourceCulture);
            }
        }
        
        public static string RestoreToolRevertingChanges {
            get {
                return ResourceManager.GetString("RestoreToolRevertingChanges", resourceCulture);
            }
        }
        
        public static string RestoreToolRevertRegistryTitle {
            get {
                return ResourceManager.GetString("RestoreToolRevertRegistryTitle", resourceCulture);
            }
        }
        
        public static string RestoreToolRevertRegistryToDate {
            get {
                return ResourceManager.GetString("RestoreToolRevertRegistryToDate", resourceCulture);
            }
        }
    }
}
