/*
 * Runs a browser extension install through a list of per-browser deployers and reports its state
 * as events and to a deployment tracker. Start reports the start and raises Started. If the
 * product is already present, it marks it Skipped and stops at once; otherwise it queues the
 * install on a thread pool thread. That thread raises Installing, runs each deployer in turn,
 * raises progress after each one, settles a final state, and calls Stop, which raises the last
 * event at 100 and reports the end. State and progress are written by both threads, and events
 * after Start fire on the pool thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Dalrotia.Connect.Installer.Deployment.App;
using Dalrotia.Connect.Installer.Extensions;

namespace Dalrotia.Connect.Installer.Deployment.Extension
{
    public class BrowserExtensionDeployment : IProductDeployment, IDisposable
    {
        private readonly IDeploymentTracker deploymentTracker;
        private readonly List<IExtensionDeployer> extensionDeployer;
        private readonly IBrowserExtensionInfo browserExtensionInfo;

        public BrowserExtensionDeployment(
            IBrowserExtensionInfo browserExtensionInfo,
            IDeploymentTracker deploymentTracker,
            List<IExtensionDeployer> extensionDeployer)
        {
            this.extensionDeployer = extensionDeployer;
            this.deploymentTracker = deploymentTracker;
            this.browserExtensionInfo = browserExtensionInfo;
        }

        /// <inheritdoc />
        public int CurrentProgress { get; private set; }

        /// <inheritdoc />
        public ProductDeploymentState CurrentState { get; private set; }

        /// <inheritdoc />
        public ErrorInfo LastDeploymentError { get; private set; }

        /// <inheritdoc />
        public IProductInfo ProductInfo => browserExtensionInfo;

        /// <inheritdoc />
        public event EventHandler<ProductDeploymentProgressEventArgs> DeploymentStateChanged;

        /// <inheritdoc />
        public void Start()
        {
            LogDeploymentStart();
            // The returned task is not awaited, so Start continues while the tracker call runs.
            deploymentTracker.TrackDeployStartedAsync(ProductInfo.Prototype);

            CurrentState = ProductDeploymentState.Started;
            DeploymentStateChanged?.Invoke(
                this,
                new ProductDeploymentProgressEventArgs(ProductInfo, CurrentState, 0));

            // When this is true, Stop runs on the calling thread and no deployer runs.
            if (ProductInfo.IsInstalled())
            {
                CurrentState = ProductDeploymentState.Skipped;
                Stop();
                return;
            }

            DeployExtensionAsync();
        }

        private void DeployExtensionAsync()
        {
            ThreadPool.QueueUserWorkItem(o =>
            {
                try
                {
                    CurrentState = ProductDeploymentState.Installing;
                    DeploymentStateChanged?.Invoke(
                        this,
                        new ProductDeploymentProgressEventArgs(ProductInfo, CurrentState, 0));

                    // Integer division splits 100 evenly by the deployer count. Two deployers give
                    // 50 each, but three give 33 each, so progress ends at 99 before Stop reports
                    // 100.
                    int progressPerDeployment = 100 / extensionDeployer.Count;
                    extensionDeployer.ForEach(deployer =>
                    {
                        try
                        {
                            deployer.Deploy(browserExtensionInfo);
                            CurrentProgress += progressPerDeployment;
                        }
                        catch (InstallationException e)
                        {
                            // Catching here lets the remaining deployers still run after one
                            // fails. The state it sets carries over to later deployers, since a
                            // later success does not reset it.
                            HandleAuthorizationFailed(e);
                        }

                        DeploymentStateChanged?.Invoke(
                            this,
                            new ProductDeploymentProgressEventArgs(ProductInfo, CurrentState, CurrentProgress));
                    });

                    // This sets Finished only when no deployer set InstallationFailed or NotStarted
                    // above, so those states are kept.
                    if (CurrentState == ProductDeploymentState.Installing)
                    {
                        CurrentState = ProductDeploymentState.Finished;
                    }
                }
                catch (InstallationException e)
                {
                    Logger.Instance.Error($"Error installing browser extension : {e.Message}");

                    CurrentState = ProductDeploymentState.InstallationFailed;

                    LastDeploymentError = new ErrorInfo
                    {
                        Message = e.Message
                    };

                    DeploymentStateChanged?.Invoke(
                        this,
                        new ProductDeploymentProgressEventArgs(ProductInfo, CurrentState, 30));
                }

                Stop();
            });
        }

        /// <summary>
        /// Maps an install failure to a state. A cancelled request for elevated rights becomes
        /// NotStarted and is logged as a warning; any other error becomes InstallationFailed and is
        /// logged as an error.
        /// </summary>
        private void HandleAuthorizationFailed(InstallationException e)
        {
            if (e.InstallationError != InstallationError.RequestRightsCanceled)
            {
                LogDeployFailed(e.Message);
                CurrentState = ProductDeploymentState.InstallationFailed;
                return;
            }

            LogDeployCanceled("request elevated rights canceled");
            CurrentState = ProductDeploymentState.NotStarted;
        }

        /// <inheritdoc />
        public void Stop()
        {
            LogDeploymentFinished(LastDeploymentError);

            DeploymentStateChanged?.Invoke(
                this,
                new ProductDeploymentProgressEventArgs<ErrorInfo>(
                    ProductInfo, CurrentState, 100, LastDeploymentError));

            // The end is reported with wasInstalled true on both paths into Stop. The returned
            // task is not awaited, so Stop returns before the backend call completes.
            deploymentTracker.TrackDeployEndedAsync(
                ProductInfo.Prototype,
                CurrentState,
                false,
                CurrentProgress,
                LastDeploymentError,
                wasInstalled: true);
        }

        private void LogDeploymentStart()
        {
            Logger.Instance.Info($"Deploy {ProductInfo.Prototype}: start");
        }

        private void LogDeploymentFinished(ErrorInfo errorInfo)
        {
            string deploymentResult = errorInfo != null
                ? $"failed: {errorInfo.Message} code: {errorInfo.Code}"
                : "succeeded";

            Logger.Instance.Info($"Deploy {browserExtensionInfo.Prototype}: finished {deploymentResult}");
        }

        private void LogDeployFailed(string errorMessage)
        {
            Logger.Instance.Error($"Deploy {browserExtensionInfo.Prototype}: failed. Error: {errorMessage}");
        }

        private void LogDeployCanceled(string reason)
        {
            Logger.Instance.Warn($"Deploy {browserExtensionInfo.Prototype}: canceled. Reason: {reason}");
        }

        #region IDisposable Support

        /// <summary>
        /// Set by the first Dispose, so later calls do nothing and each deployer is disposed once.
        /// </summary>
        private bool disposed;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // Disposing the deployment disposes every deployer in the list it was given,
                    // so that list belongs to this object once passed in.
                    extensionDeployer.ForEach(deployer => deployer.SafeDispose());
                }

                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion
    }
}
