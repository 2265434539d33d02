/*
 * Creates an IMonitor for one registry key. It takes the hive and view, subtree watching,
 * recreation of a deleted key, and a watch interval.
 */
using System;
using Dalrotia.OE.WinCore.Interface;
using Microsoft.Win32;

namespace Dalrotia.OE.ServiceHost
{
    public interface IDelayedRegistryMonitorFactory
    {
        IMonitor Create(RegistryHive registryHive, string registryKeyName, Dalrotia.OE.WinCore.Interface.RegistryView registryView,
            bool watchSubTree, bool createKeyIfDeleted, TimeSpan watchInterval);
    }
}
