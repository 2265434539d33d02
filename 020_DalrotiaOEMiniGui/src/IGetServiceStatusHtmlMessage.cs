/*
 * Contract for producing a service's notification HTML from its current status and last handled
 * statuses.
 */
using System.Collections.Generic;

using static Dalrotia.OE.WinCore.Interface.ServiceModel;

namespace Dalrotia.OE.MiniGui
{
    public interface IGetServiceStatusHtmlMessage
    {
        string GetHtmlMessage(string serviceIdentifier, Status currentStatus,
            Dictionary<string, Status> lastHandeledtServiceNotificationStatus);
    }
}
