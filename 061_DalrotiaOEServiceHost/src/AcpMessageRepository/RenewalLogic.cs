/*
 * Classifies license expiration dates against the current UTC time. A model counts as expiring
 * when its expiry is between zero and thirty days away, and as needing attention when its
 * whole-day countdown is seven or less.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    [Export(typeof(IRenewalLogic))]
    public class RenewalLogic : IRenewalLogic
    {
        public int GetDaysLeft(DateTime licenseExpirationDate)
        {
            // TimeSpan.Days truncates toward zero before the 1 is added: 2.5 days ahead gives 3,
            // 0.4 days ahead gives 1, and 0.5 days past also gives 1.
            var daysLeft = (licenseExpirationDate - DateTime.UtcNow).Days + 1;
            return daysLeft;
        }

        public List<ServiceModel> GetExpiringServiceModels(ServiceModelDictionary serviceModelDictionary)
        {
            return serviceModelDictionary.Values.ToList().FindAll(ServiceModelWillExpire);
        }

        public bool AnyServiceModelInAttentionState(List<ServiceModel> serviceModels)
        {
            return serviceModels.Any(m => WillExpireSoon(m.LicenseExpirationDate));
        }

        public bool ServiceModelWillExpire(ServiceModel serviceModel)
        {
            var daysToExpiration = (serviceModel.LicenseExpirationDate - DateTime.UtcNow).TotalDays;
            if (daysToExpiration < 30.0)
            {
                // Uses fractional days, so an expiry 29.9 days ahead counts, while one already
                // past or exactly 30 days ahead does not.
                return daysToExpiration > 0.0;
            }

            return false;
        }

        public bool WillExpireSoon(int daysLeft)
        {
            // Negative values also return true, so an already expired date still reads as expiring
            // soon.
            if (daysLeft <= 7)
            {
                return true;
            }

            return false;
        }

        public bool WillExpireSoon(DateTime licenseExpirationDate)
        {
            return WillExpireSoon(GetDaysLeft(licenseExpirationDate));
        }
    }
}
