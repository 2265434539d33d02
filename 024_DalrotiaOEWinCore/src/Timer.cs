/*
 * Declares two timer contracts: one started with an interval and an AutoReset flag, and a
 * disposable one started with both an interval and a timeout.
 */
using System;

namespace Dalrotia.OE.WinCore
{
    public interface ITimeoutTimer : IDisposable
    {
        event EventHandler Elapsed;

        void Start(TimeSpan interval, TimeSpan timeout);
        void Stop();
    }
    public interface ITimer
    {
        event EventHandler Elapsed;

        bool AutoReset { get; set; }

        void Start(TimeSpan interval);
        void Stop();
        void Dispose();
    }
}
