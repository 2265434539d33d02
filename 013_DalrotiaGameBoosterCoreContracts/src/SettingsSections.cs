/*
 * Section names for settings, each equal to its field name. They are static fields, not constants,
 * so they can't serve as switch labels or attribute arguments.
 */
namespace Dalrotia.GameBooster.Core.Contracts
{
    public static class SettingsSections
    {
        public static string General = "General";
        public static string Boost = "Boost";
        public static string Restore = "Restore";
        public static string UserInterface = "UserInterface";
        public static string MyA = "MyA";
        public static string Telemetry = "Telemetry";
        public static string BoostState = "BoostState";
    }
}
