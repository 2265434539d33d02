/*
 * A disposable source of AppInfo records, with Start and Stop controls, a getter for the records,
 * and events for records being added, removed or changed.
 */
using System;
using System.Collections.Generic;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost
{
    public interface IAppInfoRepository : IDisposable
    {
        event EventHandler<AppInfoEventArgs> AppInfoAdded;
        event EventHandler<AppInfoEventArgs> AppInfoRemoved;
        event EventHandler<AppInfoChangeEventArgs> AppInfoChanged;
        IEnumerable<AppInfo> GetAppInfos();
        void Start();
        void Stop();
    }
}
