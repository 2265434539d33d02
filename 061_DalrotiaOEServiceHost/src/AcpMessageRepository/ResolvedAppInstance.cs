/*
 * Holds an app instance with its resolved app and license; App and License are null when they
 * could not be resolved.
 */
using Dalrotia.Acp.Resources.Common;
using Dalrotia.Acp.Resources.ConnectServices;
using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    public class ResolvedAppInstance
    {
        public AppInstance AppInstance { get; set; }
        public App App { get; set; }
        public LicenseBase License { get; set; }
    }
}
