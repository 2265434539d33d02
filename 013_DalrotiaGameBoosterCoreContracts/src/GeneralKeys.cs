/*
 * Setting-key strings. Each equals its constant's name except ShowTrayIcon.
 */
namespace Dalrotia.GameBooster.Core.Contracts
{
    public static class GeneralKeys
    {
        public const string UILanguage = "UILanguage";
        public const string LicenseType = "LicenseType";
        public const string LicenseCheckPeriod = "LicenseCheckPeriod";
        /// <summary>
        /// The stored key is "ShowTrayExit", not the constant's name. Code that reads the raw
        /// string must use that value.
        /// </summary>
        public const string ShowTrayIcon = "ShowTrayExit";
        public const string Trial2Free = "Trial2Free";
        public const string PopupTest = "PopupTest";
        public const string CloseAppsWarnDialog = "CloseAppsWarnDialog";
        public const string ShowedUltraBoostCard = "ShowedUltraBoostCard";
        public const string ShowedUltraBoostExplanation = "ShowedUltraBoostExplanation";
    }
}
