/*
 * Condition that passes only when no Opera Software registry key exists in either hive or view, so
 * an Opera already present blocks the package.
 */
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Opera
{
    [ExportEx(typeof(IOperaInstallationCondition))]
    public class WasOperaInstalledBeforeCondition : IOperaInstallationCondition
    {
        private readonly IOperaInstallationDetector _detector;

        public WasOperaInstalledBeforeCondition(IOperaInstallationDetector detector)
        {
            _detector = detector;
        }

        public bool IsMet()
        {
            return !_detector.OperaRegistryKeysExist;
        }
    }
}
