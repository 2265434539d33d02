/*
 * Section name constants, each string identical to its field name: general, user interface, MyA,
 * telemetry, tools, profile and digital traces.
 */
namespace Dalrotia.PrivacyPal.Core.Contracts
{
    public static class SettingsSections
    {
        public const string General = "General";
        public const string UserInterface = "UserInterface";
        public const string MyA = "MyA";
        public const string Telemetry = "Telemetry";
        public const string Tools = "Tools";
        public const string Profile = "Profile";
        public const string DigitalTraces = "DigitalTraces";
    }
}
