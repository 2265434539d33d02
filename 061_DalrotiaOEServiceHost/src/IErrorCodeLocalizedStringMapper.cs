/*
 * Produces localized text for a service's status data, or for an AV action id.
 */
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost
{
    public interface IErrorCodeLocalizedStringMapper
    {
        string Localize(string serviceIdentifier, StatusData statusData);
        string GetLocalizedAvErrorMessage(AvActionIds actionAvActionId);
    }
}
