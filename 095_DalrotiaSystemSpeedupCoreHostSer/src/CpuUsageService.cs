/*
 * Collects a process list on a background task and closes single processes on request.
 * StartGetProcessList launches the collection through the backend, and GetStatusProcessList is
 * polled afterwards until it reports Done. The _isBusy flag and _processList field are shared
 * between the task and those two calls. CloseProcess works on its own: it reads a process's owner
 * SID through WMI and closes the process only when that SID matches the current Windows identity,
 * trying a graceful close before a forced one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.Management;
using System.Security.Principal;
using Dalrotia.Optimizer.Common.Native;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Microsoft.Practices.Unity;
using IUnityContainer = Microsoft.Practices.Unity.IUnityContainer;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public class CpuUsageService : HostBaseService, ICpuUsageServiceHost
    {
        /// <summary>
        /// Backing field for the injected container; the Container setter also uses it to resolve
        /// the backend.
        /// </summary>
        private IUnityContainer _container;


        [Dependency]
        public IUnityContainer Container
        {
            get => _container;
            // The backend is resolved once, when the container is injected. A resolution failure
            // is only logged and not rethrown, so the service is still constructed, but _backend
            // is not assigned.
            set
            {
                _container = value;
                try
                {
                    _backend = _container.Resolve<ICpuUsageBackend>();
                }
                catch (Exception ex)
                {
                    Log.Error(LogModule.AppHost, "Could not resolve ICpuUsageBackend: " + ex.Message);
                }
            }
        }

        private ICpuUsageBackend _backend;
      
        private List<ProcessUsage> _processList;
        /// <summary>
        /// True from the moment a collection is started until its background task finishes; both
        /// the start call and the status call read it.
        /// </summary>
        private bool _isBusy;


        /// <summary>
        /// The flag is set before the task is queued, so a second call made before the task runs
        /// already gets Busy. Success means only that the collection was started; the list itself
        /// is fetched with GetStatusProcessList.
        /// </summary>
        public DefaultResponse StartGetProcessList()
        {
            if (_isBusy)
            {
                return new DefaultResponse { Response = EResponse.Busy };
            }

            _isBusy = true;

            TaskFactory.Start
            (
                System.Reflection.MethodBase.GetCurrentMethod().Name,
                () =>
                {
                    try
                    {
                        // Each finished collection replaces the previous list completely.
                        _processList = _backend.GetProcessList(4);
                    }
                    finally
                    {
                        // _isBusy is cleared even if GetProcessList throws, so later starts can run.
                        _isBusy = false;
                    }
                }
            );

            return new DefaultResponse { Response = EResponse.Success };
        }


        /// <summary>
        /// Reports Ongoing while a collection runs, otherwise Done with the latest list. If no
        /// collection has finished yet, ProcessList is null.
        /// </summary>
        public ProcessListResponse GetStatusProcessList()
        {
            if (_isBusy)
            {
                return new ProcessListResponse { Response = EResponse.Ongoing };
            }

            return new ProcessListResponse
            {
                Response = EResponse.Done,
                ProcessList = _processList
            };
        }

        /// <summary>
        /// GetOwnerSid fills the owner SID into the first slot of the argument array. That SID is
        /// compared as a string with the SID of the identity running this service.
        /// </summary>
        public DefaultResponse CloseProcess(CloseProcessArgs args)
        {
            try
            {
                WindowsIdentity currentUser = WindowsIdentity.GetCurrent();

                ManagementObjectSearcher processSearcher =
                    new ManagementObjectSearcher(
                        "SELECT * FROM Win32_Process WHERE ProcessId = " + args.ProcessId);

                // One-slot output array for GetOwnerSid. If no process has the id, the slot stays
                // null, the comparison fails and Failed is returned.
                string[] argList = new string[1];

                foreach (ManagementBaseObject obj in processSearcher.Get())
                {
                    var o = obj as ManagementObject;
                    o.InvokeMethod("GetOwnerSid", argList);
                }

                // A process owned by another account is left running, and the call reports Failed.
                if (currentUser.User.ToString() == argList[0])
                {
                    // If the process has exited by now, GetProcessById throws; the catch below
                    // turns that into Failed.
                    Process process = Process.GetProcessById(args.ProcessId);
                    // The boolean result is not used, so Success is returned whether the close was
                    // graceful or forced.
                    CloseRunningProcess(process);
                }
                else
                {
                    return new DefaultResponse { Response = EResponse.Failed };
                }
            }
            catch (Exception e)
            {
                Log.Error(LogModule.AppHost, "Exception while closing process: " + e.Message);
                return new DefaultResponse { Response = EResponse.Failed };
            }

            return new DefaultResponse { Response = EResponse.Success };
        }

        /// <summary>
        /// Returns true when the graceful close succeeds. Otherwise it falls back to ForceClose and
        /// returns false, whatever ForceClose achieves.
        /// </summary>
        private bool CloseRunningProcess(Process process)
        {
            if (ApplicationCloser.GracefulClose(process) == false)
            {
                ApplicationCloser.ForceClose(process);
                return false;
            }

            return true;
        }
    }
}
