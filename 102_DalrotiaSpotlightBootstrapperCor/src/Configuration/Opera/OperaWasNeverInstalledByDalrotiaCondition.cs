/*
 * Condition that passes while the marker written after a successful Opera install is absent, so
 * once OperaPackageInfoCreator records success the package is no longer created.
 */
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Opera
{
    [ExportEx(typeof(IOperaInstallationCondition))]
    public class OperaWasNeverInstalledByDalrotiaCondition : IOperaInstallationCondition
    {
        private readonly IOperaInstallationDetector _operaDetector;

        public OperaWasNeverInstalledByDalrotiaCondition(IOperaInstallationDetector operaDetector)
        {
            _operaDetector = operaDetector;
        }

        public bool IsMet()
        {
            return !_operaDetector.WasInstalledByDalrotia;
        }
    }
}
