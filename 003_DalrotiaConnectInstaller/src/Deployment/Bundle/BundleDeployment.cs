/*
 * Runs a bundle's products one after another. The constructor asks the factory for one deployment
 * per product and queues them, and Start runs the current or next one. Each product's state events
 * come back to OnDeploymentStateChanged, which records the distinct states seen per prototype,
 * recomputes total progress and forwards the event. When a product reports a finished state, its
 * handler is detached and the next queued deployment starts. Once the queue is empty, a final
 * event with progress 100 is raised. Stop affects only the current product.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.Connect.Installer.Extensions;
using Dalrotia.Connect.Installer.Telemetry;

namespace Dalrotia.Connect.Installer.Deployment.Bundle
{
    public class BundleDeployment : IBundleDeployment
    {
        private readonly BundleInfo bundle;
        private readonly ProductDeploymentQueue productDeploymentQueue;
        private readonly BundleDeploymentProgressCalculator deploymentProgressCalculator;
        /// <summary>
        /// Distinct states reported per prototype. Event handlers write it under a lock, and the
        /// progress calculator reads it.
        /// </summary>
        private readonly Dictionary<AppPrototype, List<ProductDeploymentState>> deploymentResults = new Dictionary<AppPrototype, List<ProductDeploymentState>>();
        private bool disposed;
        private readonly IProductDeploymentFactory appDeploymentFactory;

        public event EventHandler<ProductDeploymentProgressEventArgs> DeploymentStateChanged;

        public BundleDeployment(BundleInfo bundle, BundleDeploymentProgressCalculator deploymentProgressCalculator, IProductDeploymentFactory appDeploymentFactory)
        {
            this.appDeploymentFactory = appDeploymentFactory;
            this.bundle = bundle;
            productDeploymentQueue = new ProductDeploymentQueue();
            this.deploymentProgressCalculator = deploymentProgressCalculator;
            AddBundleToTheQueue();
        }

        public BundleInfo Bundle => bundle;

        public IProductDeployment CurrentProductDeployment => productDeploymentQueue.Current;

        private void AddBundleToTheQueue()
        {
            foreach (var product in bundle.Products)
            {
                productDeploymentQueue.Enqueue(appDeploymentFactory.Create(product));
            }
        }

        /// <summary>
        ///     Starts the installation
        /// </summary>
        public void Start()
        {
            Logger.Instance.Info($"Deploy bundle {bundle.BundleId} start");
            // Uses the queue's current item if there is one; otherwise it takes the first.
            var firstDeployment = productDeploymentQueue.Current ?? productDeploymentQueue.GetNext();
            StartDeployment(firstDeployment);
        }

        public IProductDeployment GetDeployment(AppPrototype prototype)
        {
            return productDeploymentQueue.Get(prototype);
        }

        private void DeployNextApp()
        {
            var nextDeployment = productDeploymentQueue.GetNext();
            if (nextDeployment != null)
            {
                StartDeployment(nextDeployment);
                return;
            }

            // GetNext returning null means no deployments remain.
            FinishBundleDeployment();
        }

        private void FinishBundleDeployment()
        {
            Logger.Instance.Info($"Deploy bundle {bundle.BundleId} finished");
            // Skipped is reported only if every product recorded Skipped among its states. All is
            // true on an empty dictionary, so a bundle with no recorded results also ends as
            // Skipped.
            var progress = deploymentResults.All(m => m.Value.Contains(ProductDeploymentState.Skipped))
                ? ProductDeploymentState.Skipped
                : ProductDeploymentState.Finished;
            // Null product info with progress 100 marks the whole bundle as done rather than one
            // product.
            DeploymentStateChanged?.Invoke(this, new ProductDeploymentProgressEventArgs(null, progress, 100));
        }

        private void StartDeployment(IProductDeployment productDeployment)
        {
            lock (deploymentResults)
            {
                // Drops states from an earlier run of the same prototype, so a restarted product's
                // progress is counted from zero.
                deploymentResults.Remove(productDeployment.ProductInfo.Prototype);
            }

            // Subscribes before Start so that events raised during Start reach the handler.
            productDeployment.DeploymentStateChanged += OnDeploymentStateChanged;
            productDeployment.Start();
        }

        private void FinishDeployment(IProductDeployment deployment)
        {
            deployment.DeploymentStateChanged -= OnDeploymentStateChanged;
        }

        private void OnDeploymentStateChanged(object sender, ProductDeploymentProgressEventArgs e)
        {
            var appPrototype = e.ProductInfo.Prototype;

            lock (deploymentResults)
            {
                if (!deploymentResults.ContainsKey(appPrototype))
                {
                    deploymentResults.Add(appPrototype, new List<ProductDeploymentState>());
                }
                if (!deploymentResults[appPrototype].Contains(e.AppDeploymentState))
                {
                    deploymentResults[appPrototype].Add(e.AppDeploymentState);
                }
            }

            var deploymentFinished = e.AppDeploymentState.IsFinished();
            // Switched detaches the handler too, but whether the next product starts depends only
            // on IsFinished below.
            if (deploymentFinished || e.AppDeploymentState == ProductDeploymentState.Switched)
            {
                if (sender is IProductDeployment appDeployment)
                {
                    FinishDeployment(appDeployment);
                }
            }

            if (deploymentFinished)
            {
                // Finished product events are not forwarded to subscribers; the bundle reports
                // only its own final event once the queue runs dry.
                DeployNextApp();
            }
            else
            {
                lock (deploymentResults)
                {
                    // Computed under the same lock so the results dictionary can't change while
                    // the calculator sums it.
                    e.TotalProgress = deploymentProgressCalculator.GetProgress(e, deploymentResults);
                }

                DeploymentStateChanged?.Invoke(this, e);
            }
        }

        public void Stop()
        {
            var currentApp = productDeploymentQueue.Current;
            currentApp?.Stop();
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls dispose the queue only once.
            if (!disposed)
            {
                if (disposing)
                {
                    productDeploymentQueue.Dispose();
                }

                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
