/*
 * Declares renewal checks over service models and license expiry dates: days left, whether expiry
 * is near, which models are expiring, and whether any model needs attention.
 */
using System;
using System.Collections.Generic;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    public interface IRenewalLogic
    {
        bool AnyServiceModelInAttentionState(List<ServiceModel> serviceModels);

        int GetDaysLeft(DateTime licenseExpirationDate);

        List<ServiceModel> GetExpiringServiceModels(ServiceModelDictionary serviceModelDictionary);

        bool WillExpireSoon(int daysLeft);

        bool ServiceModelWillExpire(ServiceModel serviceModel);

        bool WillExpireSoon(DateTime licenseExpirationDate);
    }
}
