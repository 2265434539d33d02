/*
 * Disposable monitor, started and stopped explicitly, that raises KeyChanged on changes.
 */
using System;

namespace Dalrotia.OE.ServiceHost
{
    public  interface IMonitor : IDisposable
    {
        event EventHandler<EventArgs> KeyChanged;

        void Start();

        void Stop();
    }
}
