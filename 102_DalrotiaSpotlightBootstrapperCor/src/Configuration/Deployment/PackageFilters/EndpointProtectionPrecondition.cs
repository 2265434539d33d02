/*
 * Decides whether the Endpoint Protection SDK route applies. AntivirusPackageFilter and
 * EndpointProtectionSdkPackageFilter both read it to choose between their two packages.
 */
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.Legacy;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using DryIoc;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageFilters
{
    [ExportEx(typeof(IEndpointProtectionPrecondition))]
    public class EndpointProtectionPrecondition : IEndpointProtectionPrecondition
    {
        private readonly ISha2AvailabilityProvider _sha2AvailabilityProvider;
        private readonly IProgramOptions _programOptions;
        private readonly ILegacyAVDetector _legacyAvDetector;

        public EndpointProtectionPrecondition(
            ISha2AvailabilityProvider sha2AvailabilityProvider,
            IProgramOptions programOptions,
            ILegacyAVDetector legacyAvDetector)
        {
            _sha2AvailabilityProvider = sha2AvailabilityProvider;
            _programOptions = programOptions;
            _legacyAvDetector = legacyAvDetector;
        }

        /// <summary>
        /// Re-evaluated on every read and short-circuited left to right. The legacy registry scan
        /// therefore runs only when SHA-2 is available and the mode is Spotlight. For example,
        /// missing SHA-2 gives false without touching the other two checks.
        /// </summary>
        public bool IsMet =>
            _sha2AvailabilityProvider.IsAvailable()
            && _programOptions.AvMode == AvMode.Spotlight
            && !_legacyAvDetector.IsInstalled();
    }
}
