/*
 * Contract for debugger attachment: a direct check, Start with an interval, Stop, and attach and
 * detach events.
 */
using System;

namespace Dalrotia.OE.WinCore.Interface
{
    public interface IDebuggerMonitor
    {
        event EventHandler DebuggerAttached;

        event EventHandler DebuggerUnattached;

        bool IsDebuggerAttached();

        bool Start(TimeSpan interval);

        bool Stop();
    }
}
