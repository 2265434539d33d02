/*
 * Declares how app detail information is built: as a resource from a service model, or from an app
 * instance and user SID. Bare attributes come from an app with a license, or from a license
 * resource.
 */
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.Acp.Resources.Common;
using Dalrotia.Acp.Resources.ConnectServices;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    public interface IAppInformationCreator
    {
        Resource<AppDetailInformation> GetAppInfoResource(ServiceModel serviceModel);
        Resource<AppDetailInformation> GetAppInfoResource(Resource<AppInstance> appInstance, string userSid);
        AppDetailInformation GetAppDetailInformation(App app, LicenseBase license, string userSid);
        AppDetailInformation GetAppDetailInformation<T>(Resource<T> license, string userSid) where T : LicenseBase;
    }
}
