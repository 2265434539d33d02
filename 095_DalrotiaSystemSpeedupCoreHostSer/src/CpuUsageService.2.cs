/*
 * Builds a process list on a background task that callers poll for, and closes a process by id
 * when its owner matches the current user. StartGetProcessList raises _isBusy and hands the work
 * to the backend resolved when Container is set. GetStatusProcessList reports Correct while that
 * flag is up, and Done with the stored list once it drops. CloseProcess does not look at that
 * flag.
 */
using System;
using System.Diagnostics;
using System.Management;
using System.Reflection;
using System.Security.Principal;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public partial class CpuUsageService: HostBaseService
    {
        #region Dependencies

        /// <summary>
        /// Setting the container resolves the backend once. If resolution fails, the error is
        /// logged and _backend keeps whatever value it had.
        /// </summary>
        public IUnityContainer Container
        {
            get { return _container; }
            set
            {
                _container = value;

                try
                {
                    _backend = _container.Resolve<ICpuUsageBackend>();
                }
                catch (Exception ex)
                {
                    Optimizer.Common.Tools.Log.Error(LogModule.CleanerService,
                        "Could not resolve ICpuUsageBackend: " + ex.Message);
                }
            }
        }

        #endregion

        #region ICpuUsageService implementation

        public DefaultResponse StartGetProcessList()
        {
            // A second start while the list is still being built is refused with Busy rather than
            // queued.
            if (_isBusy)
            {
                return new DefaultResponse { Response = EResponse.Busy };
            }

            _isBusy = true;

            TaskFactory.Start(MethodInfo.GetCurrentMethod().Name,
                () =>
                {
                    try
                    {
                        _processList = _backend.GetProcessList(4);
                    }
                    finally
                    {
                        // Cleared only after _processList is assigned, so a caller that sees the
                        // flag down also sees the new list; also cleared if GetProcessList throws.
                        _isBusy = false;
                    }
                });

            return new DefaultResponse { Response = EResponse.Ok };
        }

        public ProcessListResponse GetStatusProcessList()
        {
            if (_isBusy)
            {
                // Correct here means the list is still being built, so no list is attached.
                return new ProcessListResponse { Response = EResponse.Correct };
            }

            // Done carries whatever _processList holds: the list from the last finished run, or
            // the earlier value if the backend threw.
            return new ProcessListResponse { Response = EResponse.Done, ProcessList = _processList };
        }

        public DefaultResponse CloseProcess(CloseProcessArgs args)
        {
            try
            {
                var current = WindowsIdentity.GetCurrent();

                var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Process WHERE ProcessId = " + args.ProcessId);
                var argList = new string[1];

                // GetOwnerSid writes the owner's SID string into argList[0]. If no process has
                // that id, the loop never runs and argList[0] stays null, so the comparison below
                // fails, nothing is closed, and Ok is still returned.
                foreach (ManagementObject obj in searcher.Get())
                {
                    obj.InvokeMethod("GetOwnerSid", argList);
                }


                // check if process is running by current logged in user
                if (current.User.ToString() == argList[0])
                {
                    var currentProcess = Process.GetProcessById(args.ProcessId);

                    CloseRunningProcess(currentProcess);
                }
            }
            catch (Exception ex)
            {
                Optimizer.Common.Tools.Log.Error(LogModule.CleanerService,
                    "Exception while closing process: " + ex.Message);

                return new DefaultResponse{Response = EResponse.Exception};
            }

            return new DefaultResponse { Response = EResponse.Ok };
        }

        #endregion

        #region Private Methods

        private bool CloseRunningProcess(System.Diagnostics.Process process)
        {
            // A graceful close is tried first, and the process is forced down only if that fails;
            // false tells the caller force was needed.
            if (!ApplicationCloser.GracefulClose(process))
            {
                ApplicationCloser.ForceClose(process);
                return false;
            }
            return true;
        }

        #endregion
    }
}
