/*
 * String constants naming general application settings, such as the UI language, the license type
 * and its check period, install and update flags, and first-start markers. Each value spells its
 * own identifier exactly, so editing a value changes the key string that other code reads and
 * writes, while renaming only the constant does not.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public static class GeneralKeys
    {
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
        public const string Branch = "Branch";
        public const string FirstTimeStartDone = "FirstTimeStartDone";
        public const string SpotlightMode = "SpotlightMode";
    }
}
