/*
 * Runs the Windows Installer executable from the system directory through the shared
 * executable-process base.
 */
using System.IO;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation
{
    public class MsiExecutableProcess : ExecutableProcess
    {
        public MsiExecutableProcess(IProcessFactory processFactory, IClock clock) : base(processFactory, clock)
        {
        }

        protected override string BuildPath(string path)
        {
            // The path argument is ignored, so every call returns this same location.
            return Path.Combine(System.Environment.SystemDirectory, "msiexec.exe");
        }
    }
}
