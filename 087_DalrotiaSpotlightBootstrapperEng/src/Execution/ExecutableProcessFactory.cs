/*
 * Picks the process wrapper that will run an installer or uninstaller, based on the installer type
 * carried in the install or uninstall info. Every wrapper receives the same injected process
 * factory, and MSI wrappers also receive the environment. The class holds no other state, so one
 * instance can keep creating wrappers. The export attribute registers it as
 * IExecutableProcessFactory.
 */
using System;
using DryIocAttributes;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution
{
    [ExportEx(typeof(IExecutableProcessFactory))]
    public class ExecutableProcessFactory : IExecutableProcessFactory
    {
        private readonly IProcessFactory _processFactory;
        private readonly IEnvironment _environment;

        public ExecutableProcessFactory(IProcessFactory processFactory, IEnvironment environment)
        {
            this._processFactory = processFactory;
            this._environment = environment;
        }

        /// <summary>
        /// Each known installer type maps to one wrapper. For a self-extracting WinRar package, the
        /// unpacked executable name from the install info is passed to the wrapper.
        /// </summary>
        public IExecutableProcess Create(InstallInfo installInfo)
        {
            switch (installInfo.InstallerType)
            {
                case InstallerType.Msi:
                    return new MsiExecutableProcess(MsiProcessOperation.Install, this._processFactory, this._environment);
                case InstallerType.Exe:
                    return new ExecutableProcess(this._processFactory);
                case InstallerType.SelfExtractingWinRar:
                    return new WinRarExecutableProcess(this._processFactory, installInfo.UnpackedExecutableName, 2000);
                default:
                    // Any InstallerType value without a case here throws ArgumentException naming
                    // that value, so a new installer type needs its own case.
                    throw new ArgumentException($"Unknown {nameof(InstallerType)} : {installInfo.InstallerType}");
            }
        }

        public IExecutableProcess Create(UninstallInfo uninstallInfo)
        {
            // Uninstall treats only MSI specially. Every other type, SelfExtractingWinRar
            // included, gets a plain ExecutableProcess with no unpacked executable name.
            if (uninstallInfo.InstallerType != InstallerType.Msi )
            {
                return new ExecutableProcess(this._processFactory);
            }
            return new MsiExecutableProcess(MsiProcessOperation.Uninstall, this._processFactory, this._environment);
        }

        /// <summary>
        /// Callers without install or uninstall info always get a plain ExecutableProcess.
        /// </summary>
        public IExecutableProcess Create()
        {
            return new ExecutableProcess(this._processFactory);
        }
    }
}
