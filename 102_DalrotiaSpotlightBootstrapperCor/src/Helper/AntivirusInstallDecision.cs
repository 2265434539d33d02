/*
 * Decides whether the bootstrapper may install antivirus and whether it must, by combining a
 * behavior value stored in the bootstrapper registry with the bundle type and three installation
 * detectors. Set writes the behavior under one registry value name, and every read of IsAllowed
 * parses it back from that same name, so a Set takes effect on the next IsAllowed check. IsAllowed
 * and IsRequired query the detectors again on each access; nothing is cached here.
 */
using System;
using System.Linq;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.Legacy;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageDetectors;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    [ExportEx(typeof(IAntivirusInstallDecision))]
    internal class AntivirusInstallDecision : IAntivirusInstallDecision
    {
        /// <summary>
        /// Registry value name shared by Set and GetAntivirusInstallBehavior; changing it on one
        /// side alone would leave stored choices unread.
        /// </summary>
        private const string InstallAntivirusValueName = "InstallAntivirus";
        private readonly IBootstrapperRegistry _registry;
        private readonly ILegacyAVDetector _legacyAvDetector;
        private readonly IEndpointProtectionSdkDetector _endpointProtectionSdkDetector;
        private readonly IBundleDetails _bundleDetails;
        private readonly IThirdPartyAntivirusDetector _thirdPartyAntivirusDetector;
        private readonly ILogger _logger;

        public AntivirusInstallDecision(
            IBootstrapperRegistry registry,
            ILegacyAVDetector legacyAvDetector,
            IEndpointProtectionSdkDetector endpointProtectionSdkDetector,
            IBundleDetails bundleDetails,
            IThirdPartyAntivirusDetector thirdPartyAntivirusDetector,
            ILogger<AntivirusInstallDecision> logger)
        {
            _registry = registry;
            _legacyAvDetector = legacyAvDetector;
            _endpointProtectionSdkDetector = endpointProtectionSdkDetector;
            _bundleDetails = bundleDetails;
            _thirdPartyAntivirusDetector = thirdPartyAntivirusDetector;
            _logger = logger;
        }

        public bool IsAllowed => IsAntivirusInstallationAllowed();
        /// <summary>
        /// True only for a non-default bundle with neither legacy antivirus nor the endpoint
        /// protection SDK present; for example, a Vpn bundle with nothing installed gives true,
        /// while the same bundle with the SDK present gives false.
        /// </summary>
        public bool IsRequired => IsNoAvBundle && !_legacyAvDetector.IsInstalled() && !_endpointProtectionSdkDetector.IsInstalled();

        /// <summary>
        /// Any bundle type other than Default counts as a bundle without antivirus, so
        /// SoftwareUpdater, Vpn and Speedup all qualify.
        /// </summary>
        private bool IsNoAvBundle => _bundleDetails.BundleType != BundleType.Default;

        /// <summary>
        /// Stores the enum name, for example "Skip", which GetAntivirusInstallBehavior later
        /// matches without regard to case.
        /// </summary>
        public void Set(AntivirusInstallBehavior installBehavior)
        {
            _registry.Write(InstallAntivirusValueName, installBehavior.ToString());
        }

        /// <summary>
        /// Order matters: Install or existing protection allows first, then Skip or a no-AV bundle
        /// denies, and only Auto allows, and only when no third-party antivirus is found.
        /// </summary>
        private bool IsAntivirusInstallationAllowed()
        {
            var installBehavior = GetAntivirusInstallBehavior();
            // Trace: with Skip stored and legacy antivirus present, this returns true, because
            // existing protection is tested before Skip.
            if (installBehavior == AntivirusInstallBehavior.Install || IsAntivirusProtectionAlreadyInstalled())
            {
                return true;
            }

            if (installBehavior == AntivirusInstallBehavior.Skip || IsNoAvBundle)
            {
                return false;
            }

            // Reached only when the behavior is neither Install nor Skip and no protection exists;
            // Auto with a third-party product present still returns false.
            return installBehavior == AntivirusInstallBehavior.Auto && !_thirdPartyAntivirusDetector.IsInstalled();
        }

        private AntivirusInstallBehavior GetAntivirusInstallBehavior()
        {
            var installBehavior = _registry.Read(InstallAntivirusValueName, ProgramOptionsDefaults.AntivirusInstallBehavior.ToString());
            try
            {
                // Matches by name only and ignores case, so "install" yields Install; Single
                // throws when no name matches, and the catch turns that into the default.
                return Enum
                    .GetValues(typeof(AntivirusInstallBehavior))
                    .Cast<AntivirusInstallBehavior>()
                    .Single(behavior => behavior.ToString().Equals(installBehavior, StringComparison.OrdinalIgnoreCase));
            }
            catch
            {
                _logger.Warn($"Failed to parse {nameof(AntivirusInstallBehavior)}: {installBehavior}");
                return ProgramOptionsDefaults.AntivirusInstallBehavior;
            }
        }

        private bool IsAntivirusProtectionAlreadyInstalled()
        {
            return _legacyAvDetector.IsInstalled() || _endpointProtectionSdkDetector.IsInstalled();
        }
    }
}
