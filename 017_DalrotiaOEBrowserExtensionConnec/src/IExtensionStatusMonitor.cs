/*
 * Declares a monitor that is started with a TimeSpan and later stopped. It exposes
 * extension-installed and compatible-browser flags and raises an event when the status changes.
 */
using System;

using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.BrowserExtensionConnector
{
    public interface IExtensionStatusMonitor
    {
        event ExtensionStatusChangedEventHandler OnExtensionStatusChanged;
        bool ExtensionIsInstalled { get; }
        bool CompatibleBrowserIsInstalled { get; }
        void Start(TimeSpan timeSpan);
        void Stop();
    }
}
