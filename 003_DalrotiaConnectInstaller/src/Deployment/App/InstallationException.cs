/*
 * Carries an InstallationError with the message, which Start uses to tell a canceled
 * authentication apart from other failures.
 */
using System;

namespace Dalrotia.Connect.Installer.Deployment.App
{
    public class InstallationException : Exception
    {
        public InstallationError InstallationError { get; private set; }

        public InstallationException(string message, InstallationError installationError) : base(message)
        {
            InstallationError = installationError;
        }
    }
}
