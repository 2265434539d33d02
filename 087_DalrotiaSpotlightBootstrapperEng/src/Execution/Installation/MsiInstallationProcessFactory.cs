/*
 * Starts an MSI package through the system's msiexec instead of running it directly, building a
 * silent install command line around the package path.
 */
using System;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using DryIoc.Attributes;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation
{
    [Reuse(ReuseType.Transient)]
    [Export(typeof(IInstallationProcessFactory), "Msi")]
    public class MsiInstallationProcessFactory : IInstallationProcessFactory
    {
        private readonly IProcessFactory _processFactory;

        public MsiInstallationProcessFactory(IProcessFactory processFactory)
        {
            _processFactory = processFactory;
        }

        public IProcess Create(string path, string arguments)
        {
            // For path C:\a.msi and arguments X=1 this yields /i "C:\a.msi" /qn X=1, and null or
            // empty arguments add no trailing space.
            var installArguments = "/i \"" + path + "\" /qn" + (!string.IsNullOrEmpty(arguments) ? " " + arguments : string.Empty);
            return _processFactory.Create(GetPathToMsiexec(), installArguments, true);
        }

        private string GetPathToMsiexec()
        {
            // Builds an absolute path under the Windows system directory, so msiexec is not looked
            // up through the search path.
            return System.IO.Path.Combine(Environment.SystemDirectory, "msiexec.exe");
        }
    }
}
