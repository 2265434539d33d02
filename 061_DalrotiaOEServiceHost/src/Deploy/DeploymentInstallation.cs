// The install side of the deployment pipeline that the first commit's DeploymentManager and
// ServiceInstallProxy import (ISynchronizedInstaller, IExtensionInstallProxy) but has no class for; written from those
// callers, handing on to the first commit's ApplicationInstaller and IBrowserExtensionInstaller parts.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.ServiceHost.Deploy
{
    /// <summary>State change reported by an extension installer.</summary>
    public class ServiceDeploymentStateChangeEventArgs : EventArgs
    {
        public ServiceDeploymentStateChangeEventArgs(ExtensionDeploymentResult result, string errorMessage)
        {
            Result = result;
            ErrorMessage = errorMessage;
        }

        public ExtensionDeploymentResult Result { get; }

        public string ErrorMessage { get; }
    }

    /// <summary>Runs the install packages of one deployment after another, one deployment at a time.</summary>
    [Export(typeof(ISynchronizedInstaller))]
    public class SynchronizedInstaller : ISynchronizedInstaller
    {
        private readonly IApplicationInstallerFactory installerFactory;
        private readonly object queueLock = new object();
        /// <summary>
        /// Packages waiting in arrival order; queueLock guards both the queue and current.
        /// </summary>
        private readonly List<InstallPackage> queue = new List<InstallPackage>();
        /// <summary>
        /// The package being installed, or null when idle.
        /// </summary>
        private InstallPackage current;

        [ImportingConstructor]
        public SynchronizedInstaller(IApplicationInstallerFactory installerFactory)
        {
            this.installerFactory = installerFactory;
        }

        public event EventHandler<SynchronizedInstallerStartedEventArgs> InstallationStarted;
        public event EventHandler<SynchronizedInstallerProgressChangedEventArgs> ProgressChanged;
        public event EventHandler<SynchronizedInstallerCompletedEventArgs> InstallationCompleted;

        public bool IsBusy
        {
            // Busy while a package runs or still waits.
            get { lock (queueLock) return current != null || queue.Count > 0; }
        }

        public void Install(List<InstallPackage> packageItems)
        {
            if (packageItems == null || packageItems.Count == 0)
            {
                // A null or empty list is rejected instead of being queued.
                throw new ArgumentException("No items in packageItem list.", nameof(packageItems));
            }

            lock (queueLock)
            {
                queue.AddRange(packageItems);
                if (current != null)
                {
                    // An install is already running, so the new packages wait; the running chain
                    // picks them up when it finishes.
                    return;
                }
            }

            // Called outside the lock.
            InstallNext();
        }

        public int Cancel(string serviceIdentifier)
        {
            lock (queueLock)
            {
                // Only waiting packages are removed; the one installing continues. Returns how
                // many were dropped.
                return queue.RemoveAll(p => p.ServiceIdentifier == serviceIdentifier);
            }
        }

        private void InstallNext()
        {
            InstallPackage package;
            lock (queueLock)
            {
                // Cleared first, so an empty queue leaves the installer idle.
                current = null;
                if (queue.Count == 0)
                {
                    return;
                }

                package = current = queue[0];
                queue.RemoveAt(0);
            }

            // Each package gets a fresh installer on a pool thread. Its finished event starts the
            // next package, so installs form a chain that ends when the queue is empty.
            ThreadPool.QueueUserWorkItem(state =>
            {
                var installer = installerFactory.Create();
                // Handlers are attached before Install, so no early event is missed.
                installer.InstallationProgressChanged += (sender, args) =>
                    ProgressChanged.SafeInvoke(this, new SynchronizedInstallerProgressChangedEventArgs(package, args.CurrentInstallationProgressValue));
                installer.InstallationFinished += (sender, args) =>
                {
                    // The installer's result maps to DeploymentResult by its numeric value.
                    InstallationCompleted.SafeInvoke(this, new SynchronizedInstallerCompletedEventArgs(package, args.ExitErrorCode, (DeploymentResult)(int)args.Result, args.InstallationSucceeded));
                    InstallNext();
                };
                InstallationStarted.SafeInvoke(this, new SynchronizedInstallerStartedEventArgs(package));
                installer.Install(package);
            });
        }
    }

    /// <summary>Deploys browser extensions: hands each extension entry of the deploy message to the installer of its type.</summary>
    [Export(typeof(IExtensionInstallProxy))]
    public class ExtensionInstallProxy : IExtensionInstallProxy
    {
        private readonly List<IBrowserExtensionInstaller> installers;
        /// <summary>
        /// Identifiers of services now being deployed; the set is also the lock object.
        /// </summary>
        private readonly HashSet<string> deploying = new HashSet<string>();

        [ImportingConstructor]
        public ExtensionInstallProxy([ImportMany] IEnumerable<IBrowserExtensionInstaller> installers)
        {
            this.installers = installers.ToList();
        }

        public event EventHandler<InstallProxyDownloadStartedEventArgs> DownloadStarted;
        public event EventHandler<InstallProxyDownloadProgressChangedEventArgs> DownloadProgressChanged;
        public event EventHandler<InstallProxyDownloadCompletedEventArgs> DownloadCompleted;
        public event EventHandler<InstallProxyInstallStartedEventArgs> InstallationStarted;
        public event EventHandler<InstallProxyInstallProgressChangedEventArgs> InstallProgressChanged;
        public event EventHandler<InstallProxyInstallCompletedEventArgs> InstallationCompleted;

        public bool IsBusy
        {
            get { lock (deploying) return deploying.Count > 0; }
        }

        public bool IsServiceAlreadyDeploying(ServiceDeployMessage deployMessage)
        {
            lock (deploying) return deploying.Contains(deployMessage.ServiceIdentifier);
        }

        public void Cancel(string serviceIdentifier)
        {
            // Side-loading is a single registry or file write: there is nothing running to cancel.
        }

        public void Deploy(ServiceDeployMessage deployMessage)
        {
            // Deploy runs synchronously on the caller's thread, and the identifier is marked busy
            // until the finally block below.
            lock (deploying) deploying.Add(deployMessage.ServiceIdentifier);
            // When no installer matches the data's types, these defaults report a failure with
            // this message.
            var result = DeploymentResult.SetupFailed;
            string errorMessage = "No installer for the extension type";
            try
            {
                InstallationStarted.SafeInvoke(this, new InstallProxyInstallStartedEventArgs(deployMessage));
                // Only installers whose ExtensionType appears in the data run, and each gets the
                // ids of entries of its own type that carry an "id" key.
                foreach (var installer in installers.Where(i => deployMessage.Data.Any(d => d.Type == i.ExtensionType)))
                {
                    var ids = deployMessage.Data.Where(d => d.Type == installer.ExtensionType && d.Value != null && d.Value.ContainsKey("id"))
                        .Select(d => d.Value["id"]).ToList();
                    EventHandler<ServiceDeploymentStateChangeEventArgs> handler = (sender, args) =>
                    {
                        // Each report overwrites the shared result, so the last one wins: one
                        // installer side-loads, the next fails, and the deployment counts as
                        // failed.
                        result = args.Result == ExtensionDeploymentResult.SideLoaded ? DeploymentResult.SideLoaded
                            : args.Result == ExtensionDeploymentResult.ExtensionAlreadySideloaded ? DeploymentResult.AlreadySideLoaded
                            : DeploymentResult.SetupFailed;
                        errorMessage = args.ErrorMessage;
                    };
                    installer.ServiceDeploymentStateChanged += handler;
                    try
                    {
                        installer.Deploy(deployMessage, ids);
                    }
                    finally
                    {
                        // Detached even if Deploy throws; such an exception passes on after the
                        // finally blocks, and InstallationCompleted is then not raised.
                        installer.ServiceDeploymentStateChanged -= handler;
                    }
                }
            }
            finally
            {
                lock (deploying) deploying.Remove(deployMessage.ServiceIdentifier);
            }

            // Any outcome except SetupFailed counts as success, and the error text is sent only on
            // failure.
            var succeeded = result != DeploymentResult.SetupFailed;
            InstallationCompleted.SafeInvoke(this, new InstallProxyInstallCompletedEventArgs(deployMessage, null, 0, result, succeeded, succeeded ? null : errorMessage));
        }
    }
}

