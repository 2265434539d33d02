using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Timer = System.Timers.Timer;

namespace Dalrotia.SystemSpeedup.Core.Client.Services.Services
{
    /// <summary>
    /// Lists installed applications and removes, repairs or modifies them through the helper
    /// executable, reporting per-item progress by events.
    /// </summary>
    public class ClientUninstallerService: ClientBaseService, IUninstallerServiceClient
    {
        private bool _cancelUninstallation;
        public event OnGetApplicationsListFinished OnFinishedQueryApplications;
        public event OnUninstallationProgressChanged UninstallationProgressChanged;
        protected override Type HostServiceType
        {
            get { return typeof(IUninstallerServiceHost); }
        }
        /// <summary>
        /// Starts the process of gathering information about installed applications
        /// </summary>
        /// <param name="args"></param>
        /// <returns>An empty response; the result is delivered through OnFinishedQueryApplications</returns>
        public ApplicationsQueryResponse QueryApplicationsList(ApplicationQueryArgs args)
        {
            var currentMethod = MethodBase.GetCurrentMethod();
            // Start a task that sends the query and polls for the results
            TaskFactory.Start(currentMethod.Name, () =>
            {
                // Fill in the current user's SID when the caller gave none; it stays null if the
                // identity has no user SID.
                if (string.IsNullOrEmpty(args.UserSecurityId))
                {
                    args.UserSecurityId = WindowsIdentity.GetCurrent().User?.Value;
                }

                SendRequest<ApplicationsQueryResponse>(args, currentMethod);
                var softwareList = new ApplicationsListResponse
                {
                    Ready = false
                };
                // Polls every 250 ms with no timeout until the host marks the list Ready, so a
                // host that never does keeps this task running.
                while (!softwareList.Ready)
                {
                    Thread.Sleep(250);
                    softwareList = GetApplicationsList();
                }

                OnFinishedQueryApplications?.Invoke(softwareList);
            }, null);
            // The returned value carries no data; callers must wait for
            // OnFinishedQueryApplications.
            return new ApplicationsQueryResponse();
        }

