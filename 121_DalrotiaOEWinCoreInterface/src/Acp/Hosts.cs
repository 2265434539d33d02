/*
 * Holds fixed host name strings and builds a per-user launcher UI host name from a user SID.
 */
namespace Dalrotia.OE.WinCore.Interface.Acp
{
    public static class Hosts
    {
        public const string Backend = "backend";
        public const string Launcher = "launcher";
        public const string Antivirus = "antivirus";

        public const string AntivirusProxy = "launcher.proxy.antivirus";

        /// <summary>
        /// The SID is appended unchanged, so S-1-5-18 gives launcherui.S-1-5-18.
        /// </summary>
        public static string LauncherUi(string userSid) => "launcherui." + userSid;
    }
}
