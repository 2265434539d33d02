/*
 * Supplies a new ApplicationInstaller on each Create call. It wires the shared message broker,
 * session manager and Windows Installer helper into a fresh InstallerExecutor with its own
 * ProcessStarter.
 */
using System.ComponentModel.Composition;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.ServiceHost
{
    [Export(typeof(IApplicationInstallerFactory))]
    public class ApplicationInstallerFactory : IApplicationInstallerFactory
    {
        #region fields

        private readonly IMessageBroker messageBroker;
        private readonly ISessionManager sessionManager;
        private readonly IWindowsInstallerServiceHelper windowsInstallerServiceHelper;

        #endregion

        #region constructor
        [ImportingConstructor]
        public ApplicationInstallerFactory(IMessageBroker messageBroker, ISessionManager sessionManager, IWindowsInstallerServiceHelper windowsInstallerServiceHelper)
        {
            this.messageBroker = messageBroker;
            this.sessionManager = sessionManager;
            this.windowsInstallerServiceHelper = windowsInstallerServiceHelper;

        }
        #endregion

        #region methods
        /// <summary>
        /// A fresh instance each time matters because ApplicationInstaller keeps the current
        /// package in a field; LicenseUpdater, for instance, subscribes to the returned object for
        /// a single install.
        /// </summary>
        public IApplicationInstaller Create()
        {
            return new ApplicationInstaller(
                windowsInstallerServiceHelper,
                new InstallerExecutor(
                    messageBroker,
                    sessionManager,
                    new ProcessStarter(),
                    windowsInstallerServiceHelper)
                );
        }
        #endregion
    }
}
