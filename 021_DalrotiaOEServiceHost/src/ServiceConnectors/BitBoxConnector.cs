/*
 * Exports a MEF IServiceStatusProvider for the desktop application named bitbox. All behavior
 * comes from DesktopApplicationConnector, which gets the injected desktop applications and session
 * manager.
 */
using System.ComponentModel.Composition;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost.ServiceConnectors
{
    [Export(typeof(IServiceStatusProvider))]
    public class BitBoxConnector : DesktopApplicationConnector
    {
        [ImportingConstructor]
        public BitBoxConnector(IDesktopApplications desktopApplications, ISessionManager sessionManager)
            : base(desktopApplications, "bitbox", sessionManager)
        {
        }
    }
}
