/*
 * Installs an app from a path, reporting progress through ProgressChanged and completion through
 * Finished.
 */
using System;

namespace Dalrotia.Connect.Installer.Deployment.App
{
    public interface IAppInstaller
    {
        event EventHandler<ProgressEventArgs> ProgressChanged;

        event EventHandler<InstallationFinishedEventArgs> Finished;

        void InstallApp(string path);
    }
}
