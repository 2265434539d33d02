/*
 * Decides whether the antivirus state can be read now by combining a startup check, an install
 * check for the active session's user and a check for a running update or uninstall. It also
 * reports whether the guard Windows service is running.
 */
using System;
using System.ComponentModel.Composition;
using System.ServiceProcess;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.AvConnector
{
    [Export(typeof(IAvAvailabiliyProvider))]
    public class AvAvailabilityProvider : IAvAvailabiliyProvider
    {
        private readonly IServiceController serviceControllerWrapper;
        private readonly IDesktopApplications desktopApplications;
        private readonly ISessionManager sessionManager;
        private readonly Dalrotia.OE.WinCore.Lazy<ILogger> logger = new Dalrotia.OE.WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        [ImportingConstructor]
        public AvAvailabilityProvider(IServiceController serviceControllerWrapper, IDesktopApplications desktopApplications, ISessionManager sessionManager)
        {
            this.serviceControllerWrapper = serviceControllerWrapper;
            this.desktopApplications = desktopApplications;
            this.sessionManager = sessionManager;
        }

        /// <summary>
        /// Returns true only if all three gates pass; only the update-or-uninstall case is logged.
        /// </summary>
        public bool CanGetAvState()
        {
            if (IsWindowsStarting())
            {
                return false;
            }

            if (!IsInstalled())
            {
                return false;
            }

            if (AvProductInfo.IsAvUpdateOrUninstallationRunning())
            {
                logger.Value.Debug("Uninstallation or update is running.");
                return false;
            }

            return true;
        }

        public bool IsGuardRunning()
        {
            // Any exception while getting or querying the service counts as not running, and the
            // controller is closed on every path, including when it is null.
            ServiceController guardService = null;
            try
            {
                guardService = serviceControllerWrapper.GetServiceController("AntiVirService");
                return guardService?.Status == ServiceControllerStatus.Running;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                guardService?.Close();
            }
        }

        public bool IsInstalled()
        {
            // Asks about the app under the user SID of the currently active session.
            return desktopApplications.IsApplicationInstalled("antivirus", sessionManager.GetActiveSession().UserSid);
        }

        public bool IsWindowsStarting()
        {
            // True during the first 5 minutes after boot or the first 30 seconds after this
            // process started; for example, 10 minutes of uptime with the process started 20
            // seconds ago still counts as starting.
            return WindowsInfo.GetWindowsUpTime() < TimeSpan.FromMinutes(5) || ProcessUtils.ProcessStartTime.Value.Add(TimeSpan.FromSeconds(30)) > DateTime.Now;
        }
    }
}