        /// <summary>
        /// Start a task and goes through every element of ApplicationsToUninstall list 
        /// if the remove item has been found then updates its value 
        /// if not uninstall the application
        /// If you need to cancel the task call CancelUninstallation
        /// After every application, raises UninstallationProgressChanged with 
        /// the progress and uninstallation result details
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public DefaultResponse UninstallApplications(UninstallerUninstallListArgs args)
        {
            // Reset before starting so an earlier CancelUninstallation does not stop this batch.
            _cancelUninstallation = false;
            // Start a task to uninstall the selected applications
            TaskFactory.Start(MethodBase.GetCurrentMethod().Name, () =>
            {
                // With an empty list the loop never runs, so no progress event and no Completed
                // response are raised.
                uint totalUninstallations = (uint)args.ApplicationsToUninstall.Count;
                var progress = new UninstallationProgressResponse()
                {
                    TotalUninstallations = totalUninstallations,
                    Response = EResponse.InProgress
                };
                for (int i = 0; i < args.ApplicationsToUninstall.Count; ++i)
                {
                    // Cancellation is checked only between items; the application being removed
                    // finishes first.
                    if (_cancelUninstallation)
                    {
                        break;
                    }
                    ApplicationItem item = args.ApplicationsToUninstall[i];
                    bool result=  RemoveApplication(item, args.IsRepair, args.IsModify);
                    //Update the UninstallProgress
                    progress.UninstallationId = item.Id;
                    progress.UninstallationSucceeded = result;
                    progress.UninstallationIndex = (uint)(i + 1);
                    // On the last item the next id repeats the current one, since there is no
                    // following entry.
                    progress.NextUninstallationId =( i + 1) >= totalUninstallations ? item.Id : args.ApplicationsToUninstall[i + 1].Id;
                    // Index is one-based; for 3 items the last event reports index 3 and next
                    // index 4.
                    progress.NextUninstallationIndex =(uint)(i + 2);
                    // Completed is sent only after the last item; a cancelled batch never reports
                    // it.
                    progress.Response = ( i + 1) >= totalUninstallations ? EResponse.Completed : EResponse.InProgress;
                    UninstallationProgressChanged?.Invoke(progress);
                }
            }, null);
            return new DefaultResponse { Response = EResponse.Success };
        }
        /// <summary>
        /// Gets the current progress of the uninstaller
        /// </summary>
        public UninstallationStatusResponse GetUninstallStatus()
        {
            return SendRequest<UninstallationStatusResponse>(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Gets the installed applications if it is available
        /// </summary>
        public ApplicationsListResponse GetApplicationsList()
        {
            return SendRequest<ApplicationsListResponse>(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Try to remove application from registry:
        /// - if registry entry was not found: exit, success
        /// - if registry entry was incomplete (missing UninstallString): try uninstalling the application
        //    - check file existence: if uninstaller was performed, remove registry entry no matter if registry access succeded
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private bool RemoveApplication(ApplicationItem item, bool isRepair, bool isModify)
        {
            // First attempt checks the file on disk so an entry that still points to an installed
            // program is not deleted.
            var removeResult = RemoveRegistryEntryOfItem(new UninstallerRemoveRegistryItemArgs
            {
                ApplicationToRemove = item,
                CheckIfFileExists = true
            });

            //Entry have not been found on registry
            if (removeResult.Response == EResponse.Success)
            {
                return true;
            }
            //Registry entry is incomplete, try to uninstall application
            if (removeResult.Response == EResponse.NotRemoved)
            {
                // Registry cleanup is done only after the helper exits with code 0.
                var result = UninstallApplication(item, isRepair, isModify);
                if (result)
                {
                    //Remove registry entry
                    RemoveRegistryEntryOfItem(new UninstallerRemoveRegistryItemArgs
                    {
                        ApplicationToRemove = item,
                        CheckIfFileExists = false
                    });
                }
                return result;
            }

            // Any other response, such as RegistryError, counts as a failure without running the
            // helper.
            return false;
        }

        /// <summary>
        /// Use Dalrotia.SystemSpeedup.Core.DeviceOptimization.exe to uninstall
        /// </summary>
        /// <param name="application"></param>
        /// <param name="isRepair"></param>
        /// <param name="isModify"></param>
        /// <returns>True if uninstalled successfully or started </returns>
        private bool UninstallApplication(ApplicationItem application, bool isRepair, bool isModify)
        {
            // Stays -1 when the helper is missing or fails verification, so the result is false.
            int exitCode = -1;

            string fileName = Path.Combine(GlobalFunctions.GetModuleDir(), "Dalrotia.SystemSpeedup.Core.DeviceOptimization.exe");

            // The helper is started only after its signature is checked against the expected
            // subject names.
            if (File.Exists(fileName) && IsDalrotiaSignedClient(fileName))
            {
                string arguments = string.Empty;

                // Store apps are removed by full name; the repair and modify flags are ignored for
                // them.
                if (application.ApplicationType == ApplicationType.STOREAPP)
                {
                    arguments = "Uninstaller -uninstallstoreapp \"" + EscapeUninstallString(application.FullName) + "\"";
                }
                else if (isRepair)
                {
                    string execpath = application.RepairPath;
                    // Fall back to the uninstall string when no dedicated repair path is recorded.
                    if (string.IsNullOrWhiteSpace(execpath))
                    {
                        execpath = application.UninstallString;
                    }
                    arguments = "Uninstaller -repair \"" + EscapeUninstallString(execpath) + "\"";
                }
                else if (isModify)
                {
                    string execpath = application.ModifyPath;
                    // Fall back to the uninstall string when no dedicated modify path is recorded.
                    if (string.IsNullOrWhiteSpace(execpath))
                    {
                        execpath = application.UninstallString;
                    }
                    arguments = "Uninstaller -modify \"" + EscapeUninstallString(execpath) + "\"";
                }
                else
                {
                    arguments = "Uninstaller -uninstall \"" + EscapeUninstallString(application.UninstallString) + "\"";
                }

                var handle = Process.Start(new ProcessStartInfo
                {
                    FileName = fileName,
                    Arguments = arguments,
                    UseShellExecute = true,
                    WindowStyle = ProcessWindowStyle.Hidden
                });

                // Blocks the batch task until the helper exits, so items are processed one at a
                // time.
                handle.WaitForExit();
                exitCode = handle.ExitCode;
            }
            else
            {
                Log.Error(LogModule.ClientBackground, "DeviceOptimization process does not exist or is invalid");
            }
            return exitCode == 0;
        }

        /// <summary>
        /// escape user string for JSON usage, especially for Windows path
        /// </summary>
        /// <param name="uninstallString"></param>
        /// <returns></returns>
        private string EscapeUninstallString(string uninstallString)
        {
             // -> replace double quote `"` by `\"`
             return uninstallString.Replace("\"","\\\"");
        }

         /// <summary>
        /// find out if an executable is valid and signed
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        protected bool IsDalrotiaSignedClient(string fileName)
        {
            const string dalrotiaSubjectName = "Fabrikam Signing Ltd";
            const string dalrotiaSubjectName2 = "Fabrikam Signing";

            if (!string.IsNullOrWhiteSpace(fileName) && File.Exists(fileName))
            {
                // The verifier takes a list; here it holds only the helper path.
                var clientAssemblyList = new System.Collections.ObjectModel.ReadOnlyCollection<string>(
                    new List<string> { fileName });

                var assemblyLoadVerifier = new Dalrotia.SystemSpeedup.Core.Common.Library.FileAuthentication.
                    AssemblyLoadVerifier(AppDomain.CurrentDomain, Process.GetCurrentProcess().ProcessName, new[] { dalrotiaSubjectName, dalrotiaSubjectName2 });

                // Result depends on the verifier accepting one of the two subject names given.
                return assemblyLoadVerifier.LockAndVerifyAssemblies(clientAssemblyList);
            }
            return false;
        }

        public DefaultResponse CancelUninstallation()
        {
            // Read by the uninstall task before each item; it does not stop a helper already
            // running.
            _cancelUninstallation = true;
            return new DefaultResponse { Response = EResponse.Success };
        }
        /// <summary>
        /// Remove registry entry of application form Windows registries and checks if it is done correctly
        /// </summary>
        /// <param name="item"></param>
        /// <returns>Success if item has been removed 
        ///          NotRemoved if item hasn't been removed and has UninstallString 
        ///          RegistryError if item hasn't been removed and hasn't UninstallString</returns>
        public DefaultResponse RemoveRegistryEntryOfItem(UninstallerRemoveRegistryItemArgs args)
        {
            return SendRequest<DefaultResponse>(args, MethodBase.GetCurrentMethod());
        }
    }
}
