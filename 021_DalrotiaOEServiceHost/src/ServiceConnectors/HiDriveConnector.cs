/*
 * Exports a MEF IServiceStatusProvider for the desktop application named hidrive. All behavior
 * comes from DesktopApplicationConnector, which gets the injected desktop applications and session
 * manager.
 */
using System.ComponentModel.Composition;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost.ServiceConnectors
{
    [Export(typeof(IServiceStatusProvider))]
    public class HiDriveConnector : DesktopApplicationConnector
    {
        [ImportingConstructor]
        public HiDriveConnector(IDesktopApplications desktopApplications, ISessionManager sessionManager)
            : base(desktopApplications, "hidrive", sessionManager)
        {
        }
    }
}
