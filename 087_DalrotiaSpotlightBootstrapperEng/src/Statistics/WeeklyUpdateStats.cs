/*
 * Keeps fallback-updater counters and version strings under one machine-wide registry key.
 * IncrementAttempts raises the attempt count and records the old and new versions.
 * IncrementFailures raises the failure count and copies the stored new version into
 * AttemptedUpdateVersion, which GetAttemptedUpdateVersion reads back. A failure therefore records
 * whatever version the latest attempt stored.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Engine.Statistics
{
    using DryIocAttributes;
    using Dalrotia.Spotlight.Bootstrapper.Engine.WindowsRegistry;

    [ExportEx(typeof(IWeeklyUpdateStats))]
    public class WeeklyUpdateStats : IWeeklyUpdateStats
    {
        private const string UpdateRegistryKey = @"HKEY_LOCAL_MACHINE\Software\Dalrotia\Security\Update";
        private const string FallbackUpdaterAttempts = "FallbackUpdaterAttempts";
        private const string FallbackUpdaterFailures = "FallbackUpdaterFailures";
        private const string AttemptedUpdateVersion = "AttemptedUpdateVersion";
        private const string NewVersion = "NewVersion";
        private const string OldVersion = "OldVersion";

        private readonly IRegistry _registry;

        public WeeklyUpdateStats(IRegistry registry)
        {
            _registry = registry;
        }

        public string GetAttemptedUpdateVersion()
        {
            // An empty string comes back when no attempted version has been recorded.
            return _registry.Read(UpdateRegistryKey, AttemptedUpdateVersion, string.Empty);
        }

        public void IncrementAttempts(string oldVersion, string newVersion)
        {
            // A missing count reads as 0, so the first attempt writes 1.
            var attempts = _registry.Read(UpdateRegistryKey, FallbackUpdaterAttempts, 0);
            _registry.Write(UpdateRegistryKey, FallbackUpdaterAttempts, ++attempts);
            _registry.Write(UpdateRegistryKey, OldVersion, oldVersion);
            _registry.Write(UpdateRegistryKey, NewVersion, newVersion);
        }

        public void IncrementFailures()
        {
            var failures = _registry.Read(UpdateRegistryKey, FallbackUpdaterFailures, 0);
            _registry.Write(UpdateRegistryKey, FallbackUpdaterFailures, ++failures);

            // Copies the NewVersion written by IncrementAttempts; if no attempt was ever recorded,
            // an empty string is stored.
            var attemptedVersion = _registry.Read(UpdateRegistryKey, NewVersion, string.Empty);
            _registry.Write(UpdateRegistryKey, AttemptedUpdateVersion, attemptedVersion);
        }
    }
}
