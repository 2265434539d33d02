/*
 * Launches an installer process and hands back its IProcess. MSI files are turned into a Windows
 * Installer start info by the helper; other files run directly with the given arguments. The start
 * behaviour chooses the launch route: forced user session through a message-broker adapter, forced
 * current context through the process starter, or otherwise a user-session attempt with fallback
 * to the current context.
 */
using System.Diagnostics.CodeAnalysis;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;
using Process = System.Diagnostics.Process;
using ProcessStartInfo = System.Diagnostics.ProcessStartInfo;

namespace Dalrotia.OE.ServiceHost
{
    [System.ComponentModel.Composition.Export] // (build) ApplicationInstaller imports this class itself.
    public class InstallerExecutor
    {
        private readonly IMessageBroker messageBroker;
        private readonly ISessionManager sessionManager;

        private readonly Lazy<ILogger> logger = new Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);
        private readonly IProcessStarter processStarter;
        private readonly IWindowsInstallerServiceHelper windowsInstallerServiceHelper;

        [System.ComponentModel.Composition.ImportingConstructor]
        public InstallerExecutor(IMessageBroker messageBroker, ISessionManager sessionManager, IProcessStarter processStarter, IWindowsInstallerServiceHelper windowsInstallerServiceHelper)
        {
            this.messageBroker = messageBroker;
            this.sessionManager = sessionManager;
            this.processStarter = processStarter;
            this.windowsInstallerServiceHelper = windowsInstallerServiceHelper;
        }

        public IProcess StartInstance(string installerFilePath, string installArguments, ProcessStartBehavior processStartBehavior)
        {
            var processStartInfo = windowsInstallerServiceHelper.IsMsi(installerFilePath) ? windowsInstallerServiceHelper.MakeMsiProcessStartInfo(installerFilePath, installArguments) : new ProcessStartInfo(installerFilePath, installArguments);
            return StartInstance(processStartInfo, processStartBehavior);
        }

        /// <summary>
        /// Both routes end here; only the start info's FileName and Arguments are passed on, and
        /// its other ProcessStartInfo settings are not used.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "trusted")]
        private IProcess StartInstance(ProcessStartInfo processStartInfo, ProcessStartBehavior processStartBehavior)
        {
            IProcess process;
            if (processStartBehavior == ProcessStartBehavior.RunInElevatedUserSessionForced) // "in user"
            {
                WindowUtils.ActivateWindow(System.IntPtr.Zero);
                // A new adapter is created for each launch, using the injected message broker and
                // session manager.
                var launchingAdapter = new UserContextProcessExecutionAdapter(messageBroker, sessionManager);
                process = launchingAdapter.StartProcess(processStartInfo.FileName, processStartInfo.Arguments);
            }
            else if (processStartBehavior == ProcessStartBehavior.RunInCurrentContextForced) // "in system"
            {
                process = processStarter.Start(processStartInfo.FileName, processStartInfo.Arguments);
            }
            else
            {
                // try to start on user session, if not possible, start on system
                process = processStarter.StartInUserSession(processStartInfo.FileName, processStartInfo.Arguments);
                // A null result from the user-session attempt falls back to starting in the
                // current context with the same file and arguments.
                process = process ?? processStarter.Start(processStartInfo.FileName, processStartInfo.Arguments);
            }

            // Raising events is switched on for every route so callers can react to the process
            // exiting.
            process.EnableRaisingEvents = true;

            logger.Value.Debug("Setup started (PID {0}): {1} {2}", process.Id, processStartInfo.FileName, processStartInfo.Arguments);

            return process;
        }
    }
}
