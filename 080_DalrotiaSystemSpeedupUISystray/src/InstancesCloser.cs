/*
 * Closes running tray instances, either by sending the end-session query message to the tray
 * window or by starting this executable with a /Close argument once for each other tray process.
 * EndSession finds its target by window class and title, while EndAllSessions finds processes by
 * name in any session. When running as the system account, EndAllSessions launches the closer
 * inside each target process's session. Both methods log and swallow their errors.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Windows.Forms;
using Dalrotia.SystemSpeedup.Core.Common.Library;

namespace Dalrotia.SystemSpeedup.UI.Systray
{
    public static class InstancesCloser
    {
        #region Native functions
        /// <summary>
        /// Win32 end-session query message value, sent by EndSession.
        /// </summary>
        private const uint WM_QUERYENDSESSION = 0x0011;

        /// <summary>
        /// Native SendMessageTimeout flag values; only SMTO_BLOCK is passed here.
        /// </summary>
        [Flags]
        private enum SendMessageTimeoutFlags : uint
        {
            SMTO_NORMAL = 0x0,
            SMTO_BLOCK = 0x1,
            SMTO_ABORTIFHUNG = 0x2,
            SMTO_NOTIMEOUTIFNOTHUNG = 0x8,
            SMTO_ERRORONEXIT = 0x20
        }

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessageTimeout(IntPtr hWnd, uint Msg,
                UIntPtr wParam, IntPtr lParam, SendMessageTimeoutFlags fuFlags, uint uTimeout,
                out UIntPtr lpdwResult);
        #endregion Native functions

        /// <summary>
        /// The identity is disposed after reading; true only for the LocalSystem account.
        /// </summary>
        private static bool IsSystemAccount()
        {
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                return identity.IsSystem;
            }
        }

        #region Interface
        public static void EndSession()
        {
            try
            {
                int trayHandle;
                // Looks up by class and title first, then by class alone; a zero handle from both
                // lookups means nothing is sent.
                trayHandle = GlobalFunctions.FindWindowByClassAndTitleErrorHandled("Dalrotia.SystemSpeedup.UI.Systray", "Dalrotia.SystemSpeedup.UI.Systray");
                if (trayHandle == 0)
                {
                    trayHandle = GlobalFunctions.FindWindowByClassErrorHandled("Dalrotia.SystemSpeedup.UI.Systray");
                }

                if (trayHandle == 0)
                {
                    Log.Warning(LogModule.SystemRestartInstances, "Cannot find tray window class: Dalrotia.SystemSpeedup.UI.Systray");
                    return;
                }

                Log.Info(LogModule.SystemRestartInstances, "Sending WM_QUERYENDSESSION message to found tray window");
                UIntPtr result;
                // Blocks until the window handles the message or 3000 ms pass; neither the reply
                // nor the return value is checked, and lParam carries the window's own handle.
                SendMessageTimeout(new IntPtr(trayHandle), WM_QUERYENDSESSION,
                        UIntPtr.Zero, new IntPtr(trayHandle), SendMessageTimeoutFlags.SMTO_BLOCK, 3000, out result);
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.SystemRestartInstances, "Unable to end tray session: " + ex.Message);
            }
        }

        public static void EndAllSessions()
        {
            try
            {
                // GetProcessesByName expects a name without extension, so the .exe is stripped.
                string trayExe = Path.GetFileNameWithoutExtension("Dalrotia.SystemSpeedup.UI.Systray.exe");
                Process[] tray = Process.GetProcessesByName(trayExe);
                if (tray.Any())
                {
                    Log.Info(LogModule.SystemRestartInstances, "Found tray applications to close, processing ...");

                    int currentProcessId = Process.GetCurrentProcess().Id;
                    foreach (Process process in tray)
                    {
                        // The current process is skipped so it does not target itself.
                        if (process.Id != currentProcessId)
                        {
                            Log.Info(LogModule.SystemRestartInstances, string.Format("Closing tray application with pid {0} in session {1}", process.Id, process.SessionId));
                            try
                            {
                                // As the system account the closer starts in the target's session;
                                // otherwise it starts as the current user, once for each process
                                // found.
                                if (IsSystemAccount())
                                {
                                    Impersonate.StartInSession(Environment.GetCommandLineArgs().First(), "/Close",
                                            Convert.ToUInt32(process.SessionId));
                                    Log.Info(LogModule.SystemRestartInstances, "Success using system account");
                                }
                                else
                                {
                                    ProcessLauncher.Start(Environment.GetCommandLineArgs().First(), "/Close");
                                    Log.Info(LogModule.SystemRestartInstances, "Success using current user account");
                                }
                            }
                            catch (Exception ex)
                            {
                                // Failures for one process are only warnings, so the loop goes on
                                // to the rest.
                                Log.Warning(LogModule.SystemRestartInstances, "Unable to close tray application: " + ex.Message);
                            }
                        }
                    }
                }
                else
                {
                    Log.Info(LogModule.SystemRestartInstances, "No tray applications to close found");
                }
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.SystemRestartInstances, "Unable to end all tray sessions: " + ex.Message);
            }
        }
        #endregion Interface
    }
}
