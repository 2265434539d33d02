/*
 * Provides host utilities: reading the common service version, restarting Windows, and checking or
 * closing processes by name. GetProcessRunning and GetProcessRunningStatus form a start-and-poll
 * pair around one shared response object. The first marks it RUNNING and fills it from a
 * background task; the second hands it back for the caller to poll until it reaches a final state.
 * CloseProcess also runs in the background and reports success before anything is closed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.PrivacyPal.Core.BackendInterfaces;
using Dalrotia.PrivacyPal.Core.CommonUtils;
using Dalrotia.PrivacyPal.Core.Contracts;
using Microsoft.Practices.Unity;
using TaskFactory=Dalrotia.PrivacyPal.Core.CommonUtils.TaskFactory;

namespace Dalrotia.PrivacyPal.Core.Host.Services
{
    public class HostUtilsService : HostBaseService, IUtilsServiceHost
    {
        #region Class members

        private readonly UtilsResultBoolResponse _getProcessRunningStatus = new UtilsResultBoolResponse
                                                                                {
                                                                                    Response =
                                                                                        EResponse.UNKNOWNERROR
                                                                                };
        #endregion

        [Dependency]
        public IRegistryBackend RegistryBackend
        {
            get; set;
        }

        #region IBaseService Members

        public UtilsVersionResponse GetCommonServiceVersion()
        {
            // Reads Version from the OptimizerHost key, passing an empty default, and casts the
            // result to string.
            string version = (string)RegistryBackend.GetValue( @"HKEY_LOCAL_MACHINE\SOFTWARE\Dalrotia\OptimizerHost", "Version", "", false);
            return new UtilsVersionResponse
                       {
                           Response = EResponse.SUCCESS,
                           Version = version
                       };
        }

        #endregion

        #region IUtilsService Members

        public DefaultResponse RestartWindows()
        {
            try
            {
                // Any exception from the reboot request is turned into UNKNOWNERROR instead of
                // propagating.
                PowerApi.Reboot();
            }
            catch (Exception)
            {
                return new DefaultResponse
                           {
                               Response = EResponse.UNKNOWNERROR
                           };
            }
            return new DefaultResponse
                       {
                           Response = EResponse.SUCCESS
                       };
        }

        /// <summary>
        /// Only one lookup runs at a time. A call made while the shared status is RUNNING is
        /// refused with UNKNOWNERROR, and before the first call the status also reads UNKNOWNERROR.
        /// </summary>
        public DefaultResponse GetProcessRunning(UtilsGetProcessRunningArgs args)
        {
            if (_getProcessRunningStatus.Response == EResponse.RUNNING)
                return new DefaultResponse { Response = EResponse.UNKNOWNERROR };

            _getProcessRunningStatus.Response = EResponse.RUNNING;

            TaskFactory.Start(MethodInfo.GetCurrentMethod().Name, () =>
            {
                try
                {
                    // The extension is stripped before the lookup, so "notepad.exe" and "notepad"
                    // both match processes named notepad. Value is true when at least one match is
                    // found.
                    _getProcessRunningStatus.Value = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(args.Name)).Length != 0;
                    _getProcessRunningStatus.Response = EResponse.SUCCESS;
                }
                catch (Exception ex)
                {
                    Log.Error(LogModule.Api, String.Format("Unable to get process {0} running: {1}", args.Name, ex.Message));
                    _getProcessRunningStatus.Value = false;
                    _getProcessRunningStatus.Response = EResponse.UNKNOWNERROR;
                }
            });

            return new DefaultResponse {Response = EResponse.SUCCESS};
        }

        public UtilsResultBoolResponse GetProcessRunningStatus()
        {
            // Returns the shared instance itself, not a copy. Poll until Response is no longer
            // RUNNING, then read Value.
            return _getProcessRunningStatus;
        }

        public DefaultResponse CloseProcess(UtilsGetProcessRunningArgs args)
        {
            TaskFactory.Start(MethodInfo.GetCurrentMethod().Name, () =>
            { 
                var processesRunning = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(args.Name));

                // ToList runs GracefulClose on every matching process before any ForceClose, so
                // only processes that did not close gracefully are forced.
                foreach (var process in processesRunning.Where(runningProcess => !ApplicationCloser.GracefulClose(runningProcess)).ToList())
                {
                    ApplicationCloser.ForceClose(process);
                }
            });

            // SUCCESS only means the task was started. Errors inside the task are not reported
            // back to the caller.
            return new DefaultResponse {Response = EResponse.SUCCESS};
        }

        #endregion

    }
}
