/*
 * Handles a service install task by choosing a compatible browser and then acting on whether that
 * browser already has the extension. It asks the user-session process, over the communicator, to
 * open the download URI, records tracking events and starts an installation watch. Each step
 * reports its result by setting the task's service model status, and Deploy ends by raising
 * ServiceDeploymentStateChanged with that status in every branch. Messages are serialized and
 * dispatched under the same command name they carry. The chosen browser is also written to the
 * shared product info singleton, where later readers see it.
 */
using System;
using Dalrotia.OE.BrowserExtensionConnector;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Interface.Message;
using Dalrotia.OE.WinCore.Utility;
using ServiceModel = Dalrotia.OE.WinCore.Interface.ServiceModel;

namespace Dalrotia.OE.ServiceHost
{
    /// <summary>
    /// Does not run any setup itself; it hands the download to the user session and reports the
    /// outcome through the event.
    /// </summary>
    public class AbsManualInstaller : IServiceInstaller
    {
        private readonly ICommunicator communicator;
        /// <summary>
        /// Reached through Value; in this class only the failure paths read it.
        /// </summary>
        private readonly Dalrotia.OE.WinCore.Lazy<ILogger> logger = new Dalrotia.OE.WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        public AbsManualInstaller(ICommunicator communicator)
        {
            this.communicator = communicator;
        }

        public event EventHandler<ServiceDeploymentStateChangeEventArgs> ServiceDeploymentStateChanged;

        public void Deploy(ServiceInstallTask serviceInstallTask)
        {
            var serviceModel = serviceInstallTask.ServiceModel;
            var downloadUriString = serviceInstallTask.DownloadUri.AbsoluteUri;

            // Set before any browser check, so the model stays active even when the install fails
            // or no browser is found.
            serviceModel.Active = 1;

            var compatibleBrowser = AbsProductInfo.Instance.AbsBrowserSelector.GetCompatibleBrowser(true);
            // Stored even when it is Browser.None, replacing any earlier choice on the singleton.
            AbsProductInfo.Instance.CurrentBrowser = compatibleBrowser;

            if (compatibleBrowser != Browser.None)
            {
                var browserExecutablePath = BrowserInfo.Instance.GetExecutablePathOf(compatibleBrowser);

                if (!AbsProductInfo.Instance.AbsBrowserSelector.AbsExtensionInstalledForBrowser(compatibleBrowser))
                {
                    //install the extension
                    try
                    {
                        // Set before the dispatch so that a throw from
                        // SendExecuteInUserContextMessage lands in the catch, which replaces it
                        // with Install_Failed. Tracking, the monitor watch and hiding the
                        // notification happen only when the dispatch succeeded.
                        serviceModel.CurrentStatus = ServiceModel.Status.Install_InProgress;

                        SendExecuteInUserContextMessage(browserExecutablePath, downloadUriString);

                        SendStatusToMixpanel("MiniGUI Service Install Started", BrowserInfo.Instance.GetNameOf(compatibleBrowser));
                        SendInstallationStateToAbsMonitor();
                        serviceModel.ShowNotification = false;
                    }
                    catch (Exception ex)
                    {
                        serviceModel.CurrentStatus = ServiceModel.Status.Install_Failed;

                        SendStatusToMixpanel("MiniGUI Service Install Error", BrowserInfo.Instance.GetNameOf(compatibleBrowser), ex.Message);

                        logger.Value.Debug("Failed to start installation of Dalrotia Browser Security due to: " + ex.Message);
                    }
                }
                else
                {
                    // The extension is already present, so nothing is installed, but the monitor
                    // is still asked to start watching.
                    serviceModel.CurrentStatus = ServiceModel.Status.ServiceHost_Nothing_To_Do;
                    SendInstallationStateToAbsMonitor();

                    // If the service source is the redirect host, the update cannot be detected. Refresh the source browser.
                    if (downloadUriString.Contains("http://redirect.vendor.example/"))
                    {
                        // Reopens the download URI in the browser so the source page refreshes; a
                        // failure is only logged and the status stays ServiceHost_Nothing_To_Do.
                        try
                        {
                            SendExecuteInUserContextMessage(browserExecutablePath, downloadUriString);
                        }
                        catch (Exception ex)
                        {
                            logger.Value.Debug("Failed to refresh the source browser due to: " + ex.Message);
                        }
                    }
                }
            }
            else
            {
                serviceModel.CurrentStatus = ServiceModel.Status.Install_NoSupportedBrowserFound;

                try
                {
                    // The download URI itself is passed as the path to run, with an empty source;
                    // a dispatch failure is logged and Install_NoSupportedBrowserFound is kept.
                    SendExecuteInUserContextMessage(downloadUriString, string.Empty);
                }
                catch (Exception ex)
                {
                    logger.Value.Debug("Failed to open the download in the user's session due to: " + ex.Message);
                }
            }

            // Raised once per call, from every branch, carrying whatever status the branch left.
            InvokeServiceDeploymentStateChanged(serviceModel.CurrentStatus, serviceModel.ServiceIdentifier);
        }

        private void SendExecuteInUserContextMessage(string path, string serviceSource)
        {
            var executeInUserContextMessage = new Message<ExecuteInUserContextCommand>(new MessageCommand("SYSTRAY.EXECUTE_IN_USER_CONTEXT"), new ExecuteInUserContextCommand(path, serviceSource));

            // The same command name is placed inside the message and used as the dispatch key.
            this.communicator.DispatchMessage("SYSTRAY.EXECUTE_IN_USER_CONTEXT", MessageSerializer.SerializeMessage(executeInUserContextMessage));
        }

        internal void InvokeServiceDeploymentStateChanged(ServiceModel.Status currentStatus, string serviceIdentifier)
        {
            // With no subscribers the status change is not reported anywhere.
            if (ServiceDeploymentStateChanged != null)
            {
                ServiceDeploymentStateChanged(this, new ServiceDeploymentStateChangeEventArgs(currentStatus, serviceIdentifier));
            }
        }

        private void SendStatusToMixpanel(string eventName, string browserName, string errorMessage = null)
        {
            // Every event carries the service tag and the browser name; the error key is added
            // only when a message is supplied, as the failed-install path does with ex.Message.
            var dataDictionary = new System.Collections.Generic.Dictionary<string, string>
            {
                { "service", "ABS" },
                { "browser", browserName }
            };

            if (errorMessage != null)
            {
                dataDictionary.Add("error", errorMessage);
            }

            EventTracker.Instance.TrackEventAsync(eventName, dataDictionary);
        }

        private void SendInstallationStateToAbsMonitor()
        {
            // A null communicator skips the watch request instead of throwing, so Deploy goes on
            // to raise its event.
            if (this.communicator == null)
            {
                return;
            }

            var absMonitorMessageCommand = new MessageCommand("ABSMONITOR.STARTINSTALLATIONWATCH");
            var absMonitorMessagePayload = new StartAbsInstallationWatchMessage() { ProcessID = 0 };
            var sendStartInstallationMessage = new Message<StartAbsInstallationWatchMessage>(absMonitorMessageCommand, absMonitorMessagePayload);

            communicator.DispatchMessage("ABSMONITOR.STARTINSTALLATIONWATCH", MessageSerializer.SerializeMessage(sendStartInstallationMessage));

        }
    }
}
