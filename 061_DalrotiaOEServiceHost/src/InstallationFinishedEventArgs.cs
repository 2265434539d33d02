/*
 * Event data reporting the end of an installation: exit code, deployment result, the package, and
 * a success flag passed in separately rather than computed from the exit code here. Only
 * ExitErrorCode is read-only after construction.
 */
using System;
using Dalrotia.OE.ServiceHost.Deploy;

namespace Dalrotia.OE.ServiceHost
{
    public class InstallationFinishedEventArgs : EventArgs
    {
        public InstallationFinishedEventArgs(int exitErrorCode, DeploymentResult result, InstallPackage package, bool installationSucceeded)
        {
            ExitErrorCode = exitErrorCode;
            Result = result;
            Package = package;
            InstallationSucceeded = installationSucceeded;
        }

        public bool InstallationSucceeded { get; set; }

        public int ExitErrorCode { get; private set; }

        /// <summary>
        /// Contains the result of the installation.
        /// </summary>
        public DeploymentResult Result { get; set; }

        public InstallPackage Package { get; set; }
    }
}
