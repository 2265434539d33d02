/*
 * Exports to MEF, under both IRemoteResource contracts, a remote resource bound to /v2/licenses on
 * the backend host; GetBestLicense queries through it, while the fetching, caching and change
 * events come from RemoteResource.
 */
using Dalrotia.Acp.Resources.ConnectServices;
using System.ComponentModel.Composition;
using Dalrotia.Acp;
using Dalrotia.OE.WinCore.AcpMessageProvider;
using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;

namespace Dalrotia.OE.ServiceHost.RemoteResources
{
    [Export(typeof (IRemoteResource<License>))]
    [Export(typeof(global::Dalrotia.OE.WinCore.RemoteResources.IRemoteResource<License>))]
    public class LicenseRemoteResource : RemoteResource<License>
    {
        [ImportingConstructor]
        public LicenseRemoteResource(IAcpMessageBroker acpMessageBroker, ISynchronizedAcpRequester synchronizedAcpRequester)
            : base(acpMessageBroker, synchronizedAcpRequester, new ResourceLocation("backend", "/v2/licenses"))
        {
        }
    }
}
