/*
 * Common contract for turning an installer path and arguments into a process.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation
{
    public interface IInstallationProcessFactory
    {
        IProcess Create(string path, string arguments);
    }
}
