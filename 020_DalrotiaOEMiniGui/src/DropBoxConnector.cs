/*
 * Connects the Dropbox service tile to an action chosen from the service model's status. When the
 * status is Installed, a click launches the Dropbox executable for the logged-on user with the
 * /home argument. Any other status queues a deploy request through the base class. Clicks are
 * refused while the model is processing.
 */
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.MiniGui
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using DropboxConnector.Interface;

    public class DropBoxConnector : ServiceConnectorBase, IServiceConnector
    {
        private readonly ServiceViewModel service;

        private readonly IDropboxProductInfo dropBoxProductInfo;

        private readonly WinCore.Lazy<ILogger> logger = new WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        public DropBoxConnector(ServiceViewModel service, IDropboxProductInfo dropBoxProductInfo)
        {
            this.dropBoxProductInfo = dropBoxProductInfo;
            this.service = service;
        }

        public static string ServiceIdentifier
        {
            get { return "dropbox"; }
        }

        public void OnClick(object parameter)
        {
            // Every status other than Installed leads to an install request, not only a
            // not-installed one.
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

        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "This call site is trusted.")]
        public bool OpenMainGui()
        {
            // Initialized before the try, so the catch block can log a path even if the lookup
            // throws before setting it.
            string path = string.Empty;
            try
            {
                // Looks up the executable path for the logged-on user's SID. If the lookup fails,
                // the method returns false without starting anything or logging.
                if (this.dropBoxProductInfo.GetDropboxExePath(SessionUtils.GetLoggedOnUserSid(), out path))
                {
                    System.Diagnostics.Process.Start(path, "/home");
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                this.logger.Value.Error(
                    e,
                    @"Starting DropBox ""{0}"" with arguments ""{1}""failed!",
                    path,
                    @"/home");

                return false;
            }
        }
    }
}
