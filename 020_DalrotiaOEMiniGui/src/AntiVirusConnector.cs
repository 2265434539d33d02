/*
 * Connects the antivirus service tile to an action chosen from the service model's state. A
 * pending restart first asks the user and then requests a reboot. An install-allowed state queues
 * a deploy request through the base class. Otherwise the control center executable is started.
 * Clicks are refused while the model is processing.
 */
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.MiniGui
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using Properties;

    public class AntiVirusConnector : ServiceConnectorBase, IServiceConnector
    {
        private readonly ServiceViewModel service;

        private readonly WinCore.Lazy<ILogger> logger = new WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        public AntiVirusConnector(ServiceViewModel service)
        {
            this.service = service;
        }

        public static string ServiceIdentifier
        {
            get { return "antivirus"; }
        }

        public void OnClick(object parameter)
        {
            // The restart check comes first, so a model in both the restarting and the
            // install-allowed state only shows the restart prompt.
            if (this.service.ServiceModel.IsInRestartingState)
            {
                this.RestartComputer();
                return;
            }

            if (this.service.ServiceModel.IsInInstallAllowedState)
            {
                this.RequestInstallingTheServiceAsync(this.service.ServiceIdentifier);
                return;
            }

            // The returned success flag is ignored here; a failed launch is only logged inside
            // OpenMainGui.
            this.OpenMainGui();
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
            // Any launch failure is logged and returned as false, so it does not propagate to the
            // click handler.
            try
            {
                System.Diagnostics.Process.Start(AvProductInfo.ControlCenterPath);
                return true;
            }
            catch (Exception e)
            {
                this.logger.Value.Error(e, "Starting avcenter.exe failed!");
                return false;
            }
        }

        private void RestartComputer()
        {
            // The question text is looked up in localized resources, while the caption is fixed.
            var question = ResourcesEvreBexMiniGui.ResourceManager.GetString("restartComputerQuestion");
            var oneAnswer =
                MessageBox.Show(
                    question,
                    "Dalrotia",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Exclamation);
            // Only an explicit Yes sends the restart request; No does nothing.
            if (oneAnswer == MessageBoxResult.Yes)
            {
                this.RequestRestartComputer();
            }
        }
    }
}
