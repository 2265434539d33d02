/*
 * Runs a set of browser-specific extension installers as one deployment and reports a single
 * combined result. Deploy clears earlier errors, tracks a start event, subscribes to each
 * installer and starts it. An installer may finish at once or later from a callback. Each
 * per-installer event adds its error message on failure. Once every installer reports
 * IsInstallationFinished, the class tracks an end event and raises its own event with status Ok,
 * marked successful only if no errors were collected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.ServiceHost
{
    public class AbsInstaller : IServiceInstaller
    {
        private readonly IEnumerable<IAbsExtensionInstaller> absExtensionInstallers;
        private readonly List<string> installErrors = new List<string>();

        public AbsInstaller(IEnumerable<IAbsExtensionInstaller> absExtensionInstallers)
        {
            this.absExtensionInstallers = absExtensionInstallers;
        }

        public event EventHandler<ServiceDeploymentStateChangeEventArgs> ServiceDeploymentStateChanged;

        public void Deploy(ServiceInstallTask serviceInstallTask)
        {
            installErrors.Clear();
            TrackDeployStarted();

            foreach (var absInstaller in absExtensionInstallers)
            {
                // Removing the handler before adding it keeps exactly one subscription per
                // installer when Deploy runs again.
                absInstaller.ServiceDeploymentStateChanged -= OnServiceDeploymentStateChanged;
                absInstaller.ServiceDeploymentStateChanged += OnServiceDeploymentStateChanged;
                absInstaller.Deploy(serviceInstallTask);
            }
        }

        private void OnServiceDeploymentStateChanged(object sender, ServiceDeploymentStateChangeEventArgs serviceDeploymentStateChangeEventArgs)
        {
            if (!serviceDeploymentStateChangeEventArgs.DeploymentFinishedSuccessfully)
            {
                installErrors.Add(serviceDeploymentStateChangeEventArgs.ErrorMessage);
            }

            // Installers set their flag before raising, so the last one to report triggers the
            // combined event; an installer that never reports holds it back.
            if (absExtensionInstallers.All(installer => installer.IsInstallationFinished))
            {
                TrackDeployFinished();
                // The sender passed on is the last reporting installer, not this object.
                ServiceDeploymentStateChanged.SafeInvoke(sender, new ServiceDeploymentStateChangeEventArgs(ServiceModel.Status.Ok, "abs", !installErrors.Any()));
            }
        }

        private void TrackDeployStarted()
        {
            EventTracker.Instance.TrackEventAsync("Launcher App Deploy Start", new Dictionary<string, string> { { "App", "abs" } });
        }

        private void TrackDeployFinished()
        {
            var trackingData = new Dictionary<string, string> { { "App", "abs" } };

            if (installErrors.Any())
            {
                trackingData.Add("Type", MixPanelEndActionEventType.Error.ToString());
                // Only the first collected error message goes into the tracking data.
                trackingData.Add("Error Message", installErrors.FirstOrDefault());
            }
            else
            {
                trackingData.Add("Type", MixPanelEndActionEventType.Success.ToString());
            }

            EventTracker.Instance.TrackEventAsync("Launcher App Deploy End", trackingData);
        }
    }
}
