/*
 * User interface key names for help enabled, silent mode, silent mode off and showing profile fine
 * tunings; each value equals its field name.
 */
namespace Dalrotia.PrivacyPal.Core.Contracts
{
    public static class UserInterfaceKeys
    {
        public const string HelpEnabled = "HelpEnabled";
        public const string SilentMode = "SilentMode";
        public const string SilentModeOff = "SilentModeOff";
        public const string ShowProfileFineTunings = "ShowProfileFineTunings";
    }
}
