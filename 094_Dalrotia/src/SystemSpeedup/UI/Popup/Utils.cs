/*
 * Static helpers that decide whether the popup should wait, and that open the main application.
 * Full-screen detection asks the Windows shell for its user-notification state. Popup detection
 * first looks for a process by name, then enumerates every window of every thread of the systray
 * process and looks for a title containing "Notification". The window-text interop is wrapped so
 * that a window with no title gives an empty string.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.UI.Common;

// ReSharper disable InconsistentNaming
namespace Dalrotia.SystemSpeedup.UI.Popup
{
    public class Utils
    {
        #region Native calls

        [DllImport("user32.dll", EntryPoint = "EnumThreadWindows")]
        private static extern bool EnumThreadWindows(Int32 dwThreadId, EnumThreadDelegate lpfn, IntPtr lParam);

        delegate Boolean EnumThreadDelegate(IntPtr hWnd, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        static extern Int32 GetWindowText(IntPtr hWnd, StringBuilder strText, Int32 maxCount);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        static extern Int32 GetWindowTextLength(IntPtr hWnd);

        #endregion

        /// <summary>
        /// Zero is the success result; any reported state other than accepting notifications or
        /// quiet time counts as full screen. A failed call or an exception returns false, so popups
        /// are not held back.
        /// </summary>
        public static bool IsFullScreenAppRunning()
        {
            try
            {
                ShQuery.QUERY_USER_NOTIFICATION_STATE state;
                if (ShQuery.SHQueryUserNotificationState(out state) == 0)
                {
                    return state != ShQuery.QUERY_USER_NOTIFICATION_STATE.QUNS_ACCEPTS_NOTIFICATIONS
                        && state != ShQuery.QUERY_USER_NOTIFICATION_STATE.QUNS_QUIET_TIME;
                }
            }
            catch (System.Exception ex)
            {
                Log.Error(LogModule.Ui, "Unable to check if a full screen application is running: " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Switches to a running main instance if possible; otherwise it launches the main
        /// executable with "-" plus the page name, for example "-None".
        /// </summary>
        public static void ShowMainUi(AppStartPage appStartPage = AppStartPage.None)
        {
            try
            {
                if (!Utilities.SwitchToRunningInstance(appStartPage))
                {
                    ProcessLauncher.StartFromAssemblyLocation("Dalrotia.SystemSpeedup.UI.Application.exe", "-" + appStartPage.ToString());
                }
            }
            catch (System.Exception ex)
            {
                Log.Warning(LogModule.Ui, "Unable to show main UI: " + ex.Message);
            }
        }

        /// <summary>
        /// The buffer gets one extra character for the terminating null, and its capacity is passed
        /// as the maximum count.
        /// </summary>
        private static string GetWindowText(IntPtr hWnd)
        {
            var size = GetWindowTextLength(hWnd);
            if (size > 0)
            {
                var builder = new StringBuilder(size + 1);
                GetWindowText(hWnd, builder, builder.Capacity);
                return builder.ToString();
            }
            return string.Empty;
        }

        private static bool FindDalrotiaLauncherNotificationWindow()
        {
            var processes = System.Diagnostics.Process.GetProcessesByName(Path.GetFileNameWithoutExtension("Dalrotia.Systray.exe"));
            if (!processes.Any())
            {
                return false;
            }
            Log.Verbose(LogModule.Ui, "Dalrotia.Systray found, searching for notification window...");
            var windowFound = false;
            foreach (var process in processes)
            {
                foreach (ProcessThread thread in process.Threads)
                {
                    // The callback returns true so that enumeration goes through every window, and
                    // once a match is found the flag stays true.
                    EnumThreadWindows(thread.Id, (hWnd, lParam) =>
                    {
                        var windowsText = GetWindowText(hWnd);
                        if (!windowFound)
                        {
                            windowFound = windowsText.Contains("Notification");
                        }
                        return true;
                    },
                    IntPtr.Zero);
                }
            }
            Log.Verbose(LogModule.Ui, string.Format("Notification window found: {0}", windowFound));
            return windowFound;
        }

        public static bool IsDalrotiaPopupRunning()
        {
            // The process-name check short-circuits, so the window enumeration runs only when that
            // process is absent.
            return Process.GetProcessesByName(Path.GetFileNameWithoutExtension("ipmgui.exe")).Any() || FindDalrotiaLauncherNotificationWindow();
        }
    }
}
