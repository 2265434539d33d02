/*
 * Connects the speedup service tile. An installed service opens its control center, whose path
 * comes from the injected product info. Any other status queues a deploy request through the base
 * class. Clicks are refused while the model is processing.
 */
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.MiniGui
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using Dalrotia.OE.SpeedupConnector.Interface;

    public class SpeedupConnector : ServiceConnectorBase, IServiceConnector
    {
        private readonly ServiceViewModel service;

        private readonly ISpeedupProductInfo speedupProductInfo;

        private readonly WinCore.Lazy<ILogger> logger = new WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        public SpeedupConnector(ServiceViewModel service, ISpeedupProductInfo speedupProductInfo)
        {
            this.speedupProductInfo = speedupProductInfo;
            this.service = service;
        }

        public static string ServiceIdentifier
        {
            get { return "speedup"; }
        }

        public void OnClick(object parameter)
        {
            // Only the Installed status opens the program; every other status requests
            // installation.
            if (this.service.ServiceModel.CurrentStatus == ServiceModel.Status.Installed)
            {
                this.OpenMainGui();
                return;
            }

            this.RequestInstallingTheServiceAsync(this.service.ServiceIdentifier);
        }

        public bool IsClickable(object parameter)
        {
            return !this.service.ServiceModel.IsProcessing;
        }

        [SuppressMessage(
            "Microsoft.Security",
            "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands",
            Justification = "This call site is trusted.")]
        public bool OpenMainGui()
        {
            // Launch failures are logged with the path and returned as false, so they do not reach
            // the click handler.
            try
            {
                System.Diagnostics.Process.Start(this.speedupProductInfo.ControlCenterPath);
                return true;
            }
            catch (Exception e)
            {
                // The product info is read again for the message instead of reusing the value
                // passed to Process.Start.
                this.logger.Value.Error(e, "Starting " + this.speedupProductInfo.ControlCenterPath + " failed!");
                return false;
            }
        }

    }
}
