/*
 * Disposable timer contract, started with an interval and a delay, that raises Elapsed.
 */
using System;

namespace Dalrotia.OE.WinCore.Interface
{
    public interface IDelayedTimer : IDisposable
    {
        event EventHandler Elapsed;

        void Start(TimeSpan interval, TimeSpan delayinterval);

        void Stop();
    }
}
