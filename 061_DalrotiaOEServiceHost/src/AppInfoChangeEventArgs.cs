/*
 * Event data carrying an AppInfo before and after a change, both set at construction and read-only
 * to consumers.
 */
using System;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost
{
    public class AppInfoChangeEventArgs : EventArgs
    {
        public AppInfoChangeEventArgs(AppInfo oldAppInfo, AppInfo newAppInfo)
        {
            OldAppInfo = oldAppInfo;
            NewAppInfo = newAppInfo;
        }

        public AppInfo NewAppInfo { get; private set; }

        public AppInfo OldAppInfo { get; private set; }
    }
}
