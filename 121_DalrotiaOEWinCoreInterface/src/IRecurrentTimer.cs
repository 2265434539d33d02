/*
 * Declares a timer contract that callers begin with Start and release through IDisposable's
 * Dispose.
 */
using System;

namespace Dalrotia.OE.WinCore.Interface
{
    public interface IRecurrentTimer : IDisposable
    {
        void Start();
    }
}
