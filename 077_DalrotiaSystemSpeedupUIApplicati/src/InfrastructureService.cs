/*
 * Runs the UI's global health check, which tests only whether the Windows service named by
 * m_speedupServiceName is running. RunGlobalCheck returns WindowsServiceNotRunning unless the
 * service is in the Running state, and None otherwise.
 */
using System;
using System.ServiceProcess;
using Dalrotia.SystemSpeedup.UI.Common;

namespace Dalrotia.SystemSpeedup.UI.Application
{
    class InfrastructureService : ISystemSpeedupInfrastructureService
    {
        private const string m_speedupServiceName = "SpeedupService";

        public GlobalCheckFailure RunGlobalCheck()
        {
            if (!this.isWindowsServiceActive())
            {
                return GlobalCheckFailure.WindowsServiceNotRunning;
            }

            return GlobalCheckFailure.None;
        }

        private bool isWindowsServiceActive()
        {
            using (ServiceController sc = new ServiceController(m_speedupServiceName))
            {
                try
                {
                    // Every state other than Running, including StartPending and Paused, counts as
                    // inactive.
                    switch (sc.Status)
                    {
                        case ServiceControllerStatus.Running:
                            {
                                return true;
                            }
                        default:
                            {
                                return false;
                            }
                    }
                }
                catch (System.Exception)
                {
                    // Reading Status throws when the service is not installed or cannot be
                    // queried, and that case is reported as inactive instead of reaching the
                    // caller.
                    return false;
                }
            }
        }
    }
}
