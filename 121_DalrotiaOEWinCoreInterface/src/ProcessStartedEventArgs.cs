/*
 * Event data that carries the process that was just started; the process is fixed once the
 * constructor has set it.
 */
using System;

namespace Dalrotia.OE.WinCore.Interface
{
    public class ProcessStartedEventArgs : EventArgs
    {
        public ProcessStartedEventArgs(IProcess process)
        {
            Process = process;
        }

        public IProcess Process { get; private set; }
    }
}
