/*
 * Tells the deployment to skip the "avirast" package when the detector reports it was already
 * installed successfully during migration, and logs that decision at debug level.
 */
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageDetectors;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageFilters;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Migration.Avirast.PackageInfoCreators
{
    /// <summary>
    /// The export is added alongside other IPackageFilter registrations rather than replacing them.
    /// </summary>
    [ExportEx(typeof(IPackageFilter), IfAlreadyExported.AppendNotKeyed)]
    internal sealed class AvirastPackageFilter : IPackageFilter
    {
        private readonly ILogger _logger = LoggerFactory.GetLogger<AvirastPackageFilter>();
        private readonly IAvirastDetector _avirastDetector;

        public AvirastPackageFilter(IAvirastDetector avirastDetector)
        {
            _avirastDetector = avirastDetector;
        }

        public string PackageId => "avirast";

        public bool ShouldSkip(PackageInfo packageInfo)
        {
            // The decision ignores packageInfo and rests only on the detector, so every call gives
            // the same answer while the detector's state is unchanged.
            var shouldSkip = _avirastDetector.WasSuccessfullyInstalledDuringMigration();
            if (shouldSkip)
            {
                _logger.Debug("Avirast already installed.");
            }

            return shouldSkip;
        }
    }
}
