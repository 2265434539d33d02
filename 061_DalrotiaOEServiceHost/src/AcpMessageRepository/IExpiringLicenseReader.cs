/*
 * Declares a reader that picks the soonest-expiring license resource out of a collection response
 * of license information.
 */
using Dalrotia.Acp.Resources.ConnectClient;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    public interface IExpiringLicenseReader
    {
        Resource<LicenseInformation> GetSoonestExpiringLicense(CollectionResponse<LicenseInformation> response);
    }
}
