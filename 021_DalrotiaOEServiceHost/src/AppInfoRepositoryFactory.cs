/*
 * MEF-exported factory for a registry-backed app info repository. A watcher on the given key is
 * wrapped in a monitor with a one-second delay, and the repository combines that monitor with a
 * reader for the same hive, path and view.
 */
using System;
using System.ComponentModel.Composition;
using Dalrotia.OE.WinCore.Utility;
using Microsoft.Win32;

namespace Dalrotia.OE.ServiceHost
{
    [Export(typeof(IAppInfoRepositoryFactory))]
    public class AppInfoRepositoryFactory : IAppInfoRepositoryFactory
    {
        public IAppInfoRepository CreateRegistryAppInfoRepository(RegistryHive registryHive, string registryPath, WinCore.Interface.RegistryView registryView)
        {
            var delayedRegistryMonitor = new DelayedRegistryMonitor(new RegistryValueWatcher(registryHive, registryPath, registryView, true), TimeSpan.FromSeconds(1));
            // The monitor is started before it is handed to the repository, so the factory returns
            // one that is already running.
            delayedRegistryMonitor.Start();
            return new AppInfoRepository(
                new AppInfoReader(registryHive, registryPath, registryView),
                delayedRegistryMonitor);
        }
    }
}
