namespace Dalrotia.OE.ServiceHost
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Dalrotia.OE.Communicator.Interface;
    using Dalrotia.OE.WinCore;

    /// <summary>
    /// The Batch Installer.
    /// </summary>
    public class BatchInstaller : IBatchInstaller
    {
        /// <summary>
        /// Passed to every installer the factory creates, so all packages in one batch share the
        /// same communicator.
        /// </summary>
        private readonly ICommunicator communicator;

        private readonly IApplicationInstallerFactory installerFactory;

        /// <summary>
        /// Remaining packages of the current batch; each finished package is removed until the list
        /// is empty or the batch stops.
        /// </summary>
        private List<IPackageItem> packageItems;

        public BatchInstaller(ICommunicator communicator, IApplicationInstallerFactory installerFactory)
        {
            this.communicator = communicator;
            this.installerFactory = installerFactory;
            // Subscribed once here, so every installer's completion goes through one handler that
            // decides whether to go on.
            this.InternalInstallationFinished += this.OnInternalInstallationFinished;
        }

        public event EventHandler<InstallationFinishedEventArgs> InstallationFinished;

        private event EventHandler<InstallationFinishedEventArgs> InternalInstallationFinished;

        /// <summary>
        /// Installs a list of packages.
        /// </summary>
        /// <param name="packages">
        /// The packages.
        /// </param>
        /// <exception cref="ArgumentException">
        /// Wrong packages
        /// </exception>
        public void Install(List<IPackageItem> packages)
        {
            // A batch made only of prerequisites is refused, since it would install nothing the
            // caller asked for.
            if (packages == null || !packages.Any() || packages.All(p => p is PrerequisitePackageItem))
            {
                throw new ArgumentException("Install package should not be null, empty or prerequisites only");
            }

            // A copy is taken, so removing finished items never changes the caller's list.
            this.packageItems = packages.ToList();

            this.BatchInstall();
        }
        
        /// <summary>
        /// Starts the batch install process.
        /// </summary>
        private void BatchInstall()
        {
            // Prerequisites always go first; only when none remain does the next ordinary package
            // start.
            if (this.packageItems.Any(p => p is IPrerequisitePackageItem))
            {
                this.Install(this.packageItems.First(p => p is IPrerequisitePackageItem));     
            }
            else
            {
                this.Install(this.packageItems.FirstOrDefault(p => !(p is IPrerequisitePackageItem)));
            }
        }

        /// <summary>
        /// Installs the specified package item.
        /// </summary>
        /// <param name="packageItem">
        /// The package item.
        /// </param>
        private void Install(IPackageItem packageItem)
        {
            // A fresh installer is made per package, so the handler attached below fires for that
            // package alone.
            var installer = this.installerFactory.Create(this.communicator);

            installer.InstallationFinished += (sender, args) => this.InternalInstallationFinished.SafeInvoke(sender, args);

            installer.Install(packageItem);    
        }

        /// <summary>
        /// Called when [internal installation finished].
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The <see cref="InstallationFinishedEventArgs"/> instance containing the event data.
        /// </param>
        private void OnInternalInstallationFinished(object sender, InstallationFinishedEventArgs e)
        {
            // A package not in the list is skipped, so a repeated or unknown completion leaves the
            // list unchanged.
            if (this.packageItems.Contains(e.Package))
            {
                this.packageItems.Remove(e.Package);
            }

            // The batch goes on only after a success that needs no restart; a failure or a restart
            // request ends it with that package's result, leaving the rest uninstalled.
            if (this.packageItems.Any()
                && e.InstallationSucceeded
                && e.Result != DeploymentResult.NeedsRestart)
            {
                this.BatchInstall();
            }
            else
            {
                this.InstallationFinished.SafeInvoke(this, e);
            }
        }
    }
}
