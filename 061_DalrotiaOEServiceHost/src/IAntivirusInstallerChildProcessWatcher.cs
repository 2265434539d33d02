/*
 * Watches the child processes of a parent process id, exposes a nullable ExitCode, and is
 * disposable.
 */
using System;

namespace Dalrotia.OE.ServiceHost
{
    public interface IAntivirusInstallerChildProcessWatcher: IDisposable
    {
        int? ExitCode { get; }
        void StartWatching(uint parentProcessId);
        void StopWatching();
    }
}
