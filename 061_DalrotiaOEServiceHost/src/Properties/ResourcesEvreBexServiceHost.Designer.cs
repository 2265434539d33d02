namespace Dalrotia.OE.ServiceHost.Properties {
    using System;
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public partial class ResourcesEvreBexServiceHost {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;

        #pragma warning disable CA1811
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "Used in macros")]
        #pragma warning restore CA1811
        internal ResourcesEvreBexServiceHost() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.Equals(null, resourceMan)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Dalrotia.OE.ServiceHost.Properties.ResourcesEvreBexServiceHost", typeof(ResourcesEvreBexServiceHost).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string AvActionComputerSecure {
            get {
                return ResourceManager.GetString("AvActionComputerSecure", resourceCulture);
            }
        }
        
        public static string AvActionLicenseError {
            get {
                return ResourceManager.GetString("AvActionLicenseError", resourceCulture);
            }
        }
        
        public static string AvActionMultipleServiceError {
            get {
                return ResourceManager.GetString("AvActionMultipleServiceError", resourceCulture);
            }
        }
        
        public static string AvActionRestartRequired {
            get {
                return ResourceManager.GetString("AvActionRestartRequired", resourceCulture);
            }
        }
        
        public static string AvActionServiceDisabled {
            get {
                return ResourceManager.GetString("AvActionServiceDisabled", resourceCulture);
            }
        }
        
        public static string AvActionServiceSnoozed {
            get {
                return ResourceManager.GetString("AvActionServiceSnoozed", resourceCulture);
            }
        }
        
        public static string AvActionServiceStopped {
            get {
                return ResourceManager.GetString("AvActionServiceStopped", resourceCulture);
            }
        }
        
        public static string AvActionServiceUnknown {
            get {
                return ResourceManager.GetString("AvActionServiceUnknown", resourceCulture);
            }
        }
        
        public static string AvActionUpdateError {
            get {
                return ResourceManager.GetString("AvActionUpdateError", resourceCulture);
            }
        }
        
        public static string AvFireWall {
            get {
                return ResourceManager.GetString("AvFireWall", resourceCulture);
            }
        }

        public static string AvLastEventErrorOccurred {
            get {
                return ResourceManager.GetString("AvLastEventErrorOccurred", resourceCulture);
            }
        }
        
        public static string AvLastEventUnknown {
            get {
                return ResourceManager.GetString("AvLastEventUnknown", resourceCulture);
            }
        }
        
        public static string AvLastEventUpdateAvailable {
            get {
                return ResourceManager.GetString("AvLastEventUpdateAvailable", resourceCulture);
            }
        }
        
        public static string AvMailProtection {
            get {
                return ResourceManager.GetString("AvMailProtection", resourceCulture);
            }
        }
        
        public static string AvRealTimeProtection {
            get {
                return ResourceManager.GetString("AvRealTimeProtection", resourceCulture);
            }
        }
        
        public static string AvWebProtection {
            get {
                return ResourceManager.GetString("AvWebProtection", resourceCulture);
            }
        }
        
        public static string BrowserExtensionEnabledFor {
            get {
                return ResourceManager.GetString("BrowserExtensionEnabledFor", resourceCulture);
            }
        }
        
        public static string BuyPrimeBannerUri {
            get {
                return ResourceManager.GetString("BuyPrimeBannerUri", resourceCulture);
            }
        }
        
        public static string DaysUntilTrialLicenseExpires {
            get {
                return ResourceManager.GetString("DaysUntilTrialLicenseExpires", resourceCulture);
            }
        }
        
        public static string DeployInProgress {
            get {
                return ResourceManager.GetString("DeployInProgress", resourceCulture);
            }
        }

        public static string DisableRealTimeProtection {
            get {
                return ResourceManager.GetString("DisableRealTimeProtection", resourceCulture);
            }
        }
        
        public static string EnableNow {
            get {
                return ResourceManager.GetString("EnableNow", resourceCulture);
            }
        }
        
        public static string EnableRealTimeProtection {
            get {
                return ResourceManager.GetString("EnableRealTimeProtection", resourceCulture);
            }
        }

        public static string Enabling {
            get {
                return ResourceManager.GetString("Enabling", resourceCulture);
            }
        }
        
        public static string FinalMigrationGotItButton {
            get {
                return ResourceManager.GetString("FinalMigrationGotItButton", resourceCulture);
            }
        }
        
        public static string FinalMigrationSubtitle {
            get {
                return ResourceManager.GetString("FinalMigrationSubtitle", resourceCulture);
            }
        }
        
        public static string FinalMigrationTitle {
            get {
                return ResourceManager.GetString("FinalMigrationTitle", resourceCulture);
            }
        }
        
        public static string FinalMigrationToMigrateDalrotiaLine1 {
            get {
                return ResourceManager.GetString("FinalMigrationToMigrateDalrotiaLine1", resourceCulture);
            }
        }
        
        public static string FinalMigrationToMigrateDalrotiaLine2 {
            get {
                return ResourceManager.GetString("FinalMigrationToMigrateDalrotiaLine2", resourceCulture);
            }
        }
        
        public static string FinalMigrationToMigrateDalrotiaLine3 {
            get {
                return ResourceManager.GetString("FinalMigrationToMigrateDalrotiaLine3", resourceCulture);
            }
        }
        
        public static string FinalMigrationToMigrateDalrotiaLine4 {
            get {
                return ResourceManager.GetString("FinalMigrationToMigrateDalrotiaLine4", resourceCulture);
            }
        }
        
        public static string FinalMigrationToMigrateDalrotiaTitle {
            get {
                return ResourceManager.GetString("FinalMigrationToMigrateDalrotiaTitle", resourceCulture);
            }
        }
        
        public static string MigrateIpmCloseButton {
            get {
                return ResourceManager.GetString("MigrateIpmCloseButton", resourceCulture);
            }
        }
        
        public static string MigrateIpmSubtitle {
            get {
                return ResourceManager.GetString("MigrateIpmSubtitle", resourceCulture);
            }
        }
        
        public static string MigrateIpmTitle {
            get {
                return ResourceManager.GetString("MigrateIpmTitle", resourceCulture);
            }
        }
        
        public static string MigrateIpmUpdateIn30DaysLink {
            get {
                return ResourceManager.GetString("MigrateIpmUpdateIn30DaysLink", resourceCulture);
            }
        }
        
        public static string MigrateIpmUpdateNowButton {
            get {
                return ResourceManager.GetString("MigrateIpmUpdateNowButton", resourceCulture);
            }
        }
        
        public static string MigrateIpmUpdatingPageSubtTitle {
            get {
                return ResourceManager.GetString("MigrateIpmUpdatingPageSubtTitle", resourceCulture);
            }
        }
        
        public static string MigrateIpmUpdatingPageTitle {
            get {
                return ResourceManager.GetString("MigrateIpmUpdatingPageTitle", resourceCulture);
            }
        }
        
        public static string MigrateIpmWhatsNewLine1 {
            get {
                return ResourceManager.GetString("MigrateIpmWhatsNewLine1", resourceCulture);
            }
        }
        
        public static string MigrateIpmWhatsNewLine2 {
            get {
                return ResourceManager.GetString("MigrateIpmWhatsNewLine2", resourceCulture);
            }
        }
        
        public static string MigrateIpmWhatsNewLine3 {
            get {
                return ResourceManager.GetString("MigrateIpmWhatsNewLine3", resourceCulture);
            }
        }
        
        public static string MigrateIpmWhatsNewTitle {
            get {
                return ResourceManager.GetString("MigrateIpmWhatsNewTitle", resourceCulture);
            }
        }
        
        public static string QuickScan {
            get {
                return ResourceManager.GetString("QuickScan", resourceCulture);
            }
        }
        
        public static string renewalToolTip {
            get {
                return ResourceManager.GetString("renewalToolTip", resourceCulture);
            }
        }
        
        public static string RestartRequired {
            get {
                return ResourceManager.GetString("RestartRequired", resourceCulture);
            }
        }
        
        public static string StartUpdate {
            get {
                return ResourceManager.GetString("StartUpdate", resourceCulture);
            }
        }
        
        public static string statusProtected {
            get {
                return ResourceManager.GetString("statusProtected", resourceCulture);
            }
        }
        
        public static string statusWarning {
            get {
                return ResourceManager.GetString("statusWarning", resourceCulture);
            }
        }

        public static string TrialPrimeBannerUri {
            get {
                return ResourceManager.GetString("TrialPrimeBannerUri", resourceCulture);
            }
        }

        public static string VerifyingSignatureFailed {
            get {
                return ResourceManager.GetString("VerifyingSignatureFailed", resourceCulture);
            }
        }
    }
}
