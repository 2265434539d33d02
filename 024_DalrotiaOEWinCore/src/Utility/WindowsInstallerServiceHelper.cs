/*
 * Helps launch Windows Installer packages. It reads the msiserver service's controller flags to
 * decide whether an installation is running, builds msiexec start info for an .msi, and checks
 * file extensions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;

namespace Dalrotia.OE.WinCore.Utility
{
    [Export(typeof(IWindowsInstallerServiceHelper))]
    public class WindowsInstallerServiceHelper : IWindowsInstallerServiceHelper
    {
        private const string WindowsInstallerServiceName = "msiserver";
        private const string DisplaySwitch = "/q";
        private const string InstallSwitch = "/i";

        public bool IsMsiInstallationRunning()
        {
            using (var windowsInstallerService = new ServiceController(WindowsInstallerServiceName))
            {
                // Counted as running only when the service can shut down but can neither stop nor
                // pause.
                return windowsInstallerService.CanShutdown && !windowsInstallerService.CanStop &&
                       !windowsInstallerService.CanPauseAndContinue;
            }
        }

        public ProcessStartInfo MakeMsiProcessStartInfo(string msiFilePath, string commandLineParameters)
        {
            var commandLine = new CommandLine(GetPathToMsiexec(), commandLineParameters);
            // Order matters: "-qn" is removed, /i with the quoted path is appended, then /qn is
            // added only if no "/q" switch remains. For parameters ["-qn"] and C:\a.msi this gives
            // [/i "C:\a.msi", /qn].
            RemoveObsoleteParameters(commandLine.Parameters);
            AddInstallParameter(commandLine.Parameters, msiFilePath);
            if (!HasDisplayParameter(commandLine.Parameters))
            {
                AddNoUiDisplayParameter(commandLine.Parameters);
            }
            return new ProcessStartInfo(commandLine.Command, commandLine.ParameterString);
        }

        private string GetPathToMsiexec()
        {
            return System.IO.Path.Combine(Environment.SystemDirectory, "msiexec.exe");
        }

        private void AddInstallParameter(List<string> parameters, string msiFilePath)
        {
            parameters.Add(InstallSwitch + " \"" + msiFilePath + "\"");
        }

        private void RemoveObsoleteParameters(List<string> parameters)
        {
            // The match is exact and case-sensitive, so "-QN" stays.
            parameters.RemoveAll(p => p.Equals("-qn"));
        }

        private bool HasDisplayParameter(List<string> parameters)
        {
            // Any parameter starting with "/q", such as "/qb" or "/quiet", counts as a display
            // switch.
            return parameters.Any(p => p.StartsWith(DisplaySwitch));
        }

        private void AddNoUiDisplayParameter(List<string> parameters)
        {
            parameters.Add("/qn");
        }

        public bool IsMsi(string installerPath)
        {
            var extension = System.IO.Path.GetExtension(installerPath);
            // GetExtension gives null for a null path and an empty string when there is no
            // extension, so both return false; ".msi" matches in any case.
            return extension != null && extension.Equals(".MSI", StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
