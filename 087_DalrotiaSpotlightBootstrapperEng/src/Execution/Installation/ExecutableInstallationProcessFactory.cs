/*
 * Starts an executable installer by passing its path and arguments straight to the shared process
 * factory, without rewriting them.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using DryIoc.Attributes;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation
{
    /// <summary>
    /// Registered under the key "Exe", so callers resolving by key get this factory, with a new
    /// instance per resolution.
    /// </summary>
    [Reuse(ReuseType.Transient)]
    [Export(typeof(IInstallationProcessFactory), "Exe")]
    public class ExecutableInstallationProcessFactory : IInstallationProcessFactory
    {
        private readonly IProcessFactory _processFactory;

        public ExecutableInstallationProcessFactory(IProcessFactory processFactory)
        {
            _processFactory = processFactory;
        }

        public IProcess Create(string path, string arguments)
        {
            return _processFactory.Create(path, arguments, true);
        }
    }
}
