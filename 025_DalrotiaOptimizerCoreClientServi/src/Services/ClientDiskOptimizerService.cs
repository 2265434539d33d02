/*
 * Mixes remote calls with local process launches. Profile and state queries go to the disk
 * optimizer host through SendRequest. SetActiveProfile also blocks until the host stops reporting
 * activation as WORKING. OpenShortcut never contacts the host: it maps a shortcut value to a
 * Windows settings command and starts it through cmd.exe, either directly or, for the elevated
 * ones, through ProcessLauncher.StartAs.
 */
using System;
using System.Diagnostics;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Services.Interface;
using System.Threading;
using System.IO;

namespace Dalrotia.Optimizer.Core.Client.Services.Services
{
    public class ClientDiskOptimizerService : ClientBaseService, IDiskOptimizerServiceClient
    {
        protected override Type HostServiceType
        {
            get
            {
                return typeof(IDiskOptimizerServiceHost);
            }
        }

        public DiskOptimizerGetProfilesResponse GetProfiles()
        {
            return SendRequest<DiskOptimizerGetProfilesResponse>(System.Reflection.MethodBase.GetCurrentMethod());
        }

        public DefaultResponse SetActiveProfile(DiskOptimizerSetProfileArgs args)
        {
            DefaultResponse response = SendRequest<DefaultResponse>(args, System.Reflection.MethodBase.GetCurrentMethod());

            // Only a successful request waits; any other reply is returned at once.
            if (response.Response == EResponse.SUCCESS)
            {

                DefaultResponse activationStatus = GetActivationStatus();

                // There is no timeout: this blocks the calling thread, polling four times a
                // second, for as long as the host keeps answering WORKING.
                while (activationStatus.Response == EResponse.WORKING) // wait for the end of optimizations & file sedulation
                {
                    Thread.Sleep(250);
                    activationStatus = GetActivationStatus();
                }

            }

            // The reply to the set request is returned; the final activation status is discarded.
            return response;
        }

        public DiskOptimizerGetActiveProfileResponse GetActiveProfile()
        {
            return SendRequest<DiskOptimizerGetActiveProfileResponse>(System.Reflection.MethodBase.GetCurrentMethod());
        }

        public DefaultResponse GetActivationStatus()
        {
            return SendRequest<DefaultResponse>(System.Reflection.MethodBase.GetCurrentMethod());
        }

        public DiskOptimizerGetProfileStateResponse GetSystemState()
        {
            return SendRequest<DiskOptimizerGetProfileStateResponse>(System.Reflection.MethodBase.GetCurrentMethod());
        }

        private static string ExpandCommand(string command)
        {
            // On a 64-bit OS the Sysnative folder is used, the alias through which a 32-bit
            // process reaches the native System32 instead of the redirected one. For example,
            // "SystemPropertiesProtection.exe" becomes that file under the Windows folder's
            // Sysnative directory.
            string path = Path.Combine(Environment.ExpandEnvironmentVariables("%windir%"), Environment.Is64BitOperatingSystem ? "Sysnative" : "System32");
            return Path.Combine(path, command);
        }

        private void RunCommand(string command)
        {
            try
            {
                Process process = new Process();
                ProcessStartInfo startInfo = new ProcessStartInfo
                {
                    WindowStyle = ProcessWindowStyle.Hidden,
                    FileName = "cmd.exe",
                    Arguments = "/C   " + command,
                    CreateNoWindow = true
                };
                process.StartInfo = startInfo;
                // The launch is not waited on; only a failure to start is caught and logged, and
                // it is never reported to the caller.
                process.Start();
            }
            catch (Exception e)
            {
                Log.Error(LogModule.LoadPredictorService, string.Format("Cannot execute disk optimizer command {0}: {1}", command, e.Message));
            }
        }

        private void RunCommandElevated(string command)
        {
            string cmd = Environment.ExpandEnvironmentVariables("%windir%\\system32\\cmd.exe");
            // Only the program path is prefixed; any arguments after it, such as "/pagefile", stay
            // as part of the command text.
            string arg = "/C " + ExpandCommand(command);
            ProcessLauncher.StartAs(cmd, arg, null, ProcessWindowStyle.Hidden);
        }

        public DefaultResponse OpenShortcut(DiskOptimizerOpenShortcutArgs args)
        {
            switch (args.Shortcut)
            {
                case DiskOptimizerShortcut.VIRTUAL_MEMORY:
                    RunCommandElevated("SystemPropertiesPerformance.exe /pagefile");
                    break;

                case DiskOptimizerShortcut.POWER_PLAN:
                    RunCommand("powercfg.cpl");
                    break;

                case DiskOptimizerShortcut.RESTORE_POINT:
                    RunCommandElevated("SystemPropertiesProtection.exe");
                    break;

                default:
                    // Unknown shortcuts fail without launching anything, while the cases above
                    // report SUCCESS once a launch has been attempted.
                    return new DefaultResponse { Response = EResponse.FAIL };
            }

            return new DefaultResponse { Response = EResponse.SUCCESS };
        }
    }
}
