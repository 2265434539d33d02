// Starts a program for the desktop user through ProcessStarter (part 137), whose exit code is the started
// process id (missing from the first commit). Stand-in for the session switch: ProcessStarter runs as this user.
using System;
using System.Diagnostics;
using System.IO;
using System.Management;

namespace Dalrotia.GameBooster.Core.CommonUtils
{
    public static class ProcessLauncher
    {
        /// <summary>Returns the id of the started process (-1 when nothing started).</summary>
        public static int RunAsDesktopUser(string fileName, string arguments)
        {
            var starter = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, GlobalDefinitions.ProcessStarterExe);
            var info = new ProcessStartInfo(starter, "\"" + fileName + "\" " + arguments) { UseShellExecute = false, CreateNoWindow = true };
            using (var process = Process.Start(info))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        /// <summary>Opens the address in the default browser (shell execute).</summary>
        public static void ShowInBrowser(string url) => Process.Start(url);
    }

    public static class ProcessFunctions
    {
        /// <summary>"DOMAIN\user" of the process (WMI Win32_Process.GetOwner), or "" when it can't be read.</summary>
        public static string GetProcessOwner(Process process)
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Process WHERE ProcessId = " + process.Id))
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        var owner = new string[2];
                        if (Convert.ToInt32(obj.InvokeMethod("GetOwner", owner)) == 0)
                            return owner[1] + "\\" + owner[0];
                    }
            }
            catch (Exception ex)
            {
                Log.Warning(LogModule.GameBoosterCore, "GetProcessOwner: " + ex.Message);
            }
            return "";
        }
    }
}
