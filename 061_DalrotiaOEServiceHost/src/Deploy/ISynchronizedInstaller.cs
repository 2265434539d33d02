/*
 * Defines an installer that takes a batch of install packages and raises started, progress and
 * completed events. It exposes IsBusy and cancels by service identifier, returning an integer.
 */
using System;
using System.Collections.Generic;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost.Deploy
{
    public interface ISynchronizedInstaller
    {
        event EventHandler<SynchronizedInstallerStartedEventArgs> InstallationStarted;
        event EventHandler<SynchronizedInstallerProgressChangedEventArgs> ProgressChanged;
        event EventHandler<SynchronizedInstallerCompletedEventArgs> InstallationCompleted;

        bool IsBusy { get; }

        void Install(List<InstallPackage> packageItems);

        int Cancel(string serviceIdentifier);
    }
}