namespace Dalrotia.OE.ServiceHost.Deploy
{
    using ServiceStack.Text;

    /// <summary>Keeps the pending deploy messages (one per service) in the settings file, so they outlive a restart.</summary>
    [Export(typeof(IServiceDeployMessageStorage))]
    public class ServiceDeployMessageStorage : IServiceDeployMessageStorage
    {
        /// <summary>
        /// Settings key holding the whole list as one JSON string.
        /// </summary>
        private const string PropertyName = "PendingServiceDeployMessages";
        private readonly object storageLock = new object();
        private readonly IDataStorage dataStorage;

        [ImportingConstructor]
        public ServiceDeployMessageStorage(IDataStorage dataStorage)
        {
            this.dataStorage = dataStorage;
        }

        public List<ServiceDeployMessage> Get()
        {
            lock (storageLock)
                return JsonSerializer.DeserializeFromString<List<ServiceDeployMessage>>(dataStorage.GetApplicationProperty(PropertyName)) ?? new List<ServiceDeployMessage>();
        }

        public void Remove(string serviceIdentifier) => Change(list => list.RemoveAll(m => m.ServiceIdentifier == serviceIdentifier));

        public void Add(ServiceDeployMessage deployMessage) => Change(list =>
        {
            // Replacing any message with the same identifier keeps one per service; the new
            // message goes last.
            list.RemoveAll(m => m.ServiceIdentifier == deployMessage.ServiceIdentifier);
            list.Add(deployMessage);
        });

        private void Change(Action<List<ServiceDeployMessage>> change)
        {
            // Read, change and write happen under one lock, so concurrent changes can't drop each
            // other. Get takes the same lock again, which Monitor allows on the same thread, and
            // every change rewrites the whole list.
            lock (storageLock)
            {
                var list = Get();
                change(list);
                dataStorage.SetApplicationProperty(PropertyName, JsonSerializer.SerializeToString(list));
            }
        }
    }
}
