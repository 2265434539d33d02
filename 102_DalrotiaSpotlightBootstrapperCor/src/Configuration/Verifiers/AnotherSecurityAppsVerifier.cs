/*
 * Checks whether any listed security app is already installed by running a package detector for
 * each entry in order, stopping at the first hit and recording its name for readers of
 * IAnotherSecurityAppsVerifier.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Detection;
using Dalrotia.Spotlight.Bootstrapper.Engine.Verification;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using DryIocAttributes;
using System.Collections.Generic;
using System.Linq;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Verifiers
{
    [ExportEx(typeof(IVerifier), IfAlreadyExported.AppendNotKeyed)]
    [ExportEx(typeof(IAnotherSecurityAppsVerifier), IfAlreadyExported.AppendNotKeyed)]
    public class AnotherSecurityAppsVerifier : IVerifier, IAnotherSecurityAppsVerifier
    {
        private readonly ILogger _logger;
        private readonly IPackageDetectorFactory _packageDetectorFactory;

        public AnotherSecurityAppsVerifier(IPackageDetectorFactory packageDetectorFactory,
            ILogger<AnotherSecurityAppsVerifier> logger)
        {
            _logger = logger;
            _packageDetectorFactory = packageDetectorFactory;
        }

        /// <summary>
        /// Set only when a detection succeeds; a later Verify returning Success does not reset it,
        /// and it stays empty until some app is found.
        /// </summary>
        public string FirstDetectedSecurityAppName { get; private set; } = string.Empty;

        public bool Supports(IVerificationInfo value) => value is AnotherSecurityAppVerificationInfo;

        public VerificationResult Verify(IVerificationInfo value, IEnumerable<PackageInfo> packageInfos)
        {
            // Unchecked cast: callers must pass only values for which Supports returned true, or
            // an InvalidCastException is thrown.
            var verificationInfo = (AnotherSecurityAppVerificationInfo)value;
            // An empty list leaves nothing to check, so verification passes.
            if (!verificationInfo.SecurityAppDetectionInfos.Any())
            {
                _logger.Info("Detecting of any installed security app is not needed, return success");
                return VerificationResult.Success;
            }

            foreach (var securityAppDetectionInfo in verificationInfo.SecurityAppDetectionInfos)
            {
                _logger.Info("Detecting security app: " + securityAppDetectionInfo.SecurityAppName);
                // A new detector is built for each entry from its detection rule; list order
                // decides which app is reported when several are installed.
                var detectedPackageInfo = _packageDetectorFactory.Create(securityAppDetectionInfo.DetectionInfo).Detect();
                if (detectedPackageInfo.IsInstalled)
                {
                    FirstDetectedSecurityAppName = securityAppDetectionInfo.SecurityAppName;
                    return VerificationResult.AnotherSecurityAppExists;
                }
                    
            }
            
            return VerificationResult.Success;
        }
    }
}
