/*
 * Settings read request with section, key, default, license feature and cache flag, plus default
 * setting values.
 */
using System;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    [System.Serializable()]
    public class SettingsGetArgs : DefaultArgs
    {
        /// <summary>
        /// LicenseFeature starts at None; Section, Key and Default start null, IgnoreCache false.
        /// </summary>
        public SettingsGetArgs()
        {
            LicenseFeature = LicenseFeature.None;
        }

        public string Section { get; set; }
        public string Key { get; set; }
        public string Default { get; set; }
        public LicenseFeature LicenseFeature { get; set; }
        public bool IgnoreCache { get; set; }
    }

    public static class Defaults
    {
        public const string SilentMode = "0";
        public const string SilentModeOff = "0";
        /// <summary>
        /// Static, not const: computed once from the enum member name, and reassignable.
        /// </summary>
        public static string FileShredderAlgorithm = ShredderMethods.DoD_E_3_P.ToString();
        public static string FileShredderLastMilitary = ShredderMethods.Secure_A_9_P.ToString();
        public static string ShowProfileFineTunings = "0";
        /// <summary>
        /// Evaluates to "1440".
        /// </summary>
        public static string ExclusionsExpPeriod = (60 * 24 * 1).ToString();
    }
}
