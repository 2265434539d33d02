/*
 * Contract for an installer that installs an app from a path and reports progress and completion
 * through events. The enums describe the outcome and the error kinds.
 */
using System;

namespace Dalrotia.Connect.Installer
{
    public enum InstallationResult
    {
        Succeeded,
        Error,
        Canceled,
    }

    public enum InstallationError
    {
        AuthorizationCanceled,
        AuthorizationFailed,
    }

    public interface IAppInstaller
    {
        event EventHandler<InstallationProgressEventArgs> ProgressChanged;
        event EventHandler<InstallationFinishedEventArgs> Finished;

        void InstallApp(string path);
    }
}
