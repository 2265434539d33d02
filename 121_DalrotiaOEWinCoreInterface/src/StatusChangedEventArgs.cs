/*
 * Event args carrying one new status of any type T, set by the constructor.
 */
using System;

namespace Dalrotia.OE.WinCore.Interface
{
    public class StatusChangedEventArgs<T> : EventArgs
    {
        public StatusChangedEventArgs(T newStatus)
        {
            NewStatus = newStatus;
        }

        public T NewStatus { get; private set; }
    }
}
