/*
 * Exposes a disposable source of AppInfo entries that raises events as entries are added, removed
 * or changed.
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

        event EventHandler<AppInfoEventArgs> AppInfoChanged;

        IEnumerable<AppInfo> GetAppInfos();
    }
}
