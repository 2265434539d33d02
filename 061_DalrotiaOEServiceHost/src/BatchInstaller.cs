/*
 * Installs a list of packages one at a time, with prerequisites first, and reports a single
 * overall finish. Install(list) checks and copies the list, BatchInstall picks the next item, and
 * Install(item) hands that item to a new installer from the factory. Each installer's finish goes
 * through a private event to OnInternalInstallationFinished. That handler removes the finished
 * item from the shared list, then either starts the next item or raises InstallationFinished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.OE.WinCore;

namespace Dalrotia.OE.ServiceHost
{
    public class BatchInstaller : IBatchInstaller
    {
        public event EventHandler<InstallationFinishedEventArgs> InstallationFinished;
        public event EventHandler<InstallationProgressEventArgs> InstallationProgressChanged;

        /// <summary>
        /// Single funnel for every installer's finish, subscribed once in the constructor so that
        /// each per-package finish reaches OnInternalInstallationFinished.
        /// </summary>
        private event EventHandler<InstallationFinishedEventArgs> InternalInstallationFinished;

        private readonly IApplicationInstallerFactory installerFactory;
        private List<IPackageItem> packageItems;
        /// <summary>
        /// Maps each built install package back to its item, so that a finish event's e.Package can
        /// be matched to the entry to remove from packageItems.
        /// </summary>
        private readonly Dictionary<Deploy.InstallPackage, IPackageItem> installing = new Dictionary<Deploy.InstallPackage, IPackageItem>();

        public BatchInstaller(IApplicationInstallerFactory installerFactory)
        {
            this.installerFactory = installerFactory;
            InternalInstallationFinished += OnInternalInstallationFinished;
        }

        public void Install(List<IPackageItem> packages)
        {
            // A batch must hold at least one non-prerequisite package, so a list of only
            // prerequisites is rejected before anything runs.
            if (packages == null || !packages.Any() || packages.All(p => p.IsPrerequisite))
            {
                throw new ArgumentException("Install package should not be null, empty or only prerequisites");
            }

            packageItems = packages.ToList();
            BatchInstall();
        }

        private void BatchInstall()
        {
            // Prerequisites go first in list order, then the remaining packages: [App, P1, P2]
            // installs P1, then P2, then App.
            var mainPackageItem = packageItems.FirstOrDefault(p => p.IsPrerequisite);
            if (mainPackageItem == null)
            {
                mainPackageItem = packageItems.FirstOrDefault(p => !p.IsPrerequisite);
            }
            Install(mainPackageItem);
        }

        private void Install(IPackageItem packageItem)
        {
            var installer = installerFactory.Create();
            installer.InstallationFinished +=
                (sender, args) => InternalInstallationFinished.SafeInvoke(sender, args);
            installer.InstallationProgressChanged +=
                (sender, args) => InstallationProgressChanged.SafeInvoke(sender, args);

            // The application installer takes the deployment path's package shape.
            var installPackage = new Deploy.InstallPackage
            {
                InstallId = Guid.NewGuid(), IsPrerequisite = packageItem.IsPrerequisite, ServiceIdentifier = packageItem.RelatedServiceIdentifier,
                InstallerPath = packageItem.InstallerPath, PublicKeys = packageItem.PublicKeys, ProcessStartBehavior = packageItem.ProcessStartBehavior,
                ServiceInstallerMonitor = packageItem.ServiceInstallerMonitor, CustomInstaller = packageItem.CustomInstaller, ReturnCodeActions = packageItem.ReturnCodeActions,
                LicenseKey = packageItem.LicenseKey, CommandLineParameters = packageItem.CommandLineParameters, PrerequisiteData = packageItem.PrerequisiteData
            };
            // Recorded before installing, so a finish raised from inside installer.Install still
            // finds its item.
            installing[installPackage] = packageItem;
            installer.Install(installPackage);
        }

        private void OnInternalInstallationFinished(object sender, InstallationFinishedEventArgs e)
        {
            IPackageItem finished;
            if (installing.TryGetValue(e.Package, out finished) && packageItems.Contains(finished))
            {
                packageItems.Remove(finished);
            }

            // Stops at the first failure or NeedsRestart result, passing that package's args on;
            // otherwise it ends when the list empties, passing on the last package's args.
            if (packageItems.Any() && e.InstallationSucceeded && e.Result != DeploymentResult.NeedsRestart)
            {
                BatchInstall();
            }
            else
            {
                InstallationFinished.SafeInvoke(this, e);
            }
        }
    }
}
