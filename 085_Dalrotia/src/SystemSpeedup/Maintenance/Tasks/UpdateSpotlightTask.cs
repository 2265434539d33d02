/*
 * Checks the installed Spotlight service executable against a fixed version and, when it is older,
 * updates it and reports the outcome as a Mixpanel event. Execute reads the product version,
 * compares it part by part, and lets UpdateSpotlight pick a route. When an endpointprotection
 * process is running, that route starts the updater service; otherwise it downloads, verifies and
 * launches the setup. ReportUpdateResult then sends the result string together with freshly
 * queried service, scheduled task and process state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceProcess;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Common.Tools.FileAuthentication;
using Dalrotia.SystemSpeedup.Core.Common.Library.FileAuthentication;
using Dalrotia.SystemSpeedup.Infrastructure.Common;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Host.Services;
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.Maintenance.Tasks
{
    public static class UpdateSpotlightTask
    {
        /// <summary>
        /// Must keep four dot-separated integer parts, because IsSpotlightOutdated reads indexes 0
        /// to 3 of it.
        /// </summary>
        private const string CurrentSpotlightVersion = "1.1.77.4";
        private const string SpotlightDownloadUrl = "https://download.dalrotia.example/download/spotlight-windows/dalrotia_spotlight_setup.exe";
        private const string SpotlightUpdaterServiceName = "DalrotiaSecurityUpdater";
        private const string SpotlightUpdateScheduledTaskName = "Dalrotia_Security_Update";

        public static void Execute()
        {
            // A null or empty result means the executable is missing or has no product version,
            // and the task then ends without sending any event.
            string spotlightVersion = GetSpotlightVersion();
            if (string.IsNullOrEmpty(spotlightVersion))
            {
                Log.Info(LogModule.Speedup, "Cannot get Spotlight version, e.g. Spotlight is not installed", false);
                return;
            }
            if (!IsSpotlightOutdated(spotlightVersion))
            {
                Log.Info(LogModule.Speedup, "Spotlight is not outdated (" + spotlightVersion + " >= " + CurrentSpotlightVersion + ")", false);
                return;
            }
            Log.Info(LogModule.Speedup, "Spotlight is outdated (" + spotlightVersion + " < " + CurrentSpotlightVersion + ")", false);
            // Exceptions thrown while downloading or starting the setup are not caught on this
            // path, so no event is sent in that case. The log file upload field is always reported
            // as "disabled".
            string text = UpdateSpotlight();
            ReportUpdateResult(spotlightVersion, text, "disabled");
        }

        private static string GetSpotlightVersion()
        {
            string path = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFilesX86), "Dalrotia", "Security", "Dalrotia.Spotlight.Service.exe");
            if (File.Exists(path))
            {
                return FileVersionInfo.GetVersionInfo(path).ProductVersion;
            }
            return string.Empty;
        }

        private static bool IsSpotlightOutdated(string version)
        {
            if (string.IsNullOrEmpty(version))
            {
                Log.Warning(LogModule.Speedup, "Empty Spotlight version number");
                return false;
            }
            string[] installedParts = version.Split('.');
            if (installedParts.Length < 4)
            {
                Log.Warning(LogModule.Speedup, "Invalid Spotlight version number: " + version);
                return false;
            }
            string[] currentParts = CurrentSpotlightVersion.Split('.');
            for (int i = 0; i < 4; i++)
            {
                // A non-numeric part such as "77-beta" makes Convert.ToInt32 throw a
                // FormatException, which nothing in this class catches.
                int installedPart = Convert.ToInt32(installedParts[i]);
                int currentPart = Convert.ToInt32(currentParts[i]);
                if (installedPart != currentPart)
                {
                    return installedPart < currentPart;
                }
            }
            return false;
        }

        private static bool IsEndpointProtectionActive()
        {
            // Processes are matched by name without the .exe extension, and any single match
            // counts as active.
            return Process.GetProcessesByName("endpointprotection").Any();
        }

        private static void ReportUpdateResult(string spotlightVersion, string updateResult, string logfileUploadResult)
        {
            // The two lists pair keys with values by position, eight of each, so an entry added to
            // one must go to the same index in the other. The probes run after the update attempt,
            // so they show the state it left, and the endpoint protection value may differ from
            // the one UpdateSpotlight used.
            Utils.SendMixpanelEvent(MixpanelEventName.SpotlightUpdateResult.ToString(), new List<string>
            {
                MixpanelEventKey.UpdateType.ToString(),
                MixpanelEventKey.UpdateResult.ToString(),
                "EndpointProtectionActive",
                "UpdaterServiceInstalled",
                "UpdaterServiceStartMode",
                "ScheduledTaskExists",
                "LogfileUpload",
                "CurrentSpotlightVersion"
            }, new List<string>
            {
                "SpotlightUpdate",
                updateResult,
                IsEndpointProtectionActive() ? "yes" : "no",
                IsSpotlightUpdaterServiceInstalled() ? "yes" : "no",
                GetSpotlightUpdaterServiceStartMode(),
                IsSpotlightUpdateScheduledTaskInstalled() ? "yes" : "no",
                logfileUploadResult,
                spotlightVersion
            });
        }

        private static string UpdateSpotlight()
        {
            // With endpoint protection running, the download route is skipped entirely and success
            // depends only on the updater service starting.
            if (IsEndpointProtectionActive())
            {
                if (!StartSpotlightUpdater())
                {
                    return "updater_service_failure";
                }
            }
            else if (!DownloadAndInstallSpotlightUpdate())
            {
                return "download_install_failure";
            }
            return "success";
        }

        private static bool StartSpotlightUpdater()
        {
            if (!IsSpotlightUpdaterServiceInstalled())
            {
                Log.Warning(LogModule.Speedup, "Spotlight updater service is not installed");
                return false;
            }
            Log.Info(LogModule.Speedup, "Starting Spotlight updater service", false);
            return StartSpotlightUpdaterService();
        }

        private static bool DownloadAndInstallSpotlightUpdate()
        {
            // The setup is saved under the shared application data folder with a fixed name, and
            // DownloadFile overwrites any earlier copy.
            string text = Path.Combine(GetTempFolder(), "dalrotia_spotlight_setup.exe");
            Log.Verbose(LogModule.Speedup, "Downloading Spotlight from " + SpotlightDownloadUrl + " to " + text);
            using (WebClient webClient = new WebClient())
            {
                // DownloadFile reports network or write failures by throwing, and that exception
                // propagates out of Execute.
                webClient.DownloadFile(new Uri(SpotlightDownloadUrl), text);
            }
            if (!File.Exists(text))
            {
                Log.Warning(LogModule.Speedup, "Cannot find downloaded Spotlight setup");
                return false;
            }
            // The lock handle is taken before the signature check and released in finally on every
            // path, including the early false return and any exception from starting the process.
            FileLockHandle fileLockHandle = FileLockHandle.CreateFileAndSetWithReadAccess(text);
            try
            {
                if (!IsDigitalSignatureValid(text))
                {
                    Log.Warning(LogModule.Speedup, "Spotlight setup is invalid");
                    return false;
                }
                Log.Info(LogModule.Speedup, "Updating Spotlight to latest version", false);
                // True means only that a process was started; the installer's exit code is neither
                // awaited nor checked.
                return StartProcess(text, "/verysilent /norestart /suppressmsgboxes");
            }
            finally
            {
                fileLockHandle.Release();
            }
        }

        private static string GetTempFolder()
        {
            string text = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\Dalrotia\\SystemSpeedup\\Update\\";
            if (!Directory.Exists(text))
            {
                Log.Verbose(LogModule.Speedup, "Temp folder does not exist, creating it (" + text + ")");
                Directory.CreateDirectory(text);
            }
            return text;
        }

        private static bool IsDigitalSignatureValid(string fileName)
        {
            string[] allowedOrganizations = new string[]
            {
                "Dalrotia Operations GmbH & Co. KG",
                "Dalrotia Operations GmbH"
            };
            // Verification is delegated to AssemblyLoadVerifier with the two accepted organization
            // names and a one-element list holding the setup path.
            AssemblyLoadVerifier assemblyLoadVerifier = new AssemblyLoadVerifier(AppDomain.CurrentDomain, Process.GetCurrentProcess().ProcessName, allowedOrganizations);
            return assemblyLoadVerifier.LockAndVerifyAssemblies(new ReadOnlyCollection<string>(new List<string>
            {
                fileName
            }));
        }

        private static bool StartProcess(string fileName, string arguments)
        {
            Log.Verbose(LogModule.Speedup, "Starting " + fileName + " with arguments " + arguments);
            // The executable is started directly, without the shell and with no window, and a null
            // return counts as failure.
            return (Process.Start(new ProcessStartInfo(fileName, arguments)
            {
                CreateNoWindow = true,
                UseShellExecute = false
            }) != null);
        }

        private static bool IsSpotlightUpdaterServiceInstalled()
        {
            try
            {
                // The service name comparison is exact and case-sensitive, and any error while
                // listing services is logged and reported as not installed.
                return ServiceController.GetServices().Any(serviceController => serviceController.ServiceName.Equals(SpotlightUpdaterServiceName));
            }
            catch (System.Exception e)
            {
                Log.Error(LogModule.Speedup, "Failed to get Spotlight updater service: " + e.Message);
                return false;
            }
        }

        private static bool StartSpotlightUpdaterService()
        {
            try
            {
                // Any exception from the backend is logged and turned into false, which
                // UpdateSpotlight reports as updater_service_failure.
                return new ServicesBackend().StartService(SpotlightUpdaterServiceName);
            }
            catch (System.Exception e)
            {
                Log.Error(LogModule.Speedup, "Failed to start Spotlight updater service: " + e.Message);
                return false;
            }
        }

        private static string GetSpotlightUpdaterServiceStartMode()
        {
            try
            {
                if (!IsSpotlightUpdaterServiceInstalled())
                {
                    return "n/a";
                }
                ServicesBackend servicesBackend = new ServicesBackend();
                ServiceStartMode arg;
                // The result is "n/a" when the service is absent, the start mode name when the
                // backend reads it, "Unknown" when the backend returns false, and "error" on an
                // exception.
                return (servicesBackend.GetServiceStartMode(SpotlightUpdaterServiceName, out arg) ? arg.ToString() : "Unknown");
            }
            catch (System.Exception e)
            {
                Log.Error(LogModule.Speedup, "Failed to get Spotlight updater service start mode: " + e.Message);
                return "error";
            }
        }

        private static bool IsSpotlightUpdateScheduledTaskInstalled()
        {
            try
            {
                // A non-null task counts as installed, and a lookup exception is logged and counts
                // as not installed.
                return new TaskSchedulerBackend().GetTask(SpotlightUpdateScheduledTaskName) != null;
            }
            catch (System.Exception e)
            {
                Log.Error(LogModule.Speedup, "Failed to get Spotlight update scheduled task: " + e.Message);
                return false;
            }
        }
    }
}
