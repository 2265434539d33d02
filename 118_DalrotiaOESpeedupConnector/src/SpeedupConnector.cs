/*
 * Exposes one desktop-application connector, identified by the string "speedup", through MEF under
 * three contracts, so the class can be found as a connector, a service module and a status
 * provider.
 */
using System;
using System.ComponentModel.Composition;
using Dalrotia.OE.SpeedupConnector.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using System.ServiceProcess;

namespace Dalrotia.OE.SpeedupConnector
{
    [Export(typeof(ISpeedupConnector))]
    [Export(typeof(IServiceModule))]
    [Export(typeof(IServiceStatusProvider))]
    public class SpeedupConnector : DesktopApplicationConnector, IServiceModule, ISpeedupConnector, IServiceStatusProvider
    {
        /// <summary>
        /// MEF supplies both dependencies through this constructor, and the base class receives
        /// them along with "speedup".
        /// </summary>
        [ImportingConstructor]
        public SpeedupConnector(IDesktopApplications desktopApplications, ISessionManager sessionManager)
            : base(desktopApplications, "speedup", sessionManager) { }

        #region IServiceModule Members

        public String Name
        {
            get
            {
                return "SpeedupConnector";
            }
        }

        /// <summary>
        /// Device state is refreshed before success is reported; because true is returned
        /// unconditionally, a failure there surfaces only as an exception.
        /// </summary>
        public Boolean Start()
        {
            RefreshDeviceState();
            return true;
        }

        /// <summary>
        /// Stopping does no work and always reports success.
        /// </summary>
        public Boolean Stop()
        {
            return true;
        }

        /// <summary>
        /// Session changes are ignored.
        /// </summary>
        public void OnSessionChange(int sessionId, SessionChangeReason reason)
        {
        }

        #endregion
    }
}
