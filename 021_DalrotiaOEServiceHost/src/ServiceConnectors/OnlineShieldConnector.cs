/*
 * Exports a MEF IServiceStatusProvider for the desktop application named onlineshield. All
 * behavior comes from DesktopApplicationConnector, which gets the injected desktop applications
 * and session manager.
 */
using System.ComponentModel.Composition;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost.ServiceConnectors
{
    [Export(typeof(IServiceStatusProvider))]
    public class OnlineShieldConnector : DesktopApplicationConnector
    {
        [ImportingConstructor]
        public OnlineShieldConnector(IDesktopApplications desktopApplications, ISessionManager sessionManager)
            : base(desktopApplications, "onlineshield", sessionManager)
        {   
        }
    }
}
