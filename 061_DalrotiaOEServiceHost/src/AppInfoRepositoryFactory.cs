/*
 * Builds a registry-backed IAppInfoRepository by pairing a reader of the given registry path with
 * a debounced watcher of the same key. The monitor is started before the repository is handed
 * back, so change watching is already running when the caller receives it.
 */
using System;
using System.ComponentModel.Composition;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;
using Microsoft.Win32;
using RegistryView = Dalrotia.OE.WinCore.Interface.RegistryView;

namespace Dalrotia.OE.ServiceHost
{
    [Export(typeof(IAppInfoRepositoryFactory))]
    public class AppInfoRepositoryFactory : IAppInfoRepositoryFactory
    {
        public IAppInfoRepository CreateRegistryAppInfoRepository(RegistryHive registryHive, 
                                                                  string registryPath, 
                                                                  RegistryView registryView,
                                                                  string userSid = null,
                                                                  string keySubpath = null)
        {
            var registryTreeReader = new AppInfoReader(registryHive, 
                                                       registryPath, 
                                                       registryView, 
                                                       userSid, 
                                                       keySubpath);
			
            // The watcher gets only hive, path and view, not the user SID or subpath the reader
            // uses; the two boolean arguments are passed through unchanged.
            var watcher = new RegistryKeyWatcher(registryHive, registryPath, registryView, true, true);
            var registryTreeMonitor = new DelayedRegistryMonitor(watcher, TimeSpan.FromSeconds(1));
            registryTreeMonitor.Start();

            return new AppInfoRepository(registryTreeReader, registryTreeMonitor);
        }
    }
}
