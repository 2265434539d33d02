/*
 * Event data wrapping a single AppInfo, set once in the constructor and read-only afterwards.
 */
using System;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost
{
    public class AppInfoEventArgs : EventArgs
    {
        public AppInfoEventArgs(AppInfo appInfo)
        {
            AppInfo = appInfo;
        }

        public AppInfo AppInfo { get; private set; }
    }
}
