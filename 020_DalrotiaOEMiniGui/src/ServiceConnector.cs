/*
 * Carries out the click action for one service based on its service model state. OnClick prefers a
 * computer restart when the service is restarting, then an install when installation is allowed.
 * Otherwise it opens the service through its resolved open actions and dispatches an error
 * notification if none succeed. Installs run on the thread pool with their data captured at call
 * time, and failed installs and open attempts are logged as warnings rather than thrown.
 */
using System;
using System.Linq;
using System.Threading;
using Dalrotia.OE.MiniGui.Properties;
using Dalrotia.OE.UiCore;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.Communicator.Interface;

namespace Dalrotia.OE.MiniGui
{
    public class ServiceConnector : IServiceConnector
    {
        private readonly ServiceViewModel serviceViewModel;
        private readonly IRestartComputerTrigger restartComputerTrigger;
        private readonly IInstallActionHandler installActionHandler;
        private readonly IOpenActionHandler openActionHandler;
        private readonly IMessageBroker messageBroker;
        private readonly WinCore.Lazy<ILogger> logger = new WinCore.Lazy<ILogger>(Utility.LoggerFacade.GetCurrentClassLogger);

        public ServiceConnector(ServiceViewModel serviceViewModel, IRestartComputerTrigger restartComputerTrigger, IInstallActionHandler installActionHandler, IOpenActionHandler openActionHandler, IMessageBroker messageBroker)
        {
            this.serviceViewModel = serviceViewModel;
            this.restartComputerTrigger = restartComputerTrigger;
            this.installActionHandler = installActionHandler;
            this.openActionHandler = openActionHandler;
            this.messageBroker = messageBroker;
        }

        /// <summary>
        /// Clicks are refused while the service model reports work in progress.
        /// </summary>
        public bool IsClickable()
        {
            return !serviceViewModel.ServiceModel.IsProcessing;
        }

        public void OnClick()
        {
            if (serviceViewModel.ServiceModel.IsInRestartingState)
            {
                InitiateComputerRestart();
            }
            else if (IsInstallAllowed())
            {
                InstallAsync();
            }
            else
            {
                var canOpenService = OpenMainGui();
                if (!canOpenService)
                {
                    var message = Message.CreateNotification(
                        "SERVICECONNECTOR.APPLICATIONOPENERROR",
                        new ApplicationOpenErrorMessage(
                            serviceViewModel.ServiceIdentifier,
                            "errorOpenApplicationFailed"));
                    // Only reached when every open action failed or none were defined.
                    messageBroker.DispatchNotificationAsync(message, null);
                }                           
            }
        }

        public bool OpenMainGui()
        {
            return OpenMainGui(serviceViewModel.ServiceModel.GetResolvedOpenActions(),
                serviceViewModel.ServiceModel.PublicKeys,
                serviceViewModel.ServiceIdentifier);
        }

        /// <summary>
        /// Returns false without doing anything when installation is not allowed; true means the
        /// install was queued, not that it finished.
        /// </summary>
        public bool Install()
        {
            if (!IsInstallAllowed())
            {
                return false;
            }

            this.InstallAsync();
            return true;
        }

        private bool IsInstallAllowed()
        {
            return serviceViewModel.ServiceModel.IsInInstallAllowedState;
        }

        private void InitiateComputerRestart()
        {
            restartComputerTrigger.InitiateRestart(
                ResourcesEvreBexMiniGui.ResourceManager.GetString("restartComputerQuestion"));
        }

        private void InstallAsync()
        {
            // Model values are read on the calling thread before queuing, so the worker uses the
            // data as it was at the time of the call.
            var installActionData = serviceViewModel.ServiceModel.InstallActionData;
            var serviceIdentifier = serviceViewModel.ServiceIdentifier;
            ThreadPool.QueueUserWorkItem(o => Install(installActionData, serviceIdentifier));
        }

        private void Install(InstallActionData installActionData, string serviceIdentifier)
        {
            try
            {
                // Exceptions are caught and logged here because an exception escaping a
                // thread-pool work item would end the process.
                installActionHandler.Handle(installActionData, serviceIdentifier);
            }
            catch (Exception ex)
            {
                logger.Value.Warn("Handling install action failed: {0}", ex);
            }
        }

        /// <summary>
        /// Tries each open action in order and returns true at the first whose handler returns
        /// without throwing. A null or empty collection, or one where every handler throws, yields
        /// false.
        /// </summary>
        private bool OpenMainGui(System.Collections.Generic.IEnumerable<OpenActionData> openActionDataCollection, System.Collections.Generic.IEnumerable<string> publicKeys, string serviceIdentifier)
        {
            if (openActionDataCollection == null)
            {
                this.logger.Value.Warn("Handling open action failed: No open actions defined (openActionDataCollection is null).");
                return false;
            }

            // The keys are materialized once so every attempt receives the same list.
            var publicKeyList = publicKeys.ToList();
            foreach (var openActionData in openActionDataCollection)
            {
                try
                {
                    this.openActionHandler.Handle(openActionData, publicKeyList, serviceIdentifier);
                    return true;
                }
                catch (Exception ex)
                {
                    this.logger.Value.Warn("Handling open action failed: {0}", ex);
                }
            }
            return false;
        }

        public bool IsActive()
        {
            // Active here means only that the service is not in the install-allowed state.
            return !serviceViewModel.ServiceModel.IsInInstallAllowedState;
        }
    }
}
