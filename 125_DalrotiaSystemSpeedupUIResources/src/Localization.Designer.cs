namespace Dalrotia.SystemSpeedup.UI.Resources.Text {
    /// <summary>
    ///   Klasa zasobu silnie typowanego użyteczna do wyszukiwania zlokalizowanych ciągów znaków itp.
    /// </summary>
    // Ta klasa została wygenerowana automatycznie za pomocą klasy StronglyTypedResourceBuilder
    // przez narzędzie takie jak ResGen lub Visual Studio.
    // Aby dodać lub usunąć element członkowski, edytuj plik .ResX, a następnie ponownie uruchom narzędzie ResGen
    // z opcją /str lub ponownie utwórz projekt programu VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public partial class Localization {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public Localization() {
        }
        
        /// <summary>
        ///   Zwraca buforowane wystąpienie elementu ResourceManager używane przez tę klasę.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Dalrotia.SystemSpeedup.UI.Resources.Text.Localization", typeof(Localization).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Zastępuje właściwość CurrentUICulture bieżącego wątku dla wszystkich
        ///   przypadków przeszukiwania zasobów przy użyciu tej silnie typowanej klasy zasobów.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string Aborted {
            get {
                return ResourceManager.GetString("Aborted", resourceCulture);
            }
        }
        
        public static string About {
            get {
                return ResourceManager.GetString("About", resourceCulture);
            }
        }
        
        public static string AboutBuyActivate {
            get {
                return ResourceManager.GetString("AboutBuyActivate", resourceCulture);
            }
        }
        
        public static string AboutCheckingForUpdatesNotification {
            get {
                return ResourceManager.GetString("AboutCheckingForUpdatesNotification", resourceCulture);
            }
        }
        
        public static string AboutCopyright {
            get {
                return ResourceManager.GetString("AboutCopyright", resourceCulture);
            }
        }
        
        public static string AboutExpiration {
            get {
                return ResourceManager.GetString("AboutExpiration", resourceCulture);
            }
        }
        
        public static string AboutExpired {
            get {
                return ResourceManager.GetString("AboutExpired", resourceCulture);
            }
        }
        
        public static string AboutFreeVersion {
            get {
                return ResourceManager.GetString("AboutFreeVersion", resourceCulture);
            }
        }
        
        public static string AboutFullVersion {
            get {
                return ResourceManager.GetString("AboutFullVersion", resourceCulture);
            }
        }
        
        public static string AboutLicenseEmail {
            get {
                return ResourceManager.GetString("AboutLicenseEmail", resourceCulture);
            }
        }
        
        public static string AboutLicenseExpired {
            get {
                return ResourceManager.GetString("AboutLicenseExpired", resourceCulture);
            }
        }
        
        public static string AboutProVersion {
            get {
                return ResourceManager.GetString("AboutProVersion", resourceCulture);
            }
        }
        
        public static string AboutRightsReserved {
            get {
                return ResourceManager.GetString("AboutRightsReserved", resourceCulture);
            }
        }
        
        public static string AboutSubscription {
            get {
                return ResourceManager.GetString("AboutSubscription", resourceCulture);
            }
        }
        
        public static string AboutTitle {
            get {
                return ResourceManager.GetString("AboutTitle", resourceCulture);
            }
        }
        
        public static string AboutTrialLicenseExpired {
            get {
                return ResourceManager.GetString("AboutTrialLicenseExpired", resourceCulture);
            }
        }
        
        public static string AboutTrialVersionNoRepairLeft {
            get {
                return ResourceManager.GetString("AboutTrialVersionNoRepairLeft", resourceCulture);
            }
        }
        
        public static string AboutTrialVersionOneRepairLeft {
            get {
                return ResourceManager.GetString("AboutTrialVersionOneRepairLeft", resourceCulture);
            }
        }
        
        public static string AboutValidateLicenseNotification {
            get {
                return ResourceManager.GetString("AboutValidateLicenseNotification", resourceCulture);
            }
        }
        
        public static string AboutValidateLicenseNotificationFailure {
            get {
                return ResourceManager.GetString("AboutValidateLicenseNotificationFailure", resourceCulture);
            }
        }
        
        public static string AboutVersion {
            get {
                return ResourceManager.GetString("AboutVersion", resourceCulture);
            }
        }
        
        public static string AboutVersionAndCheckForUpdates {
            get {
                return ResourceManager.GetString("AboutVersionAndCheckForUpdates", resourceCulture);
            }
        }
        
        public static string AccessedDaysOld {
            get {
                return ResourceManager.GetString("AccessedDaysOld", resourceCulture);
            }
        }
        
        public static string AccessedDaysOldDescription {
            get {
                return ResourceManager.GetString("AccessedDaysOldDescription", resourceCulture);
            }
        }
        
        public static string Achievable {
            get {
                return ResourceManager.GetString("Achievable", resourceCulture);
            }
        }
        
        public static string Achievable1 {
            get {
                return ResourceManager.GetString("Achievable1", resourceCulture);
            }
        }
        
        public static string ActivateNow {
            get {
                return ResourceManager.GetString("ActivateNow", resourceCulture);
            }
        }
        
        public static string ActivateOnWatchEnable {
            get {
                return ResourceManager.GetString("ActivateOnWatchEnable", resourceCulture);
            }
        }
        
        public static string ActivateOnWatchQuestion {
            get {
                return ResourceManager.GetString("ActivateOnWatchQuestion", resourceCulture);
            }
        }
        
        public static string ActivateOnWatchRemindWhenToClean {
            get {
                return ResourceManager.GetString("ActivateOnWatchRemindWhenToClean", resourceCulture);
            }
        }
        
        public static string ActivateOnWatchRemoveAll {
            get {
                return ResourceManager.GetString("ActivateOnWatchRemoveAll", resourceCulture);
            }
        }
        
        public static string ActivateOnWatchRemoveSafe {
            get {
                return ResourceManager.GetString("ActivateOnWatchRemoveSafe", resourceCulture);
            }
        }
        
        public static string ActivateOnWatchSubtitle {
            get {
                return ResourceManager.GetString("ActivateOnWatchSubtitle", resourceCulture);
            }
        }
        
        public static string ActivateOnWatchTitle {
            get {
                return ResourceManager.GetString("ActivateOnWatchTitle", resourceCulture);
            }
        }
        
        public static string ActivateYourProductWithActivationCode {
            get {
                return ResourceManager.GetString("ActivateYourProductWithActivationCode", resourceCulture);
            }
        }
        
        public static string ActivationCodeReceivedInEmailOrConfirmation {
            get {
                return ResourceManager.GetString("ActivationCodeReceivedInEmailOrConfirmation", resourceCulture);
            }
        }
        
        public static string ActivationConnectFailed {
            get {
                return ResourceManager.GetString("ActivationConnectFailed", resourceCulture);
            }
        }
        
        public static string Activity {
            get {
                return ResourceManager.GetString("Activity", resourceCulture);
            }
        }
        
        public static string Add {
            get {
                return ResourceManager.GetString("Add", resourceCulture);
            }
        }
        
        public static string AddFiles {
            get {
                return ResourceManager.GetString("AddFiles", resourceCulture);
            }
        }
        
        public static string AddFolder {
            get {
                return ResourceManager.GetString("AddFolder", resourceCulture);
            }
        }
        
        public static string AdditionalLocations {
            get {
                return ResourceManager.GetString("AdditionalLocations", resourceCulture);
            }
        }
        
        public static string AdditionalLocationsDescription {
            get {
                return ResourceManager.GetString("AdditionalLocationsDescription", resourceCulture);
            }
        }
        
        public static string AddToExclusionList {
            get {
                return ResourceManager.GetString("AddToExclusionList", resourceCulture);
            }
        }
        
        public static string AdvancedCleanerCheckResults {
            get {
                return ResourceManager.GetString("AdvancedCleanerCheckResults", resourceCulture);
            }
        }
        
        public static string AdvancedCleanerCustomize {
            get {
                return ResourceManager.GetString("AdvancedCleanerCustomize", resourceCulture);
            }
        }
        
        public static string AdvancedCleanerFreeUp {
            get {
                return ResourceManager.GetString("AdvancedCleanerFreeUp", resourceCulture);
            }
        }
        
        public static string AdvancedCleanerOptimize {
            get {
                return ResourceManager.GetString("AdvancedCleanerOptimize", resourceCulture);
            }
        }
        
        public static string AdvancedCleanerTitle {
            get {
                return ResourceManager.GetString("AdvancedCleanerTitle", resourceCulture);
            }
        }
        
        public static string AdvancedCleanerTuneUp {
            get {
                return ResourceManager.GetString("AdvancedCleanerTuneUp", resourceCulture);
            }
        }
        
        public static string AdvancedCleanerWarningHarmfulItems {
            get {
                return ResourceManager.GetString("AdvancedCleanerWarningHarmfulItems", resourceCulture);
            }
        }
        
        public static string AdvancedSettings {
            get {
                return ResourceManager.GetString("AdvancedSettings", resourceCulture);
            }
        }
        
        public static string AfterCleanupAction1 {
            get {
                return ResourceManager.GetString("AfterCleanupAction1", resourceCulture);
            }
        }
        
        public static string AfterCleanupAction2 {
            get {
                return ResourceManager.GetString("AfterCleanupAction2", resourceCulture);
            }
        }
        
        public static string All {
            get {
                return ResourceManager.GetString("All", resourceCulture);
            }
        }
        
        public static string AllDrivesInTotal {
            get {
                return ResourceManager.GetString("AllDrivesInTotal", resourceCulture);
            }
        }
        
        public static string AllEntriesOptimized {
            get {
                return ResourceManager.GetString("AllEntriesOptimized", resourceCulture);
            }
        }
        
        public static string Analyze {
            get {
                return ResourceManager.GetString("Analyze", resourceCulture);
            }
        }
        
        public static string Analyzer {
            get {
                return ResourceManager.GetString("Analyzer", resourceCulture);
            }
        }
        
        public static string AnalyzerText {
            get {
                return ResourceManager.GetString("AnalyzerText", resourceCulture);
            }
        }
        
        public static string Analyzing {
            get {
                return ResourceManager.GetString("Analyzing", resourceCulture);
            }
        }
        
        public static string AppIntegrityCheckFailed {
            get {
                return ResourceManager.GetString("AppIntegrityCheckFailed", resourceCulture);
            }
        }
        
        public static string Application {
            get {
                return ResourceManager.GetString("Application", resourceCulture);
            }
        }
        
        public static string ApplicationStartupLoadingText {
            get {
                return ResourceManager.GetString("ApplicationStartupLoadingText", resourceCulture);
            }
        }
        
        public static string Apply {
            get {
                return ResourceManager.GetString("Apply", resourceCulture);
            }
        }
        
        public static string Automatic {
            get {
                return ResourceManager.GetString("Automatic", resourceCulture);
            }
        }
        
        public static string AutomaticallyRepairAfterScan {
            get {
                return ResourceManager.GetString("AutomaticallyRepairAfterScan", resourceCulture);
            }
        }
        
        public static string AutoRestarts {
            get {
                return ResourceManager.GetString("AutoRestarts", resourceCulture);
            }
        }
        
        public static string QuaneTo {
            get {
                return ResourceManager.GetString("QuaneTo", resourceCulture);
            }
        }
        
        public static string Back {
            get {
                return ResourceManager.GetString("Back", resourceCulture);
            }
        }
        
        public static string BackupAndRestoreTitle {
            get {
                return ResourceManager.GetString("BackupAndRestoreTitle", resourceCulture);
            }
        }
        
        public static string BackupDate {
            get {
                return ResourceManager.GetString("BackupDate", resourceCulture);
            }
        }
        
        public static string BackupOrRestoreRegistry {
            get {
                return ResourceManager.GetString("BackupOrRestoreRegistry", resourceCulture);
            }
        }
        
        public static string BackupOrRestoreRegistryOpen {
            get {
                return ResourceManager.GetString("BackupOrRestoreRegistryOpen", resourceCulture);
            }
        }
        
        public static string BackupOrRestoreRegistryText {
            get {
                return ResourceManager.GetString("BackupOrRestoreRegistryText", resourceCulture);
            }
        }
        
        public static string BackupRecoveryToolsDashboard {
            get {
                return ResourceManager.GetString("BackupRecoveryToolsDashboard", resourceCulture);
            }
        }
        
        public static string BackupRepairNetworkLSP {
            get {
                return ResourceManager.GetString("BackupRepairNetworkLSP", resourceCulture);
            }
        }
        
        public static string BatteryCharging {
            get {
                return ResourceManager.GetString("BatteryCharging", resourceCulture);
            }
        }
        
        public static string BatteryCurrentCapacity {
            get {
                return ResourceManager.GetString("BatteryCurrentCapacity", resourceCulture);
            }
        }
        
        public static string BatteryHealth {
            get {
                return ResourceManager.GetString("BatteryHealth", resourceCulture);
            }
        }
        
        public static string BatteryInfoToolDesc {
            get {
                return ResourceManager.GetString("BatteryInfoToolDesc", resourceCulture);
            }
        }
        
        public static string BatteryInfoToolTitle {
            get {
                return ResourceManager.GetString("BatteryInfoToolTitle", resourceCulture);
            }
        }
        
        public static string BatteryInitialDesignCapacity {
            get {
                return ResourceManager.GetString("BatteryInitialDesignCapacity", resourceCulture);
            }
        }
        
        public static string BatteryLeft {
            get {
                return ResourceManager.GetString("BatteryLeft", resourceCulture);
            }
        }
        
        public static string BatteryNotCharging {
            get {
                return ResourceManager.GetString("BatteryNotCharging", resourceCulture);
            }
        }
        
        public static string BenefitsBootTimeSaved {
            get {
                return ResourceManager.GetString("BenefitsBootTimeSaved", resourceCulture);
            }
        }
        
        public static string BenefitsFreedupSpace {
            get {
                return ResourceManager.GetString("BenefitsFreedupSpace", resourceCulture);
            }
        }
        
        public static string BenefitsIssuesFixed {
            get {
                return ResourceManager.GetString("BenefitsIssuesFixed", resourceCulture);
            }
        }
        
        public static string BenefitsNoBootTimeSaved {
            get {
                return ResourceManager.GetString("BenefitsNoBootTimeSaved", resourceCulture);
            }
        }
        
        public static string BenefitsNoIssuesFixed {
            get {
                return ResourceManager.GetString("BenefitsNoIssuesFixed", resourceCulture);
            }
        }
        
        public static string BenefitsNoSpaceFreedup {
            get {
                return ResourceManager.GetString("BenefitsNoSpaceFreedup", resourceCulture);
            }
        }
        
        public static string BenefitsPeriodOfTime {
            get {
                return ResourceManager.GetString("BenefitsPeriodOfTime", resourceCulture);
            }
        }
        
        public static string BenefitsTimeFormat {
            get {
                return ResourceManager.GetString("BenefitsTimeFormat", resourceCulture);
            }
        }
        
        public static string BootCurrentTime {
            get {
                return ResourceManager.GetString("BootCurrentTime", resourceCulture);
            }
        }
        
        public static string BootDefragmentingDescription {
            get {
                return ResourceManager.GetString("BootDefragmentingDescription", resourceCulture);
            }
        }
        
        public static string BootDoneUpsellSubtitle1 {
            get {
                return ResourceManager.GetString("BootDoneUpsellSubtitle1", resourceCulture);
            }
        }
        
        public static string BootDoneUpsellSubtitle2 {
            get {
                return ResourceManager.GetString("BootDoneUpsellSubtitle2", resourceCulture);
            }
        }
        
        public static string BootDoneUpsellTitle {
            get {
                return ResourceManager.GetString("BootDoneUpsellTitle", resourceCulture);
            }
        }
        
        public static string BootItemDisableButtonTooltip {
            get {
                return ResourceManager.GetString("BootItemDisableButtonTooltip", resourceCulture);
            }
        }
        
        public static string BootOpimizerCurrentDescription {
            get {
                return ResourceManager.GetString("BootOpimizerCurrentDescription", resourceCulture);
            }
        }
        
        public static string BootOptimizationDescription {
            get {
                return ResourceManager.GetString("BootOptimizationDescription", resourceCulture);
            }
        }
        
        public static string BootOptimizer {
            get {
                return ResourceManager.GetString("BootOptimizer", resourceCulture);
            }
        }
        
        public static string BootOptimizerAdviceExplanation {
            get {
                return ResourceManager.GetString("BootOptimizerAdviceExplanation", resourceCulture);
            }
        }
        
        public static string BootOptimizerAutorunAll {
            get {
                return ResourceManager.GetString("BootOptimizerAutorunAll", resourceCulture);
            }
        }
        
        public static string BootOptimizerAutorunCurrent {
            get {
                return ResourceManager.GetString("BootOptimizerAutorunCurrent", resourceCulture);
            }
        }
        
        public static string BootOptimizerColumnName {
            get {
                return ResourceManager.GetString("BootOptimizerColumnName", resourceCulture);
            }
        }
        
        public static string BootOptimizerColumnPublisher {
            get {
                return ResourceManager.GetString("BootOptimizerColumnPublisher", resourceCulture);
            }
        }
        
        public static string BootOptimizerColumnSelection {
            get {
                return ResourceManager.GetString("BootOptimizerColumnSelection", resourceCulture);
            }
        }
        
        public static string BootOptimizerColumnState {
            get {
                return ResourceManager.GetString("BootOptimizerColumnState", resourceCulture);
            }
        }
        
        public static string BootOptimizerConfirmRemoveState {
            get {
                return ResourceManager.GetString("BootOptimizerConfirmRemoveState", resourceCulture);
            }
        }
        
        public static string BootOptimizerCurrent {
            get {
                return ResourceManager.GetString("BootOptimizerCurrent", resourceCulture);
            }
        }
        
        public static string BootOptimizerDoneDone {
            get {
                return ResourceManager.GetString("BootOptimizerDoneDone", resourceCulture);
            }
        }
        
        public static string BootOptimizerDoneSubtitleCancelled {
            get {
                return ResourceManager.GetString("BootOptimizerDoneSubtitleCancelled", resourceCulture);
            }
        }
        
        public static string BootOptimizerDoneSubtitleFinished {
            get {
                return ResourceManager.GetString("BootOptimizerDoneSubtitleFinished", resourceCulture);
            }
        }
        
        public static string BootOptimizerDoneTitleCancelled {
            get {
                return ResourceManager.GetString("BootOptimizerDoneTitleCancelled", resourceCulture);
            }
        }
        
        public static string BootOptimizerDoneTitleFinished {
            get {
                return ResourceManager.GetString("BootOptimizerDoneTitleFinished", resourceCulture);
            }
        }
        
        public static string BootOptimizerExplanation {
            get {
                return ResourceManager.GetString("BootOptimizerExplanation", resourceCulture);
            }
        }
        
        public static string BootOptimizerExplanationSubtitle {
            get {
                return ResourceManager.GetString("BootOptimizerExplanationSubtitle", resourceCulture);
            }
        }
        
        public static string BootOptimizerHideOptimizedItems {
            get {
                return ResourceManager.GetString("BootOptimizerHideOptimizedItems", resourceCulture);
            }
        }
        
        public static string BootOptimizerHideUnchanged {
            get {
                return ResourceManager.GetString("BootOptimizerHideUnchanged", resourceCulture);
            }
        }
        
        public static string BootOptimizerHighModeDesc1 {
            get {
                return ResourceManager.GetString("BootOptimizerHighModeDesc1", resourceCulture);
            }
        }
        
        public static string BootOptimizerHighModeDesc1Line2 {
            get {
                return ResourceManager.GetString("BootOptimizerHighModeDesc1Line2", resourceCulture);
            }
        }
        
        public static string BootOptimizerHighModeDesc2 {
            get {
                return ResourceManager.GetString("BootOptimizerHighModeDesc2", resourceCulture);
            }
        }
        
        public static string BootOptimizerHighModeDesc3 {
            get {
                return ResourceManager.GetString("BootOptimizerHighModeDesc3", resourceCulture);
            }
        }
        
        public static string BootOptimizerHyperBoostReason {
            get {
                return ResourceManager.GetString("BootOptimizerHyperBoostReason", resourceCulture);
            }
        }
        
        public static string BootOptimizerModeDescBootTime {
            get {
                return ResourceManager.GetString("BootOptimizerModeDescBootTime", resourceCulture);
            }
        }
        
        public static string BootOptimizerModeHigh {
            get {
                return ResourceManager.GetString("BootOptimizerModeHigh", resourceCulture);
            }
        }
        
        public static string BootOptimizerModeHighDescription {
            get {
                return ResourceManager.GetString("BootOptimizerModeHighDescription", resourceCulture);
            }
        }
        
        public static string BootOptimizerModeNormal {
            get {
                return ResourceManager.GetString("BootOptimizerModeNormal", resourceCulture);
            }
        }
        
        public static string BootOptimizerModeNormalDescription {
            get {
                return ResourceManager.GetString("BootOptimizerModeNormalDescription", resourceCulture);
            }
        }
        
        public static string BootOptimizerNormalModeDesc1 {
            get {
                return ResourceManager.GetString("BootOptimizerNormalModeDesc1", resourceCulture);
            }
        }
        
        public static string BootOptimizerNormalModeDesc1Line2 {
            get {
                return ResourceManager.GetString("BootOptimizerNormalModeDesc1Line2", resourceCulture);
            }
        }
        
        public static string BootOptimizerOptions {
            get {
                return ResourceManager.GetString("BootOptimizerOptions", resourceCulture);
            }
        }
        
        public static string BootOptimizerPreselection {
            get {
                return ResourceManager.GetString("BootOptimizerPreselection", resourceCulture);
            }
        }
        
        public static string BootOptimizerRecommendation {
            get {
                return ResourceManager.GetString("BootOptimizerRecommendation", resourceCulture);
            }
        }
        
        public static string BootOptimizerRecommended {
            get {
                return ResourceManager.GetString("BootOptimizerRecommended", resourceCulture);
            }
        }
        
        public static string BootOptimizerRegularOptimizationReason {
            get {
                return ResourceManager.GetString("BootOptimizerRegularOptimizationReason", resourceCulture);
            }
        }
        
        public static string BootOptimizerRemoveServiceNote {
            get {
                return ResourceManager.GetString("BootOptimizerRemoveServiceNote", resourceCulture);
            }
        }
        
        public static string BootOptimizerRemoveStartupNote {
            get {
                return ResourceManager.GetString("BootOptimizerRemoveStartupNote", resourceCulture);
            }
        }
        
        public static string BootOptimizerResetToCurrentStates {
            get {
                return ResourceManager.GetString("BootOptimizerResetToCurrentStates", resourceCulture);
            }
        }
        
        public static string BootOptimizerResetToRecommendedStates {
            get {
                return ResourceManager.GetString("BootOptimizerResetToRecommendedStates", resourceCulture);
            }
        }
        
        public static string BootOptimizerRestartToGetTime {
            get {
                return ResourceManager.GetString("BootOptimizerRestartToGetTime", resourceCulture);
            }
        }
        
        public static string BootOptimizerRestartToGetTimeDescr {
            get {
                return ResourceManager.GetString("BootOptimizerRestartToGetTimeDescr", resourceCulture);
            }
        }
        
        public static string BootOptimizerRestore {
            get {
                return ResourceManager.GetString("BootOptimizerRestore", resourceCulture);
            }
        }
        
        public static string BootOptimizerResultsTitle {
            get {
                return ResourceManager.GetString("BootOptimizerResultsTitle", resourceCulture);
            }
        }
        
        public static string BootOptimizerScanningFoundItems {
            get {
                return ResourceManager.GetString("BootOptimizerScanningFoundItems", resourceCulture);
            }
        }
        
        public static string BootOptimizerSchedulerTasks {
            get {
                return ResourceManager.GetString("BootOptimizerSchedulerTasks", resourceCulture);
            }
        }
        
        public static string BootOptimizerServices {
            get {
                return ResourceManager.GetString("BootOptimizerServices", resourceCulture);
            }
        }
        
        public static string BootOptimizerShowAllItems {
            get {
                return ResourceManager.GetString("BootOptimizerShowAllItems", resourceCulture);
            }
        }
        
        public static string BootOptimizerShowInvalidEntries {
            get {
                return ResourceManager.GetString("BootOptimizerShowInvalidEntries", resourceCulture);
            }
        }
        
        public static string BootOptimizerShowNewItems {
            get {
                return ResourceManager.GetString("BootOptimizerShowNewItems", resourceCulture);
            }
        }
        
        public static string BootOptimizerShowUnchanged {
            get {
                return ResourceManager.GetString("BootOptimizerShowUnchanged", resourceCulture);
            }
        }
        
        public static string BootOptimizerStartupAll {
            get {
                return ResourceManager.GetString("BootOptimizerStartupAll", resourceCulture);
            }
        }
        
        public static string BootOptimizerStartupCurrent {
            get {
                return ResourceManager.GetString("BootOptimizerStartupCurrent", resourceCulture);
            }
        }
        
        public static string BootOptimizerStateDelayed {
            get {
                return ResourceManager.GetString("BootOptimizerStateDelayed", resourceCulture);
            }
        }
        
        public static string BootOptimizerStateDisabled {
            get {
                return ResourceManager.GetString("BootOptimizerStateDisabled", resourceCulture);
            }
        }
        
        public static string BootOptimizerStateEnabled {
            get {
                return ResourceManager.GetString("BootOptimizerStateEnabled", resourceCulture);
            }
        }
        
        public static string BootOptimizerStateManual {
            get {
                return ResourceManager.GetString("BootOptimizerStateManual", resourceCulture);
            }
        }
        
        public static string BootOptimizerStateRemoved {
            get {
                return ResourceManager.GetString("BootOptimizerStateRemoved", resourceCulture);
            }
        }
        
        public static string BootOptimizerSubtitle {
            get {
                return ResourceManager.GetString("BootOptimizerSubtitle", resourceCulture);
            }
        }
        
        public static string BootOptimizerTitle {
            get {
                return ResourceManager.GetString("BootOptimizerTitle", resourceCulture);
            }
        }
        
        public static string BootOptimizerWindowsUpdateReason {
            get {
                return ResourceManager.GetString("BootOptimizerWindowsUpdateReason", resourceCulture);
            }
        }
        
        public static string BootTimeAfterRestart {
            get {
                return ResourceManager.GetString("BootTimeAfterRestart", resourceCulture);
            }
        }
        
        public static string BootTimeDescription {
            get {
                return ResourceManager.GetString("BootTimeDescription", resourceCulture);
            }
        }
        
        public static string BootTimeIsAbsent {
            get {
                return ResourceManager.GetString("BootTimeIsAbsent", resourceCulture);
            }
        }
        
        public static string BootTimeIsMeasuring {
            get {
                return ResourceManager.GetString("BootTimeIsMeasuring", resourceCulture);
            }
        }
        
        public static string BootTimeOptimized {
            get {
                return ResourceManager.GetString("BootTimeOptimized", resourceCulture);
            }
        }
        
        public static string BootTimeUltraBootEnd {
            get {
                return ResourceManager.GetString("BootTimeUltraBootEnd", resourceCulture);
            }
        }
        
        public static string BootTimeUltraBootEndAdv {
            get {
                return ResourceManager.GetString("BootTimeUltraBootEndAdv", resourceCulture);
            }
        }
        
        public static string BootTimeUnits {
            get {
                return ResourceManager.GetString("BootTimeUnits", resourceCulture);
            }
        }
        
        public static string BrokenItemDescription {
            get {
                return ResourceManager.GetString("BrokenItemDescription", resourceCulture);
            }
        }
        
        public static string BrowserExtensionsManager {
            get {
                return ResourceManager.GetString("BrowserExtensionsManager", resourceCulture);
            }
        }
        
        public static string BtnActivateNow {
            get {
                return ResourceManager.GetString("BtnActivateNow", resourceCulture);
            }
        }
        
        public static string BtnCheckForUpdates {
            get {
                return ResourceManager.GetString("BtnCheckForUpdates", resourceCulture);
            }
        }
        
        public static string BtnCheckRegistration {
            get {
                return ResourceManager.GetString("BtnCheckRegistration", resourceCulture);
            }
        }
        
        public static string BuyLicense {
            get {
                return ResourceManager.GetString("BuyLicense", resourceCulture);
            }
        }
        
        public static string BuyNowBannerActivate {
            get {
                return ResourceManager.GetString("BuyNowBannerActivate", resourceCulture);
            }
        }
        
        public static string BuyNowBannerGetItNow {
            get {
                return ResourceManager.GetString("BuyNowBannerGetItNow", resourceCulture);
            }
        }
        
        public static string BuyNowBannerText {
            get {
                return ResourceManager.GetString("BuyNowBannerText", resourceCulture);
            }
        }
        
        public static string BuyNowBannerTitle {
            get {
                return ResourceManager.GetString("BuyNowBannerTitle", resourceCulture);
            }
        }
        
        public static string BuyOnline {
            get {
                return ResourceManager.GetString("BuyOnline", resourceCulture);
            }
        }
        
        public static string Cancel {
            get {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }
        
        public static string CannotNavigateToLocationError {
            get {
                return ResourceManager.GetString("CannotNavigateToLocationError", resourceCulture);
            }
        }
        
        public static string Category {
            get {
                return ResourceManager.GetString("Category", resourceCulture);
            }
        }
        
        public static string CategoryResultSearchBox {
            get {
                return ResourceManager.GetString("CategoryResultSearchBox", resourceCulture);
            }
        }
        
        public static string CheckAllInGroup {
            get {
                return ResourceManager.GetString("CheckAllInGroup", resourceCulture);
            }
        }
        
        public static string CheckUpdateConnectFailed {
            get {
                return ResourceManager.GetString("CheckUpdateConnectFailed", resourceCulture);
            }
        }
        
        public static string CheckUseTLS {
            get {
                return ResourceManager.GetString("CheckUseTLS", resourceCulture);
            }
        }
        
        public static string Clean {
            get {
                return ResourceManager.GetString("Clean", resourceCulture);
            }
        }
        
        public static string CleanDoneAutomaticCleaning {
            get {
                return ResourceManager.GetString("CleanDoneAutomaticCleaning", resourceCulture);
            }
        }
        
        public static string CleanDoneDone {
            get {
                return ResourceManager.GetString("CleanDoneDone", resourceCulture);
            }
        }
        
        public static string CleanDoneItemsCleaned {
            get {
                return ResourceManager.GetString("CleanDoneItemsCleaned", resourceCulture);
            }
        }
        
        public static string CleanDoneLessItems {
            get {
                return ResourceManager.GetString("CleanDoneLessItems", resourceCulture);
            }
        }
        
        public static string CleanDoneTotalAmountCleaned {
            get {
                return ResourceManager.GetString("CleanDoneTotalAmountCleaned", resourceCulture);
            }
        }
        
        public static string CleanDoneUpsellSubtitle1 {
            get {
                return ResourceManager.GetString("CleanDoneUpsellSubtitle1", resourceCulture);
            }
        }
        
        public static string CleanDoneUpsellSubtitle2 {
            get {
                return ResourceManager.GetString("CleanDoneUpsellSubtitle2", resourceCulture);
            }
        }
        
        public static string CleanDoneUpsellTitle {
            get {
                return ResourceManager.GetString("CleanDoneUpsellTitle", resourceCulture);
            }
        }
        
        public static string CleaneDoneAmountCleaned {
            get {
                return ResourceManager.GetString("CleaneDoneAmountCleaned", resourceCulture);
            }
        }
        
        public static string CleaneDoneUpsellPartialOptimized {
            get {
                return ResourceManager.GetString("CleaneDoneUpsellPartialOptimized", resourceCulture);
            }
        }
        
        public static string CleanerCancelling {
            get {
                return ResourceManager.GetString("CleanerCancelling", resourceCulture);
            }
        }
        
        public static string CleanerCheckAllHarmfulConfirmationText {
            get {
                return ResourceManager.GetString("CleanerCheckAllHarmfulConfirmationText", resourceCulture);
            }
        }
        
        public static string CleanerCheckAllHarmfulConfirmationTextPrivacy {
            get {
                return ResourceManager.GetString("CleanerCheckAllHarmfulConfirmationTextPrivacy", resourceCulture);
            }
        }
        
        public static string CleanerCheckAllHarmfulConfirmationTextRegistry {
            get {
                return ResourceManager.GetString("CleanerCheckAllHarmfulConfirmationTextRegistry", resourceCulture);
            }
        }
        
        public static string CleanerCheckHarmfulBottomlineText {
            get {
                return ResourceManager.GetString("CleanerCheckHarmfulBottomlineText", resourceCulture);
            }
        }
        
        public static string CleanerCheckHarmfulBottomlineTextPlural {
            get {
                return ResourceManager.GetString("CleanerCheckHarmfulBottomlineTextPlural", resourceCulture);
            }
        }
        
        public static string CleanerCheckHarmfulConfirmationMsg {
            get {
                return ResourceManager.GetString("CleanerCheckHarmfulConfirmationMsg", resourceCulture);
            }
        }
        
        public static string CleanerCheckHarmfulConfirmationMsgPlural {
            get {
                return ResourceManager.GetString("CleanerCheckHarmfulConfirmationMsgPlural", resourceCulture);
            }
        }
    }
}
