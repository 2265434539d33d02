/*
 * Fans each tracking call out to every tracker given at construction. The calls start together and
 * run concurrently, and each method completes when all their tasks finish. With no trackers, it
 * completes at once. If any tracker fails, awaiting WhenAll rethrows the failure after all
 * trackers have finished.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Dalrotia.Connect.Installer.Deployment
{
    public class CompositeDeploymentTracker : IDeploymentTracker
    {
        private IEnumerable<IDeploymentTracker> deploymentTrackers;

        public CompositeDeploymentTracker(params IDeploymentTracker[] trackers)
        {
            deploymentTrackers = trackers;
        }

        public async Task TrackDeployEndedAsync(AppPrototype appPrototype, ProductDeploymentState currentState, bool sendAsync, int progress, ErrorInfo errorInfo, bool wasInstalled)
        {
            await Task.WhenAll(deploymentTrackers.Select(tracker => tracker.TrackDeployEndedAsync(appPrototype, currentState, sendAsync, progress, errorInfo, wasInstalled)).ToArray());
        }

        public async Task TrackDeployEndedAsync(AppPrototype appPrototype, ProductDeploymentState currentState, bool sendAsync, int progress, bool wasInstalled)
        {
            // The overload without an error forwards null error info.
            await TrackDeployEndedAsync(appPrototype, currentState, sendAsync, progress, null, wasInstalled);
        }

        public async Task TrackDeployStartedAsync(AppPrototype appPrototype)
        {
            await Task.WhenAll(deploymentTrackers.Select(tracker => tracker.TrackDeployStartedAsync(appPrototype)).ToArray());
        }
    }
}
