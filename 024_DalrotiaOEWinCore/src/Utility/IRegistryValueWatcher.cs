/*
 * Disposable watcher contract: Start, Stop, and an event raised on key changes.
 */
using System;

namespace Dalrotia.OE.WinCore.Utility
{
    public interface IRegistryValueWatcher:IDisposable
    {
        event EventHandler KeyDataChanged;
        void Start();
        void Stop();
    }
}
