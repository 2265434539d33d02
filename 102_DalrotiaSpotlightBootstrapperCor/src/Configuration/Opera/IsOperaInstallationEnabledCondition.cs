/*
 * Condition that passes only in automatic installation mode, which OperaInstallationInfo reports
 * when the setup's bundle id is on its Opera list.
 */
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Opera
{
    [ExportEx(typeof(IOperaInstallationCondition))]
    public class IsOperaInstallationEnabledCondition : IOperaInstallationCondition
    {
        private readonly IOperaInstallationInfo _info;

        public IsOperaInstallationEnabledCondition(IOperaInstallationInfo info)
        {
            _info = info;
        }

        public bool IsMet()
        {
            return _info.Mode == OperaMode.AutomaticInstallation;
        }
    }
}
