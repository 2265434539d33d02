/*
 * Detects a package by reading a registry value and testing its text against a regular expression.
 * The key, value name and regex are copied from RegistryInfo at construction. Each Detect call
 * reads the registry again and logs the outcome.
 */
using System.Text.RegularExpressions;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using JetBrains.Annotations;
using Microsoft.Win32;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Detection
{
    public class RegistryPackageDetector : IPackageDetector
    {
        private readonly ILogger _logger;

        [NotNull]
        public string FullKey { get; }

        [NotNull]
        public string ValueName { get; }

        [NotNull]
        public Regex ValueMatchCondition { get; }

        public RegistryPackageDetector([NotNull] RegistryInfo info, [NotNull] ILogger<RegistryPackageDetector> logger)
        {
            Dalrotia.Common.Guards.Guard.NotNull(info, nameof(info));
            _logger = logger;
            FullKey = info.FullKey;
            ValueName = info.ValueName;
            ValueMatchCondition = info.MatchCondition;
        }

        public PackageState Detect()
        {
            _logger.Info($"Detecting registry entry '{FullKey}' and '{ValueName}' with condition '{ValueMatchCondition}'");

            // Registry.GetValue returns null both when the key is missing and, with null as the
            // default, when the value name is missing. The key path must begin with a valid root
            // name such as HKEY_LOCAL_MACHINE.
            var value = Registry.GetValue(FullKey, ValueName, null);

            // Both missing cases lead here and count as not installed.
            if (value == null)
            {
                _logger.Info($"Registry entry '{FullKey}' and '{ValueName}' was not found");
                return PackageState.NotInstalled();
            }

            // Values that are not strings, such as DWORDs, are matched through their ToString
            // text. A match yields an installed state with no uninstall string.
            var packageState = ValueMatchCondition.IsMatch(value.ToString())
                ? PackageState.Installed()
                : PackageState.NotInstalled();

            _logger.Info($"Condition for registry entry '{FullKey}' and '{ValueName}' is detected as {packageState}");
            return packageState;
        }
    }
}
