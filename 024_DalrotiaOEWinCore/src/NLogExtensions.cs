namespace Dalrotia.OE.WinCore
{
    using NLog;
    using NLog.Conditions;

    /// <summary>
    /// Extension used to add custom conditions usable in NLog config files.
    /// </summary>
    [ConditionMethods]
    public static class NlogExtensions
    {
        /// <summary>
        /// Extension method to get an usable boolean value for <see cref="OeSharedSettings.ReportErrorsToBackend"/>.
        /// </summary>
        /// <returns>If the errors should be reported to backend or not</returns>
        [ConditionMethod("reportErrorsToBackend")]
        public static bool ReportErrorsToBackend()
        {
            // Only the exact string "1" enables reporting. A missing value, "true" or " 1" all
            // count as off.
            return (OeSharedSettings.ReportErrorsToBackend ?? "0").Equals("1");
        }

        /// <summary>
        /// Extension method to get an usable boolean value for <see cref="OeSharedSettings.MixPanelTracking"/>
        /// </summary>
        /// <returns>If the errors should be tracked with mixpanel or not</returns>
        [ConditionMethod("reportErrorsToMixpanel")]
        public static bool ReportErrorsToMixPanel()
        {
            // This follows the same rule as ReportErrorsToBackend: a null setting is read as "0"
            // and only "1" returns true.
            return (OeSharedSettings.MixPanelTracking ?? "0").Equals("1");
        }
    }
}
