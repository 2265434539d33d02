/*
 * Immutable detection settings naming a full registry key path, a value name and a regular
 * expression that the value's text must match.
 */
using System.Text.RegularExpressions;
using Dalrotia.Common.Guards;
using JetBrains.Annotations;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Configuration
{
    public class RegistryInfo : DetectionInfo
    {
        public RegistryInfo([NotNull] string fullKey, [NotNull] string valueName, [NotNull] Regex matchCondition)
        {
            // Key and value name go through Guard.NotNullOrEmpty, while the regex only goes
            // through Guard.NotNull, since an empty pattern is a valid Regex.
            FullKey = Guard.NotNullOrEmpty(fullKey, nameof(fullKey));
            ValueName = Guard.NotNullOrEmpty(valueName, nameof(valueName));
            MatchCondition = Guard.NotNull(matchCondition, nameof(matchCondition));
        }

        public string FullKey { get; }
        public string ValueName { get; }
        public Regex MatchCondition { get; }
    }
}
