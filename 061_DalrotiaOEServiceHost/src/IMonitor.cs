/*
 * A disposable watcher with Start and Stop that raises KeyChanged.
 */
using System;

namespace Dalrotia.OE.ServiceHost
{
    public interface IMonitor: IDisposable
    {
        event EventHandler<EventArgs> KeyChanged;

        void Start();
        void Stop();
    }
}
