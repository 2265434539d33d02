/*
 * Answers whether services can be upgraded and whether the device holds a paid license, the latter
 * through a blocking launcher request whose failure yields null.
 */
using Dalrotia.Acp.Resources.ConnectServices;
using Dalrotia.Acp.Resources.ConnectClient;
using System;
using System.ComponentModel.Composition;
using System.Linq;
using Dalrotia.Acp.Messages;
using Dalrotia.OE.ServiceHost.AcpMessageRepository.Extensions;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.AcpMessageProvider;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    [Export(typeof(IUpgradeLogic))]
    public class UpgradeLogic : IUpgradeLogic
    {
        private readonly ISynchronizedAcpRequester synchronizedAcpRequester;
        private readonly WinCore.Lazy<ILogger> logger = new WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        [ImportingConstructor]
        public UpgradeLogic(ISynchronizedAcpRequester synchronizedAcpRequester)
        {
            this.synchronizedAcpRequester = synchronizedAcpRequester;
        }

        public bool HasUpgradeableServices(ServiceModelDictionary serviceModelDictionary)
        {
            // A null from ServiceCanBeUpgraded counts as not upgradeable because only an explicit
            // true matches.
            return serviceModelDictionary.Values.Any(model => ServiceCanBeUpgraded(model) == true);
        }

        public bool? ServiceCanBeUpgraded(ServiceModel model)
        {
            return model.IsUpgradeable;
        }

        public bool? HasPaidLicensesOnCurrentDevice()
        {
            try
            {
                var response = 
                    this.synchronizedAcpRequester.RequestCollection<LicenseInformation>(
                        Request.Create("GET", "launcher", "/licenses?filter[type]!=free"));
                
                // True only when some license is paid and explicitly not expired; null when the
                // response, payload or data is missing.
                return response?.Payload?.Data?.Any(
                    f => f.Attributes?.Type == LicenseType.Paid && f.Attributes?.Expired == false);
            }
            catch (Exception e)
            {
                // Any failure of the blocking request is logged as a warning and reported as null,
                // meaning unknown rather than false.
                this.logger.Value.Warn("Unable to get launcher/licenses - {0}", e);
                return null;
            }
        }
    }
}
