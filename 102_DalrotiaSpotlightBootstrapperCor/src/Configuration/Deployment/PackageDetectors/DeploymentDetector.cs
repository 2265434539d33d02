/*
 * Decides whether a deployment already exists by asking two injected detectors; a single positive
 * answer from either one is enough.
 */
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageDetectors
{
    [ExportEx(typeof(IDeploymentDetector))]
    internal class DeploymentDetector : IDeploymentDetector
    {
        private readonly ISpotlightDetector _spotlightDetector;
        private readonly IEndpointProtectionSdkDetector _endpointProtectionSdkDetector;

        public DeploymentDetector(
            ISpotlightDetector spotlightDetector,
            IEndpointProtectionSdkDetector endpointProtectionSdkDetector)
        {
            _spotlightDetector = spotlightDetector;
            _endpointProtectionSdkDetector = endpointProtectionSdkDetector;
        }

        /// <summary>
        /// The SDK detector is consulted only when Spotlight is not found, because ||
        /// short-circuits, so its registry and service checks are skipped on the common path.
        /// </summary>
        public bool IsAlreadyDeployed()
        {
            return _spotlightDetector.IsInstalled() || _endpointProtectionSdkDetector.IsInstalled();
        }
    }
}
