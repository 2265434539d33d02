namespace Dalrotia.OE.ServiceHost
{
    using System.Security.Cryptography;
    using Dalrotia.OE.WinCore;
    using Dalrotia.OE.WinCore.Interface.ServiceModel;
    using Dalrotia.OE.WinCore.Utility;

    /// <summary>
    /// Dropbox installer class
    /// </summary>
    public class DropboxInstaller : ICustomInstaller
    {
        /// <summary>
        /// Determines whether dropbox installation entry should be skipped.
        /// </summary>
        /// <returns>TRUE if it should be skipped or 
        /// FALSE if it should not be skipped.</returns>
        public bool ShouldInstallationBeSkipped(string licenseKey)
        {
            // Never skips, whatever the licence key.
            return false;
        }

        /// <summary>
        /// Perform after installation activities. 
        /// (example: delete setup file, other auxiliary files)
        /// </summary>
        /// <param name="installSucceeded">The installSucceeded bool.</param>
        public void AfterInstall(bool installSucceeded)
        {
        }

        /// <summary>
        /// Needs no preparation; an empty string is returned whatever the setup path, licence key
        /// or email.
        /// </summary>
        public string PrepareInstallation(
            string pathToSetup,
            string licenseKey,
            string email)
        {
            return string.Empty;
        }

        /// <summary>
        /// Gets the status of the Dropbox service after the installation has finished.
        /// </summary>
        /// <param name="errorCode">The deployment error code.</param>
        /// <param name="exitCode">The deployment exit code</param>
        /// <returns>The After installation service status.</returns>
        public Status GetAfterInstallServiceStatus(
            ServiceInstaller.DeploymentErrorCodes errorCode, int exitCode)
        {
            // Only the deployment error code decides the status; the exit code is ignored, so any
            // error code other than None gives Error.
            if (errorCode == ServiceInstaller.DeploymentErrorCodes.None)
            {
                return Status.Active;
            }

            return Status.Error;
        }        
    }
}
