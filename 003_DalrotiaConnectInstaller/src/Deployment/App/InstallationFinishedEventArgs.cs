/*
 * Result of an installer run; AppDeployment copies the code and message into its error for any
 * result other than success or cancel.
 */
using System;

namespace Dalrotia.Connect.Installer.Deployment.App
{
    public class InstallationFinishedEventArgs : EventArgs
    {
        public InstallationFinishedEventArgs(InstallationResult result, int errorCode, string errorMessage)
        {
            ErrorMessage = errorMessage;
            ErrorCode = errorCode;
            Result = result;
        }

        public InstallationResult Result { get; }

        public int ErrorCode { get; }

        public string ErrorMessage { get; }
    }
}
