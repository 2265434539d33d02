/*
 * Contract for building a service-status notification's HTML from the current and last handled
 * status. The handler treats a null result as nothing to show.
 */
using System.Windows.Forms;
using Dalrotia.OE.WinCore;
using static Dalrotia.OE.WinCore.Interface.ServiceModel;

namespace Dalrotia.OE.UiCore
{
    public interface IServiceStatusHtmlMessageFactory
    {
        string GetHtmlMessage(string serviceIdentifier, string serviceName, Status currentStatus, Status lastHandledStatus);
    }
}
