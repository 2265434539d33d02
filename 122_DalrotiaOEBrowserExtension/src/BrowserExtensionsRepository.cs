/*
 * Keeps one browser's last-known set of extensions, keyed by extension ID, and turns each snapshot
 * from an extension monitor into per-extension removed, added and changed events. Each snapshot is
 * compared with the stored map. IDs missing from the snapshot are removed first, then entries that
 * have settings are added, or replaced if their settings differ. A browser monitor starts the
 * extension monitor when the matching browser is installed. On uninstall, every stored extension
 * is reported as removed before the extension monitor stops. Events are raised after the lock on
 * the map is released.
 */
using System;
using System.Collections.Generic;
using Dalrotia.Acp.Resources.ConnectServices;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using System.ComponentModel.Composition;
using System.Linq;

using Browser = Dalrotia.Acp.Resources.ConnectServices.Browser;
namespace Dalrotia.OE.BrowserExtension
{
    /// <summary>
    /// OnExtensionsChanged treats this list as the complete current set, so any stored extension
    /// that is absent from it is removed.
    /// </summary>
    public class BrowserExtensionsEventArgs : System.EventArgs
    {
        public BrowserExtensionsEventArgs(List<BrowserExtensionInfo> browserExtensionInfos)
        {
            BrowserExtensionInfos = browserExtensionInfos;
        }

        public List<BrowserExtensionInfo> BrowserExtensionInfos { get; set; }
    }

    public class BrowserExtensionsRepository : IBrowserExtensionRepository
    {
        private readonly IBrowserExtensionMonitor browserExtensionMonitor;
        private readonly IBrowserMonitor browserMonitor;
        private readonly IBrowserInfo browserInfo;
        /// <summary>
        /// Maps each extension's Key to the last info reported for it. Only entries with non-null
        /// Settings are ever stored here.
        /// </summary>
        private readonly Dictionary<string, BrowserExtensionInfo> extensionInfos = new Dictionary<string, BrowserExtensionInfo>(); 

        public BrowserExtensionsRepository(IBrowserExtensionMonitor browserExtensionMonitor, IBrowserMonitor browserMonitor, IBrowserInfo browserInfo)
        {
            this.browserExtensionMonitor = browserExtensionMonitor;
            this.browserMonitor = browserMonitor;
            this.browserInfo = browserInfo;

            this.browserExtensionMonitor.ExtensionsChanged += OnExtensionsChanged;
            this.browserMonitor.BrowserInstalled += OnBrowserInstalled;
            this.browserMonitor.BrowserUninstalled += OnBrowserUninstalled;
        }

        public event EventHandler<Dalrotia.OE.WinCore.Interface.EventArgs<BrowserExtensionInfo>> BrowserExtensionInfoAdded;
        public event EventHandler<Dalrotia.OE.WinCore.Interface.EventArgs<BrowserExtensionInfo>> BrowserExtensionInfoRemoved;
        public event EventHandler<Dalrotia.OE.WinCore.Interface.EventArgs<BrowserExtensionInfo>> BrowserExtensionInfoChanged;

        public void Start()
        {
            browserMonitor.Start();

            // If the browser is not installed yet, the extension monitor is started later by
            // OnBrowserInstalled.
            if (browserInfo.IsBrowserInstalled(browserExtensionMonitor.Browser))
            {
                browserExtensionMonitor.Start();
            }
        }

        public void Stop()
        {
            lock (extensionInfos)
            {
                // Clearing here raises no Removed events.
                extensionInfos.Clear();
            }

            browserExtensionMonitor.Stop();
            browserMonitor.Stop();
        }

        public List<BrowserExtensionInfo> GetBrowserExtensionInfos()
        {
            lock (extensionInfos)
            {
                // A copy of the values is returned, so callers can iterate it without holding the
                // lock.
                return extensionInfos.Values.ToList();
            }
        }

