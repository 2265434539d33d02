/*
 * Exports the app-instance resolver under the licenses interface, changing only how the app id
 * used to load the app is chosen.
 */
using System.ComponentModel.Composition;
using Dalrotia.Acp.Resources.Common;
using Dalrotia.Acp.Resources.ConnectServices;
using Dalrotia.Acp.Serializer;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;
using Dalrotia.OE.WinCore.RemoteResources;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    [Export(typeof(IAppInstancesResolverForLicenses))]
    public class AppInstancesResolverForLicenses : AppInstancesResolver, IAppInstancesResolverForLicenses
    {
        [ImportingConstructor]
        public AppInstancesResolverForLicenses(
            IRemoteResource<AppInstance> appInstancesRemoteResource,
            IRemoteResource<License> licenseRemoteResource,
            IRemoteResource<DeviceLicense> deviceLicenseRemoteResource,
            IRemoteResource<App> appRemoteResource,
            IBackendDeviceIdProvider backendDeviceIdProvider)
            : base(appInstancesRemoteResource, licenseRemoteResource, deviceLicenseRemoteResource, appRemoteResource, backendDeviceIdProvider)
        { }

        protected override string GetAppIdToResolveApp(string appIdFromAppinstance, LicenseBase license)
        {
            // Without a license no app is resolved, because a null id makes the app lookup return
            // null.
            if (license == null) { return null; }

            // Prototype licenses keep the instance's own app relationship; any other license type
            // uses the app id taken from the license's relationship.
            return license.Type == LicenseType.Prototype ? appIdFromAppinstance : license.AppId;
        }
    }
}
