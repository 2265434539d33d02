// The Windows calls the popup makes (shell notification state, reboot) and the Spotlight messaging state,
// declared nowhere. Restarting Windows and the Spotlight product are host parts: those stand-ins only log / answer no.
using System.Runtime.InteropServices;

namespace Dalrotia.SystemSpeedup.UI.Popup
{
    /// <summary>Whether the user can be shown a notification now (shell32's SHQueryUserNotificationState).</summary>
    public static class ShQuery
    {
        public enum QUERY_USER_NOTIFICATION_STATE
        {
            QUNS_NOT_PRESENT = 1, QUNS_BUSY = 2, QUNS_RUNNING_D3D_FULL_SCREEN = 3, QUNS_PRESENTATION_MODE = 4,
            QUNS_ACCEPTS_NOTIFICATIONS = 5, QUNS_QUIET_TIME = 6, QUNS_APP = 7
        }

        [DllImport("shell32.dll")]
        public static extern int SHQueryUserNotificationState(out QUERY_USER_NOTIFICATION_STATE state);
    }

    public static class PowerApi
    {
        public static void Reboot() => Log.Info(LogModule.Popup, "Reboot requested");
    }

    /// <summary>Whether the Spotlight product does the user messaging (then the popup keeps silent): never, here.</summary>
    internal static class Spotlight
    {
        public static bool IsMessagingEnabled() => false;
    }
}
