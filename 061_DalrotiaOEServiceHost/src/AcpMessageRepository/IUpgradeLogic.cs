/*
 * Declares upgrade checks over service models; the per-service and device-wide paid-license
 * answers are nullable, so callers must handle an unknown result.
 */
using System.ComponentModel.Composition;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;
using Dalrotia.OE.WinCore.RemoteResources;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    public interface IUpgradeLogic
    {
        bool HasUpgradeableServices(ServiceModelDictionary serviceModelDictionary);

        bool? ServiceCanBeUpgraded(ServiceModel model);

        bool? HasPaidLicensesOnCurrentDevice();
    }
}
