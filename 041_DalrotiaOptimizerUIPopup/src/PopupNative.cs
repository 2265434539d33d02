// The popup's exit codes and the Windows calls it makes (shell notification state, reboot, window styles),
// declared nowhere in the Optimizer. Restarting Windows is the host's part: that stand-in only logs the request.
using System;
using System.Runtime.InteropServices;
using Dalrotia.Optimizer.Common.Tools;

namespace Dalrotia.Optimizer.UI.Popup
{
    /// <summary>The popup's process exit codes (0 is a shown or handled popup).</summary>
    public enum ExitCode { Success = 0, InvalidCommandLine = 1, UnsupportedCommandLine = 2, LocalSystem = 3, PopupSkipped = 4, WaitTimedOut = 5 }

    public enum UpdateMessages : uint { WM_USER = 0x0400 }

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

    public static class NativeMethods
    {
        public enum WindowShowStyle { SW_HIDE = 0, SW_SHOWNORMAL = 1, SW_SHOW = 5 }
    }
}