        private void OnExtensionsChanged(object sender, BrowserExtensionsEventArgs eventArgs)
        {
            RemoveDeletedElements(eventArgs.BrowserExtensionInfos);
            UpdateChangedElements(eventArgs.BrowserExtensionInfos);
        }

        private void RemoveDeletedElements(List<BrowserExtensionInfo> changedExtensions)
        {
            List<string> extensionIdsToBeDeleted;

            lock (extensionInfos)
            {
                // Example: with {a, b} stored and a snapshot of {b, c}, only a is selected here.
                // Afterwards b is compared and c is added.
                extensionIdsToBeDeleted = extensionInfos.Keys.Where(key => changedExtensions.All(element => element.Key != key)).ToList();
            }

            DeleteAndNotify(extensionIdsToBeDeleted);
        }

        private void DeleteAndNotify(IEnumerable<string> extensionIds)
        {
            foreach (var extensionId in extensionIds)
            {
                BrowserExtensionInfo info = null;

                lock (extensionInfos)
                {
                    // TryGetValue is repeated under a new lock because the map may have changed
                    // since the IDs were collected. Null IDs are skipped.
                    if (extensionId != null && extensionInfos.TryGetValue(extensionId, out info))
                    {
                        extensionInfos.Remove(extensionId);
                    }
                }

                if (info != null)
                {
                    BrowserExtensionInfoRemoved.SafeInvoke(this, new EventArgs<BrowserExtensionInfo>(info));
                }
            }
        }

        private void UpdateChangedElements(List<BrowserExtensionInfo> changedExtensions)
        {
            foreach (var extensionInfo in changedExtensions)
            {
                // Entries with null Settings are neither added nor compared. They still count as
                // present when removals are chosen, so a stored entry reported without settings
                // keeps its old data.
                if (extensionInfo.Settings != null)
                {
                    EventHandler<EventArgs<BrowserExtensionInfo>> changedHandler = null;
                    
                    lock (extensionInfos)
                    {
                        BrowserExtensionInfo existingExtension;

                        if (!extensionInfos.TryGetValue(extensionInfo.Key, out existingExtension))
                        {
                            extensionInfos[extensionInfo.Key] = extensionInfo;
                            changedHandler = BrowserExtensionInfoAdded;
                        }
                        else if (ExtensionSettingsChanged(existingExtension.Settings, extensionInfo.Settings))
                        {
                            // The stored object is replaced, so the Changed event carries the new
                            // info.
                            extensionInfos[extensionInfo.Key] = extensionInfo;
                            changedHandler = BrowserExtensionInfoChanged;
                        }
                    }

                    changedHandler.SafeInvoke(this, new EventArgs<BrowserExtensionInfo>(extensionInfo));
                }
            }
        }

        private bool ExtensionSettingsChanged(Dictionary<string, string> oldValues, Dictionary<string, string> newValues)
        {
            // Example: old {"state":"1"} and new {"state":"0"} have equal counts, but the values
            // differ, so the result is true. A key dropped from the old settings changes the
            // count.
            return newValues.Count != oldValues.Count
                   || newValues.Any(element => !oldValues.ContainsKey(element.Key) || element.Value != oldValues[element.Key]);
        }
        
        private void OnBrowserInstalled(object sender, EventArgs<Browser> eventArgs)
        {
            // Each repository follows only its monitor's browser, so install events for other
            // browsers are ignored.
            if (eventArgs.Value != browserExtensionMonitor.Browser)
            {
                return;
            }
            browserExtensionMonitor.Start();
        }

        private void OnBrowserUninstalled(object sender, EventArgs<Browser> eventArgs)
        {
            if (eventArgs.Value != browserExtensionMonitor.Browser)
            {
                return;
            }
            // Every stored ID is reported as removed before the extension monitor stops.
            DeleteAndNotify(extensionInfos.Keys.ToList());
            browserExtensionMonitor.Stop();
        }
    }
}
