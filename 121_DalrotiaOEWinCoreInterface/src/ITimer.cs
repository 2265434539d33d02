/*
 * A timer contract with Start taking one interval, Stop, IsRunning, an Elapsed event and its own
 * Dispose.
 */
using System;

namespace Dalrotia.OE.WinCore.Interface
{
    public interface ITimer
    {
        event EventHandler Elapsed;
        bool IsRunning { get; }
        void Start(TimeSpan interval);
        void Stop();
        void Dispose();
    }
}
