/*
 * Constant names for general and digital-traces settings keys, plus the string forms of yes and
 * no.
 */
namespace Dalrotia.PrivacyPal.Core.Contracts
{
    public static class GeneralKeys
    {
        public const string UILanguage = "UILanguage";
        public const string LicenseType = "LicenseType";
        public const string LicenseCheckPeriod = "LicenseCheckPeriod";
        public const string ShowTrayIcon = "ShowTrayExit";
        public const string Trial2Free = "Trial2Free";
        public const string PopupTest = "PopupTest";
        public const string Branch = "Branch";
    }

    public static class DigitalTracesKeys
    {
        public const string ExclusionsExpPeriod = "ExclusionsExpPeriod";
    }

    public static class DefaultValue
    {
        /// <summary>
        /// Stored as "1" and "0" text rather than bool, so compare them as strings.
        /// </summary>
        public const string Yes = "1";
        public const string No = "0";
    }
}
