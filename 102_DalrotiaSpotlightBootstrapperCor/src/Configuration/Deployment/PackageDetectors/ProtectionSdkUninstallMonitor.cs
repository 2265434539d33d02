/*
 * Waits for the Endpoint Protection SDK uninstall registry keys to disappear. It polls the
 * injected detector until the keys vanish or a deadline passes. Both the clock and the sleeping go
 * through the injected IClock and IThread. IsProtectionSdkInstalled is a single check with no
 * waiting.
 */
using System;
using System.Threading;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using DryIoc;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageDetectors
{
    /// <summary>
    /// Monitors Endpoint Protection SDK uninstallation process and waits for completion
    /// </summary>
    [ExportEx(typeof(IProtectionSdkUninstallMonitor))]
    public class ProtectionSdkUninstallMonitor : IProtectionSdkUninstallMonitor
    {
        private readonly IEndpointProtectionSdkDetector _detector;
        private readonly IClock _clock;
        private readonly IThread _thread;
        private readonly ILogger _logger = LoggerFactory.GetLogger<ProtectionSdkUninstallMonitor>();
        private static readonly TimeSpan DefaultTimeout = TimeSpan.FromMinutes(2);
        private static readonly TimeSpan DefaultCheckInterval = TimeSpan.FromSeconds(2);

        public ProtectionSdkUninstallMonitor(
            IEndpointProtectionSdkDetector detector,
            IClock clock,
            IThread thread)
        {
            _detector = detector;
            _clock = clock;
            _thread = thread;
        }

        public bool WaitForUninstallCompletion(TimeSpan timeout = default(TimeSpan))
        {
            // TimeSpan.Zero equals default(TimeSpan), so a zero timeout also gets the two-minute
            // default. A negative timeout puts the deadline before the start, so the loop never
            // runs and present keys lead to false.
            var waitTimeout = timeout == default(TimeSpan) ? DefaultTimeout : timeout;
            
            _logger.Info($"Starting to monitor Endpoint Protection SDK uninstallation with timeout {waitTimeout}");

            // Check if already uninstalled
            if (!_detector.IsRegistryKeyPresent())
            {
                _logger.Info("Endpoint Protection SDK is already uninstalled");
                return true;
            }

            _logger.Info("Endpoint Protection SDK uninstall keys still present, waiting for removal...");

            var startTime = _clock.UtcNow;
            var endTime = startTime.Add(waitTimeout);

            // With the defaults, checks run about every two seconds, roughly 60 within two
            // minutes. Each check comes before its sleep, so the last sleep can pass the deadline
            // and exit without a final check.
            while (_clock.UtcNow < endTime)
            {
                if (!_detector.IsRegistryKeyPresent())
                {
                    _logger.Info("Endpoint Protection SDK uninstall keys have been removed successfully");
                    return true;
                }

                _thread.Sleep(DefaultCheckInterval);
            }

            _logger.Warn($"Timeout waiting for Endpoint Protection SDK uninstall keys to be removed after {waitTimeout}");
            return false;
        }

        public bool IsProtectionSdkInstalled()
        {
            return _detector.IsRegistryKeyPresent();
        }
    }
}
