/*
 * Event data that ties a user session to two flags: whether the extension is installed and whether
 * a compatible browser is installed.
 */
using System;

namespace Dalrotia.OE.WinCore.Interface
{
    public class ExtensionStatusChangedEventArgs : EventArgs
    {
        public Session UserSession { get; set; }
        public bool ExtensionIsInstalled { get; set; }
        public bool CompatibleBrowserIsInstalled { get; set; }
    }
}
