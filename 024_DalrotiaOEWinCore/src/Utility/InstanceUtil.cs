namespace Dalrotia.OE.WinCore.Utility
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Linq;
    using System.Security.Principal;

    /// <summary>
    /// Utility Methods for working with instance of different applications
    /// </summary>
    public class InstanceUtil
    {
        /// <summary>
        /// Determines if an instance of the given process is already running (but with a different pid)
        /// </summary>
        /// <param name="ignoreProcessId">The process id of the current instance</param>
        /// <param name="processFileName">The process file name of the instance we're looking for</param>
        /// <returns>True if another process with the same image file name is running</returns>
        public static bool IsAlreadyRunning(int ignoreProcessId, string processFileName)
        {
            // Make sure only the processes of the current user are checked.
            return GetRunningProcessesForCurrentUser(ignoreProcessId, processFileName).Any();
        }

        /// <summary>
        /// Retrieves all currently running processes for the current user which match the given process file name.
        /// </summary>
        /// <param name="ignoreProcessId">The process id of the current instance</param>
        /// <param name="processFileName">The process file name</param>
        /// <returns>List containing all processes that have the given name.</returns>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "This call site is trusted.")]
        public static List<Process> GetRunningProcessesForCurrentUser(int ignoreProcessId, string processFileName)
        {
            var processes = new List<Process>();

            // Strip extensions from process name as it is not persisted.
            var processName = Path.GetFileNameWithoutExtension(processFileName);

            // The name without extension matches processes started from any executable of that
            // name, so the full path is compared below.
            var processesByName = Process.GetProcessesByName(processName);

            // Early exit avoids querying the current user when nothing matches.
            if (processesByName.Length == 0)
            {
                return processes;
            }

            // Processes are matched by SID, not by name, so the same account in a different
            // session still counts.
            string currentUserSid = WindowsIdentity.GetCurrent().User.Value;

            // Filter process entries matching the same executable
            var instanceProcesses = Process.GetProcessesByName(processName).Where(p => p.Id != ignoreProcessId);

            // The process list is queried again here, so it may differ from the check above.
            foreach (var process in instanceProcesses)
            {
                try
                {
                    // Full paths are compared ignoring case, so a different letter case in a path
                    // still counts as the same executable.
                    var instanceFileName = ProcessUtils.GetProcessFileName(process);

                    if (!processFileName.Equals(instanceFileName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Exclude process entries that have been created from different executables with matching names as the current instance
                        continue;
                    }

                    // Reading another process's owner or module can throw; those processes are
                    // treated as not matching.
                    string sessionUserSid = ProcessUtils.GetProcessUserSid(process);
                    if (currentUserSid.Equals(sessionUserSid, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Returned Process objects are not disposed here; the caller owns them.
                        processes.Add(process);
                    }
                }
                catch (Exception)
                {
                    // in case we're not allowed to access the process, just don't ...
                }
            }

            return processes;
        }

        /// <summary>
        /// Determines if an instance of the current process is already running
        /// </summary>
        /// <returns>True if another process with the same image file name is running</returns>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "This call site is trusted.")]
        public static bool InstanceOfCurrentProcessAlreadyRunning()
        {
            Process myProcess = Process.GetCurrentProcess();
            // MainModule gives the full path, which the path comparison needs; a bare name would
            // match nothing.
            string processFilename = myProcess.MainModule.FileName;

            return IsAlreadyRunning(myProcess.Id, processFilename);
        }
    }
}
