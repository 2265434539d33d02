/*
 * Builds the notification HTML for a service from its current status and its last handled status.
 */
using Dalrotia.OE.WinCore.Interface.ServiceModel;

namespace Dalrotia.OE.MiniGui
{
    public interface IServiceStatusHtmlMessageFactory
    {
        string GetHtmlMessage(string serviceIdentifier, string serviceName, Status currentStatus, Status lastHandledStatus);
    }
}
