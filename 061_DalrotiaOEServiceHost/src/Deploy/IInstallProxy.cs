/*
 * Defines deployment as a download phase and an install phase, each raising its own started,
 * progress and completed events. Callers can check IsBusy, or whether a given message is already
 * deploying, and can cancel by service identifier.
 */
using System;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost.Deploy
{
    public interface IInstallProxy
    {
        event EventHandler<InstallProxyDownloadStartedEventArgs> DownloadStarted;
        event EventHandler<InstallProxyDownloadProgressChangedEventArgs> DownloadProgressChanged;
        event EventHandler<InstallProxyDownloadCompletedEventArgs> DownloadCompleted;
        event EventHandler<InstallProxyInstallStartedEventArgs> InstallationStarted;
        event EventHandler<InstallProxyInstallProgressChangedEventArgs> InstallProgressChanged;
        event EventHandler<InstallProxyInstallCompletedEventArgs> InstallationCompleted;

        bool IsBusy { get; }

        void Deploy(ServiceDeployMessage deployMessage);

        void Cancel(string serviceIdentifier);

        bool IsServiceAlreadyDeploying(ServiceDeployMessage deployMessage);
    }
}
