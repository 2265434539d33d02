/*
 * Creates debounced registry monitors. It builds a RegistryKeyWatcher for the given hive, key,
 * view and options, then wraps it in a DelayedRegistryMonitor with the given quiet interval.
 * Nothing starts watching until the caller calls Start on the returned monitor, and the caller
 * owns its disposal.
 */
namespace Dalrotia.OE.ServiceHost
{
    using System;
    using System.ComponentModel.Composition;
    using Microsoft.Win32;
    using Dalrotia.OE.WinCore.Interface;
    using Dalrotia.OE.WinCore.Utility;

    [Export(typeof(IDelayedRegistryMonitorFactory))]
    public class DelayedRegistryMonitorFactory : IDelayedRegistryMonitorFactory
    {
        public IMonitor Create(RegistryHive registryHive, string registryKeyName, Dalrotia.OE.WinCore.Interface.RegistryView registryView,
                               bool watchSubTree, bool createKeyIfDeleted, TimeSpan watchInterval)
        {
            return new DelayedRegistryMonitor(new RegistryKeyWatcher(registryHive, registryKeyName, registryView,
                                                                     watchSubTree, createKeyIfDeleted),
                                              watchInterval);
        }
    }
}
