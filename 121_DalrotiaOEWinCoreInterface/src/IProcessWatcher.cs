/*
 * Watches for processes that start under a given name and raises ProcessStarted for them. Start
 * may also take a parent process id, and Stop ends the watch.
 */
namespace Dalrotia.OE.WinCore.Interface
{
    #region Uses
    using System;

    #endregion

    public interface IProcessWatcher : IDisposable
    {
        event EventHandler<ProcessStartedEventArgs> ProcessStarted;

        void Start(string processName);

        void Start(string processName, uint parentProcessId);

        void Stop();
    }
}
