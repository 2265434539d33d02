/*
 * Event data wrapping a single AppInfo, which is set once in the constructor.
 */
using System;

namespace Dalrotia.OE.ServiceHost
{
    public class AppInfoEventArgs : EventArgs
    {
        public AppInfoEventArgs(WinCore.Interface.AppInfo appInfo)
        {
            AppInfo = appInfo;
        }

        public WinCore.Interface.AppInfo AppInfo { get; private set; }
    }
}
