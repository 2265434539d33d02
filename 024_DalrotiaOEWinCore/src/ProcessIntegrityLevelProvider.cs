/*
 * Wraps the static ProcessUtils integrity-level lookup behind an exported MEF interface, so it can
 * be imported and substituted.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;

namespace Dalrotia.OE.WinCore
{
    [Export(typeof(IProcessIntegrityLevelProvider))]
    public class ProcessIntegrityLevelProvider : IProcessIntegrityLevelProvider
    {
        public IntegrityLevel GetProcessIntegrityLevel(Process process)
        {
            return ProcessUtils.GetProcessIntegrityLevel(process);
        }
    }
}
