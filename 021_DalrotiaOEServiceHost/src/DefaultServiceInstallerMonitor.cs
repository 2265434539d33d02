namespace Dalrotia.OE.ServiceHost
{
    using System;

    using Dalrotia.OE.WinCore;
    using Dalrotia.OE.WinCore.Interface;

    /// <summary>
    /// Raises InstallationFinished with the setup exit code once the started setup process exits.
    /// </summary>
    public class DefaultServiceInstallerMonitor : IServiceInstallerMonitor
    {
        public event EventHandler<ServiceInstallationFinishedWithErrorCodeEventArgs> InstallationFinished;

        public virtual void Start(IProcess process, string pathToSetup)
        {
            // Exited is raised only when EnableRaisingEvents is true.
            process.EnableRaisingEvents = true;
            process.Exited += this.OnProcessOnExited;
        }

        protected virtual void OnProcessOnExited(object sender, EventArgs eventArgs)
        {
            var setupInstance = sender as IProcess;
            // A failed exit code read gives -1, so subscribers still get an event.
            var exitCode = this.GetExitCode(setupInstance);

            this.FireInstallationFinishedEvent(exitCode);
        }

        protected void FireInstallationFinishedEvent(int exitErrorCode = 0)
        {
            EventHandlerExtensions.SafeInvoke(this.InstallationFinished, this, new ServiceInstallationFinishedWithErrorCodeEventArgs(exitErrorCode));
        }

        /// <summary>
        ///   Gets the exit code of the setup instance.
        /// </summary>
        /// <param name="setupInstance">
        ///   The setup instance.
        /// </param>
        /// <returns>
        ///   The exit code if it could be retrieved, otherwise <b>-1</b>.
        /// </returns>
        /// <remarks>
        ///   The setup can exit, before the monitor could process the data. In this case we are not able to retrieve the
        ///   exit code of the setup.
        /// </remarks>
        protected int GetExitCode(IProcess setupInstance)
        {
            // -1 is the code reported when the exit code cannot be read.
            var exitCode = -1;

            if (setupInstance != null)
            {
                Catch.All(
                    () =>
                        {
                            exitCode = setupInstance.ExitCode;
                        });
            }

            return exitCode;
        }
    }
}
