/*
 * Runs the apps of a bundle one after another. The constructor creates one IAppDeployment per
 * product and queues them, and Start begins the current or next one. Each app's state events are
 * recorded per prototype, used to compute overall progress and re-raised to the bundle's
 * listeners. When an app reports Finished or Skipped the next one starts, and after the last one a
 * single bundle-level event closes the run. A failed or cancelled app does not advance the queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dalrotia.Connect.Installer
{
    public class BundleDeployment : IBundleDeployment, IDisposable
    {
        /// <summary>
        /// Distinct states seen per app prototype, used for progress and the final Skipped check;
        /// every access locks the dictionary itself.
        /// </summary>
        private readonly Dictionary<AppPrototype, List<AppDeploymentState>> deploymentResults = new Dictionary<AppPrototype, List<AppDeploymentState>>();
        private readonly BundleInfo bundle;
        private readonly AppDeploymentQueue appDeploymentQueue;
        private readonly BundleDeploymentProgressCalculator deploymentProgressCalculator;
        private bool disposed;
        private readonly IAppDeploymentFactory appDeploymentFactory;

        public BundleDeployment(
            BundleInfo bundle,
            BundleDeploymentProgressCalculator deploymentProgressCalculator,
            IAppDeploymentFactory appDeploymentFactory)
        {
            this.appDeploymentFactory = appDeploymentFactory;
            this.bundle = bundle;
            this.appDeploymentQueue = new AppDeploymentQueue();
            this.deploymentProgressCalculator = deploymentProgressCalculator;

            AddBundleToTheQueue();
        }

        public event EventHandler<AppDeploymentProgressEventArgs> DeploymentStateChanged;

        public BundleInfo Bundle => this.bundle;

        public IAppDeployment CurrentAppDeployment => this.appDeploymentQueue.Current;

        private void AddBundleToTheQueue()
        {
            foreach (var productInfo in this.bundle.Products)
            {
                appDeploymentQueue.Enqueue(appDeploymentFactory.Create(productInfo));
            }
        }

        public void Start()
        {
            // Reusing Current lets Start after a failure retry the same app instead of moving on
            // to the next one.
            var deployment = this.appDeploymentQueue.Current ?? this.appDeploymentQueue.GetNext();
            this.StartDeployment(deployment);
        }

        private void DeployNextApp()
        {
            var deployment = this.appDeploymentQueue.GetNext();
            if (deployment != null)
            {
                StartDeployment(deployment);
            }
            else
            {
                this.FinishBundleDeployment();
            }
        }

        private void FinishBundleDeployment()
        {
            // Skipped only when every recorded app saw Skipped; for example, two Skipped apps and
            // one Finished app give Finished.
            var state = deploymentResults.All(m => m.Value.Contains(AppDeploymentState.Skipped))
                ? AppDeploymentState.Skipped
                : AppDeploymentState.Finished;
            // ProductInfo is null because this event describes the whole bundle rather than one
            // app.
            this.DeploymentStateChanged(this, new AppDeploymentProgressEventArgs(null, state, 100));
        }

        private void StartDeployment(IAppDeployment deployment)
        {
            lock (deploymentResults)
            {
                // Clears the app's earlier states, so a retried app's old failure or Skipped
                // entries do not affect progress or the final result.
                deploymentResults.Remove(deployment.ProductInfo.Prototype);
            }

            // Subscribes before Start, because Start can raise events synchronously, such as
            // Started, or Skipped followed by Stop.
            deployment.DeploymentStateChanged += this.OnDeploymentStateChanged;
            deployment.Start();
        }

        private void FinishDeployment(IAppDeployment deployment)
        {
            deployment.DeploymentStateChanged -= this.OnDeploymentStateChanged;
        }

        private void OnDeploymentStateChanged(object sender, AppDeploymentProgressEventArgs e)
        {
            var productType = e.ProductInfo.Prototype;

            lock (deploymentResults)
            {
                if (!deploymentResults.ContainsKey(productType))
                {
                    deploymentResults.Add(productType, new List<AppDeploymentState>());
                }
                // Each state is stored once per app, so repeated progress events do not grow the
                // list.
                if (!deploymentResults[productType].Contains(e.AppDeploymentState))
                {
                    deploymentResults[productType].Add(e.AppDeploymentState);
                }
            }

            // Finished, Skipped and None detach the handler, so nothing more from that app reaches
            // the bundle.
            if (e.AppDeploymentState == AppDeploymentState.Finished ||
                e.AppDeploymentState == AppDeploymentState.Skipped ||
                e.AppDeploymentState == AppDeploymentState.None)
            {
                var deployment = sender as IAppDeployment;
                if (deployment != null)
                {
                    FinishDeployment(deployment);
                }
            }

            // Finished and Skipped are consumed here and not forwarded; listeners only see the
            // bundle-level event after the last app. Other states get TotalProgress computed under
            // the lock, and the same args object is then re-raised.
            if (e.AppDeploymentState == AppDeploymentState.Finished ||
                e.AppDeploymentState == AppDeploymentState.Skipped)
            {
                DeployNextApp();
            }
            else
            {
                lock (deploymentResults)
                {
                    e.TotalProgress = deploymentProgressCalculator.GetProgress(e, deploymentResults);
                }
                this.DeploymentStateChanged?.Invoke(this, e);
            }
        }

        public void Stop()
        {
            var deployment = this.appDeploymentQueue.Current;

            // Before Start has picked a deployment there is nothing to stop.
            if (deployment == null) return;

            deployment.Stop();
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    this.appDeploymentQueue.Dispose();
                }

                this.disposed = true;
            }
        }

        #region IDisposable Support

        public void Dispose()
        {
            this.Dispose(true);
        }

        #endregion
    }
}
