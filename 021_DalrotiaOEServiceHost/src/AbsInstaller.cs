/*
 * Fans one ABS install task out to every browser-specific installer and raises a single Installed
 * event once all of them report that they are finished. Each child is subscribed and then deployed
 * in turn. Every child report triggers a check of IsInstallationFinished across the whole set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.OE.WinCore;

namespace Dalrotia.OE.ServiceHost
{
    public class AbsInstaller : IServiceInstaller
    {
        private readonly IEnumerable<IAbsExtensionInstaller> absExtensionInstallers;

        public AbsInstaller(IEnumerable<IAbsExtensionInstaller> absExtensionInstallers)
        {
            this.absExtensionInstallers = absExtensionInstallers;
        }

        public event EventHandler<ServiceDeploymentStateChangeEventArgs> ServiceDeploymentStateChanged;

        public void Deploy(ServiceInstallTask serviceInstallTask)
        {
            foreach (var absExtensionInstaller in absExtensionInstallers)
            {
                // The handler is subscribed before Deploy, so a child that reports synchronously
                // inside Deploy is still heard.
                absExtensionInstaller.ServiceDeploymentStateChanged += OnServiceDeploymentStateChanged;
                absExtensionInstaller.Deploy(serviceInstallTask);
            }
        }

        private void OnServiceDeploymentStateChanged(object sender, ServiceDeploymentStateChangeEventArgs serviceDeploymentStateChangeEventArgs)
        {
            // A failed child also counts as finished, so the aggregate event is raised as
            // Installed and successful even when some children failed. Children not yet deployed
            // still read false, so the event waits for them.
            var isInstallationFinished = absExtensionInstallers.All(installer => installer.IsInstallationFinished);
            if (isInstallationFinished)
            {
                ServiceDeploymentStateChanged.SafeInvoke(sender, new ServiceDeploymentStateChangeEventArgs(WinCore.Interface.ServiceModel.Status.Installed, "abs", true));
            }
        }
    }
}
