/*
 * Event data that carries an AppInfo and a service identifier string; both are set once in the
 * constructor and read-only afterwards.
 */
namespace Dalrotia.OE.WinCore.Interface
{
    using System;

    public class DesktopApplicationEventArgs : EventArgs
    {
        public DesktopApplicationEventArgs(AppInfo appInfo, string serviceIdentifier)
        {
            AppInfo = appInfo;
            ServiceIdentifier = serviceIdentifier;
        }

        public AppInfo AppInfo { get; private set; }
        public string ServiceIdentifier { get; private set; }
    }
}
