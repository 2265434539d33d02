/*
 * Declares two conversions from app instances: response data from an app instance resource, and
 * notification data from a notification for a device id.
 */
using Dalrotia.Acp.Resources.ConnectServices;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    public interface IAppInstanceDataCreator
    {
        AppInstanceData CreateResponseData(Resource<AppInstance> appInstanceResource);
        AppInstanceNotificationData CreateNotificationData(Notification<AppInstance> notification, string deviceId);
    }
}
