/*
 * Caches the AppInfo records of one reader and raises added, removed and changed events whenever
 * the registry monitor reports a key change. The first GetAppInfos call fills the cache lazily.
 * Each KeyChanged re-reads everything and diffs the new snapshot against the cache under a single
 * lock, reporting removals first and then additions and changes. Disposing the repository disposes
 * the monitor it was given.
 */
using System;
using System.Collections.Generic;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost
{
    public class AppInfoRepository : IAppInfoRepository, IDisposable
    {
        private readonly IAppInfoReader appInfoReader;
        private readonly IMonitor registryMonitor;
        /// <summary>
        /// Guards appInfoDictionary for both GetAppInfos and monitor-driven updates.
        /// </summary>
        private readonly object lockObject = new object();
        /// <summary>
        /// Null until a read returns a dictionary; keyed the same way the reader keys its result.
        /// </summary>
        private Dictionary<string, AppInfo> appInfoDictionary;

        public AppInfoRepository(IAppInfoReader appInfoReader, IMonitor registryMonitor)
        {
            this.appInfoReader = appInfoReader;
            this.registryMonitor = registryMonitor;
            // Subscribed here, so updates can arrive before GetAppInfos is ever called.
            this.registryMonitor.KeyChanged += this.RegistryMonitorOnKeyChanged;
        }

        public event EventHandler<AppInfoEventArgs> AppInfoAdded;

        public event EventHandler<AppInfoEventArgs> AppInfoRemoved;

        public event EventHandler<AppInfoEventArgs> AppInfoChanged;

        public IEnumerable<AppInfo> GetAppInfos()
        {
            lock (lockObject)
            {
                // A null read leaves the cache null, so the next call tries again.
                if (this.appInfoDictionary == null)
                {
                    this.appInfoDictionary = this.ReadRepository();
                }

                // Returns a copy of the values, so a monitor update cannot change it while the
                // caller is still enumerating it.
                return this.appInfoDictionary == null ? null : new List<AppInfo>(this.appInfoDictionary.Values);
            }
        }

        private Dictionary<string, AppInfo> ReadRepository()
        {
            return this.appInfoReader.ReadAppInfos();
        }

        private void RegistryMonitorOnKeyChanged(object sender, EventArgs eventArgs)
        {
            this.UpdateRepository();
        }

        private void UpdateRepository()
        {
            // The registry is read outside the lock so a slow read does not block GetAppInfos; a
            // null read keeps the old cache and raises nothing.
            Dictionary<string, AppInfo> newAppInfoDictionary = this.ReadRepository();
            if (newAppInfoDictionary == null)
            {
                return;
            }

            lock (this.lockObject)
            {
                // When nothing was cached yet, the snapshot is adopted as is and no events are
                // raised, since there is no earlier state to diff against.
                if (this.appInfoDictionary == null)
                {
                    this.appInfoDictionary = newAppInfoDictionary;
                    return;
                }

                this.HandleRemovedAppInfoEntries(newAppInfoDictionary);
                this.HandleAddedOrUpdatedAppInfoEntries(newAppInfoDictionary);
            }
        }

        private void HandleRemovedAppInfoEntries(Dictionary<string, AppInfo> newAppInfoDictionary)
        {
            // Keys are gathered here and removed after the loop, because changing a Dictionary
            // while enumerating it throws InvalidOperationException; handlers run while the lock
            // is held.
            var removedKeys = new List<string>();
            foreach (var appInfoKeyValue in this.appInfoDictionary)
            {
                //Remove AppInfo if key is not contained anymore
                if (!newAppInfoDictionary.ContainsKey(appInfoKeyValue.Key))
                {
                    this.AppInfoRemoved.SafeInvoke(this, new AppInfoEventArgs(appInfoKeyValue.Value));
                    removedKeys.Add(appInfoKeyValue.Key);
                }
            }

            foreach (var removedKey in removedKeys)
            {
                this.appInfoDictionary.Remove(removedKey);
            }
        }

        private void HandleAddedOrUpdatedAppInfoEntries(Dictionary<string, AppInfo> newAppInfoDictionary)
        {
            foreach (var keyValuePair in newAppInfoDictionary)
            {
                AppInfo oldAppInfo;
                if (this.appInfoDictionary.TryGetValue(keyValuePair.Key, out oldAppInfo))
                {
                    // An entry counts as changed when AppInfo.Equals returns false for the old and
                    // new records; equal entries raise nothing.
                    if (!oldAppInfo.Equals(keyValuePair.Value))
                    {
                        // Update existing AppInfo
                        this.appInfoDictionary[keyValuePair.Key] = keyValuePair.Value;
                        this.AppInfoChanged.SafeInvoke(this, new AppInfoEventArgs(keyValuePair.Value));
                    }
                }
                else
                {
                    // Add new AppInfo
                    this.appInfoDictionary.Add(keyValuePair.Key, keyValuePair.Value);
                    this.AppInfoAdded.SafeInvoke(this, new AppInfoEventArgs(keyValuePair.Value));
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the explicit Dispose path releases the monitor; a call with disposing false does
        /// nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            if (this.registryMonitor != null)
            {
                this.registryMonitor.Dispose();
            }
        }
    }
}
