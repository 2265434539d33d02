/*
 * Keeps a snapshot of the app entries returned by an injected reader and turns each change
 * reported by the injected monitor into added, changed and removed events. The snapshot is filled
 * by the first GetAppInfos call or by the first change notification, whichever comes first. Each
 * later notification rereads everything and compares the new dictionary with the snapshot key by
 * key. The snapshot is only touched under one lock, and events are raised after that lock is
 * released. Start and Stop only forward to the monitor, and disposing releases the monitor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost
{
    /// <summary>
    /// Contains app info read from machine or user registry hive depending on the reader and monitor that is injected
    /// </summary>
    public class AppInfoRepository : IAppInfoRepository, IDisposable
    {
        private readonly IAppInfoReader appInfoReader;
        private readonly IMonitor registryMonitor;

        private readonly object lockObject = new object();

        /// <summary>
        /// Null until the first read. Its keys are the reader's keys, which for AppInfoReader are
        /// the registry paths the entries came from.
        /// </summary>
        private Dictionary<string, AppInfo> appInfoDictionary;

        public AppInfoRepository(IAppInfoReader appInfoReader, IMonitor registryMonitor)
        {
            this.appInfoReader = appInfoReader;
            this.registryMonitor = registryMonitor;

            // The handler is attached at construction, so change notifications are handled as soon
            // as the monitor is started.
            registryMonitor.KeyChanged += RegistryMonitorOnKeyChanged;
        }

        public event EventHandler<AppInfoEventArgs> AppInfoAdded;
        public event EventHandler<AppInfoEventArgs> AppInfoRemoved;
        public event EventHandler<AppInfoChangeEventArgs> AppInfoChanged;

        public IEnumerable<AppInfo> GetAppInfos()
        {
            // Lazily initialize the value on first call
            lock (lockObject)
            {
                if (appInfoDictionary == null)
                {
                    appInfoDictionary = ReadRepository();
                }
                // Returns a copy of the values, so a later registry change cannot alter it while
                // the caller is still enumerating it.
                return appInfoDictionary.Values.ToList();
            }
        }

        public void Start()
        {
            registryMonitor.Start();
        }

        public void Stop()
        {
            registryMonitor.Stop();
        }

        private Dictionary<string, AppInfo> ReadRepository()
        {
            return appInfoReader.ReadAppInfos();
        }

        private void RegistryMonitorOnKeyChanged(object sender, EventArgs eventArgs)
        {
            UpdateRepository();
        }

        private void UpdateRepository()
        {
            // The full reread happens outside the lock, so a slow registry read does not block
            // GetAppInfos callers.
            var newAppInfos = ReadRepository();

            // Adds and updates are processed before removals. Their events therefore fire in the
            // order changed, added, removed.
            HandleAddedOrUpdatedAppInfoEntries(newAppInfos);

            HandleRemovedAppInfoEntries(newAppInfos);
        }

        private void HandleRemovedAppInfoEntries(Dictionary<string, AppInfo> newAppInfoDictionary)
        {
            var removedAppInfoEntries = new List<KeyValuePair<string, AppInfo>>();

            lock (lockObject)
            {
                // This selects keys missing from the new read. For example, with old keys {A, B}
                // and new keys {B, C}, C is reported as added first, then A is removed here and
                // reported as removed.
                removedAppInfoEntries = appInfoDictionary.Where(entry => !newAppInfoDictionary.ContainsKey(entry.Key)).ToList();

                removedAppInfoEntries.ForEach(entry => appInfoDictionary.Remove(entry.Key));
            }

            // Handlers run without holding the snapshot lock, so they can call GetAppInfos from
            // another thread without waiting on this update.
            removedAppInfoEntries.ForEach(entry => AppInfoRemoved.SafeInvoke(this, new AppInfoEventArgs(entry.Value)));
        }

        private void HandleAddedOrUpdatedAppInfoEntries(Dictionary<string, AppInfo> newAppInfoDictionary)
        {
            var updatedEntries = new List<AppInfoChangeEventArgs>();
            var addedEntries = new List<AppInfoEventArgs>();

            lock (lockObject)
            {
                if (appInfoDictionary == null)
                {
                    // No caller has read the apps yet, so this read is the first snapshot and
                    // raises no events.
                    appInfoDictionary = newAppInfoDictionary;
                    return;
                }

                foreach (var newAppInfoEntry in newAppInfoDictionary)
                {
                    AppInfo oldAppInfo;
                    if (appInfoDictionary.TryGetValue(newAppInfoEntry.Key, out oldAppInfo))
                    {
                        // Uses AppInfo.Equals. An entry that reads back equal to the stored one is
                        // left in place and raises no event.
                        if (!oldAppInfo.Equals(newAppInfoEntry.Value))
                        {
                            appInfoDictionary[newAppInfoEntry.Key] = newAppInfoEntry.Value;
                            updatedEntries.Add(new AppInfoChangeEventArgs(oldAppInfo, newAppInfoEntry.Value));
                        }
                    }
                    else
                    {
                        appInfoDictionary.Add(newAppInfoEntry.Key, newAppInfoEntry.Value);
                        addedEntries.Add(new AppInfoEventArgs(newAppInfoEntry.Value));
                    }
                }
            }

            // fire events outside the lock
            updatedEntries.ForEach(e => AppInfoChanged.SafeInvoke(this, e));
            addedEntries.ForEach(e => AppInfoAdded.SafeInvoke(this, e));
        }

        #region IDisposable implementation

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only an explicit Dispose call reaches the monitor disposal; a finalizer-style call
            // with false does nothing.
            if (!disposing)
            {
                return;
            }

            if (registryMonitor != null)
            {
                registryMonitor.Dispose();
            }
        }

        #endregion IDisposable implementation
    }
}
