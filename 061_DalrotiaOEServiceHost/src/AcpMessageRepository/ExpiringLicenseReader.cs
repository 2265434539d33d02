/*
 * Picks the one license that should drive expiry handling from a license collection response.
 * Candidates must have attributes, expire after the current UTC time, be a primary subscription
 * and be of type Purchased or PreActivatedPayingUser.
 */
using Dalrotia.Acp.Resources.ConnectClient;
using System;
using System.ComponentModel.Composition;
using System.Linq;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    [Export(typeof(IExpiringLicenseReader))]
    public class ExpiringLicenseReader : IExpiringLicenseReader
    {
        [ImportingConstructor]
        public ExpiringLicenseReader()
        {
        }

        public Resource<LicenseInformation> GetSoonestExpiringLicense(CollectionResponse<LicenseInformation> response)
        {
            return
                response.Payload.Data.Where(data => data.Attributes != null &&
                                                    data.Attributes.GetExpirationDateAsUtc() > DateTime.UtcNow &&
                                                    (data.Attributes.Type == Dalrotia.Acp.Resources.ConnectServices.LicenseType.Purchased ||
                                                     data.Attributes.Type ==
                                                     Dalrotia.Acp.Resources.ConnectServices.LicenseType.PreActivatedPayingUser) &&
                                                    data.Attributes.SubscriptionType ==
                                                    Dalrotia.Acp.Resources.ConnectServices.SubscriptionType.PrimarySubscription)
                    .OrderByDescending(data => data.Attributes.Type == Dalrotia.Acp.Resources.ConnectServices.LicenseType.Purchased)
                    .ThenBy(data => data.Attributes.GetExpirationDateAsUtc())
                    .FirstOrDefault();
        }
    }
}
