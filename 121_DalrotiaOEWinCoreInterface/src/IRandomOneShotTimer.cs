/*
 * A timer that raises Elapsed and is started with a minimum and a maximum interval. Dispose is
 * declared here directly, not inherited from IDisposable.
 */
using System;

namespace Dalrotia.OE.WinCore.Interface
{
    public interface IRandomOneShotTimer
    {
        event EventHandler Elapsed;
        bool IsRunning { get; }
        void Start(TimeSpan minInterval, TimeSpan maxInterval);
        void Stop();
        void Dispose();
    }
}
