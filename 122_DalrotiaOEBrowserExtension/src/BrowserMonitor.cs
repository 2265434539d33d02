/*
 * Turns change notifications from two registry key watchers, one per bitness, into
 * BrowserInstalled and BrowserUninstalled events. Start takes a snapshot of which of four browsers
 * browserInfo reports as installed and then starts both watchers. Each KeyChanged from either
 * watcher checks the same four browsers again, compares the fresh list with the snapshot, replaces
 * the snapshot, and raises one event per added and per removed browser. Stop only stops the
 * watchers, because the handlers stay attached from the constructor onward.
 */
using Dalrotia.Acp.Resources.ConnectServices;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Extensions;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;
using System;
using System.Collections.Generic;
using System.Linq;

using Browser = Dalrotia.Acp.Resources.ConnectServices.Browser;
namespace Dalrotia.OE.BrowserExtension
{
    public class BrowserMonitor : IBrowserMonitor
    {
        private readonly IBrowserInfo browserInfo;
        private readonly IRegistryKeyWatcher registryKeyWatcher32Bit;
        private readonly IRegistryKeyWatcher registryKeyWatcher64Bit;
        /// <summary>
        /// Guards Start and Stop so each acts only on a change of state; a second Start returns
        /// false without taking a new snapshot.
        /// </summary>
        private bool isRunning;
        /// <summary>
        /// Result of the last browser check. RegistryKeyChanged compares against it and replaces it
        /// under installedBrowsersLockObject, so two watchers firing together cannot both diff
        /// against the same old list.
        /// </summary>
        private IEnumerable<Browser> installedBrowsers;
        private readonly object installedBrowsersLockObject = new object();

        public BrowserMonitor(IBrowserInfo browserInfo, IRegistryKeyWatcher registryKeyWatcher32Bit, IRegistryKeyWatcher registryKeyWatcher64Bit)
        {
            this.browserInfo = browserInfo;
            this.registryKeyWatcher32Bit = registryKeyWatcher32Bit;
            this.registryKeyWatcher64Bit = registryKeyWatcher64Bit;

            // Handlers are attached here rather than in Start, so they stay subscribed across Stop
            // and Start, and both watchers feed the same handler.
            this.registryKeyWatcher32Bit.KeyChanged += RegistryKeyChanged;
            this.registryKeyWatcher64Bit.KeyChanged += RegistryKeyChanged;
        }

        public event EventHandler<EventArgs<Browser>> BrowserInstalled;
        public event EventHandler<EventArgs<Browser>> BrowserUninstalled;

        public bool Start()
        {
            if (isRunning)
            {
                return false;
            }
            // The snapshot is taken before the watchers start, so the first change is compared
            // with the state at Start.
            installedBrowsers = GetInstalledBrowsers();
            registryKeyWatcher32Bit.Start();
            registryKeyWatcher64Bit.Start();
            isRunning = true;
            return true;
        }

        public bool Stop()
        {
            if (!isRunning)
            {
                return false;
            }
            registryKeyWatcher32Bit.Stop();
            registryKeyWatcher64Bit.Stop();
            isRunning = false;
            return true;
        }

        protected virtual void OnBrowserInstalled(Browser browser)
        {
            BrowserInstalled.SafeInvoke(this, new EventArgs<Browser>(browser));
        }

        protected virtual void OnBrowserUninstalled(Browser browser)
        {
            BrowserUninstalled.SafeInvoke(this, new EventArgs<Browser>(browser));
        }

        /// <summary>
        /// Checks a fixed set of four browsers in a fixed order; the list holds each installed one
        /// once and is empty if none are installed.
        /// </summary>
        private List<Browser> GetInstalledBrowsers()
        {
            var browsers = new List<Browser>();

            if (browserInfo.IsBrowserInstalled(Browser.GoogleChrome))
            {
                browsers.Add(Browser.GoogleChrome);
            }

            if (browserInfo.IsBrowserInstalled(Browser.MozillaFirefox))
            {
                browsers.Add(Browser.MozillaFirefox);
            }

            if (browserInfo.IsBrowserInstalled(Browser.Microsoft))
            {
                browsers.Add(Browser.Microsoft);
            }

            if (browserInfo.IsBrowserInstalled(Browser.InternetExplorer))
            {
                browsers.Add(Browser.InternetExplorer);
            }

            return browsers;
        }

        private void RegistryKeyChanged(object sender, EventArgs eventArgs)
        {
            List<Browser> addedBrowsers;
            List<Browser> removedBrowsers;
            lock (installedBrowsersLockObject)
            {
                // Checking and swapping happen inside one lock, so each notification sees the
                // snapshot the previous one left.
                var currentInstalledBrowsers = GetInstalledBrowsers();

                addedBrowsers = currentInstalledBrowsers.WhatIsAdded(installedBrowsers).ToList();
                removedBrowsers = currentInstalledBrowsers.WhatIsRemoved(installedBrowsers).ToList();

                installedBrowsers = currentInstalledBrowsers;
            }

            // Events are raised after the lock is released, so handlers run without holding it;
            // install events come before uninstall events.
            addedBrowsers.ForEach(OnBrowserInstalled);
            removedBrowsers.ForEach(OnBrowserUninstalled);
        }
    }
}
