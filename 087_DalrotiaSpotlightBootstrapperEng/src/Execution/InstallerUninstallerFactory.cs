/*
 * Builds installers and uninstallers by wrapping an executable process from
 * IExecutableProcessFactory in a runner that applies the shared retry policy. One sealed class is
 * exported under both factory interfaces. Installs always use a plain Runner and hand errors to
 * the log error collector. Uninstalls use a plain Runner for MSI and a SecureRunner with event
 * tracking for other types. When the uninstall info carries its own retry policy, the uninstaller
 * is wrapped in a RetryingUninstaller.
 */
using DryIocAttributes;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution.ErrorReporting;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Uninstallation;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper.Retry;
using Dalrotia.Spotlight.Bootstrapper.Engine.Tracking;
using IRetryPolicy = Dalrotia.Spotlight.Bootstrapper.Engine.Helper.Retry.IRetryPolicy;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution
{
    [ExportEx(typeof(IInstallerFactory))]
    [ExportEx(typeof(IUninstallerFactory))]
    internal sealed class InstallerUninstallerFactory : IInstallerFactory, IUninstallerFactory
    {
        private readonly IExecutableProcessFactory _executableProcessFactory;
        private readonly ICertificateInstaller _certificateInstaller;
        private readonly ILogErrorCollector _errorCollector;
        private readonly IEventTracker _eventTracker;
        private readonly IRetryPolicy _retryPolicy;

        public InstallerUninstallerFactory(
            IExecutableProcessFactory executableProcessFactory, ICertificateInstaller certificateInstaller,
            ILogErrorCollector errorCollector, IEventTracker eventTracker, IRetryPolicy retryPolicy)
        {
            _executableProcessFactory = executableProcessFactory;
            _certificateInstaller = certificateInstaller;
            _errorCollector = errorCollector;
            _eventTracker = eventTracker;
            _retryPolicy = retryPolicy;
        }

        public IApplicationInstaller Create(InstallInfo installInfo)
        {
            // Each call creates a fresh executable process and runner, so separate installs share
            // no process object.
            var runner = new Runner(_executableProcessFactory.Create(installInfo), _retryPolicy);
            return new ApplicationInstaller(runner, _errorCollector);
        }

        public IApplicationUninstaller Create(UninstallInfo uninstallInfo)
        {
            // Without a per-uninstall policy, only the runner-level retry policy applies. With
            // one, retries happen at two levels: the RetryingUninstaller and the runner inside it.
            if (uninstallInfo.RetryPolicy == null)
            {
                return CreateSimpleUninstaller(uninstallInfo);
            }
            // RetryingUninstaller receives CreateSimpleUninstaller as a delegate rather than a
            // built uninstaller, so it calls that delegate itself to obtain the uninstaller it
            // runs.
            var retryingUninstallerFactory = new RetryingUninstaller(uninstallInfo.RetryPolicy,
                        CreateSimpleUninstaller);
            return retryingUninstallerFactory;
        }

        private IApplicationUninstaller CreateSimpleUninstaller(UninstallInfo uninstallInfo)
        {
            var executableProcess = _executableProcessFactory.Create(uninstallInfo);
            // The cast to IRunner gives both branches of the conditional a common type. Non-MSI
            // uninstalls go through SecureRunner, which also receives the event tracker.
            var runner = uninstallInfo.InstallerType == InstallerType.Msi
                ? (IRunner) new Runner(executableProcess, _retryPolicy)
                : new SecureRunner(executableProcess, _eventTracker, _retryPolicy);
            // Despite its name, this holds whichever runner was chosen, including the plain Runner
            // used for MSI.
            var secureRunner = runner;

            return new ApplicationUninstaller(secureRunner);
        }
    }
}
