/*
 * Tracks system changes through an ISystemChangesWatcher and reads recorded changes back from one
 * database table through the injected DatabaseService. Init must run first: until it sets the
 * watcher, Start, Stop and Update do nothing and Active returns false, and until it sets the table
 * and column names GetChanges returns null. Start and Stop switch the watcher on a task from
 * TaskFactory and wait for that task only when async is false. Subclasses share SkipEventId and
 * LockCount, which IgnoreEvent and LockChanges update atomically, and raise DbUpdated through
 * OnDbUpdate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Host.Database;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Database;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public abstract class ChangesServiceBase : ISystemChangesService, IDisposable
    {
        /// <summary>
        /// Page size for unfiltered reads in GetChanges: each call covers at most this many
        /// consecutive Id values.
        /// </summary>
        private const int maxNumOfItems = 10000;
        // ReSharper disable once InconsistentNaming
        protected int SkipEventId;
        // ReSharper disable once InconsistentNaming
        protected int LockCount;
        private ISystemChangesWatcher _watcher;
        private string _changeColumnName;
        private string _tableName;
        public event EventHandler DbUpdated;

        [Dependency]
        public IDatabaseService DatabaseService { get; set; }

        [Dependency]
        public ISettingsService SettingsService { get; set; }

        public void Init(ISystemChangesWatcher watcher, string tableName, string changeColumnName)
        {
            _watcher = watcher;
            _tableName = tableName;
            _changeColumnName = changeColumnName;
        }

        /// <summary>
        /// The finalizer requests the watcher to be disabled without waiting, so an object not
        /// disposed still stops watching.
        /// </summary>
        ~ChangesServiceBase()
        {
            Stop(true);
        }

        protected virtual void OnDbUpdate(EventArgs e)
        {
            EventHandler handler = DbUpdated;
            handler?.Invoke(this, e);
        }

        /// <summary>
        /// The path is assigned before Enabled is set, so the watcher is enabled on the new path; a
        /// null path is assigned as it is.
        /// </summary>
        public virtual void Start(bool async, string path = null)
        {
            if (_watcher == null)
                return;

            System.Threading.Tasks.Task task = TaskFactory.Start("Enable watcher", () =>
            {
                _watcher.Path = path;
                _watcher.Enabled = true;
            });

            if (!async)
            {
                task.Wait();
            }
        }

        public virtual void Stop(bool async)
        {
            if (_watcher == null)
                return;
            System.Threading.Tasks.Task task = TaskFactory.Start("Disable watcher", () =>
            {
                _watcher.Enabled = false;
            });

            if (!async)
            {
                task.Wait();
            }
        }

        /// <summary>
        /// With flags 0, returns one page of rows by Id range; for example, startIndex 1 selects Id
        /// &gt;= 1 and Id &lt; 10001. Any other flags value selects rows whose change column equals
        /// that number, without paging.
        /// </summary>
        public virtual IEnumerable<object> GetChanges(int flags, int startIndex = 0)
        {
            if (string.IsNullOrEmpty(_tableName) || string.IsNullOrEmpty(_changeColumnName))
                return null;
            if (flags == 0)
            {
                return DatabaseService.Select(_tableName,
                    new Dictionary<string, string>
                    {
                        {"Id >= ", "?" + startIndex},
                        {"Id < ", "?" + (startIndex + maxNumOfItems)}
                    });
            }

            return DatabaseService.Select(_tableName,
                    new Dictionary<string, string>
                    {
                        {_changeColumnName, flags.ToString()}
                    });
        }

        public virtual void ClearChanges()
        {
            if (string.IsNullOrEmpty(_tableName))
                return;
            DatabaseService.Clear(_tableName);
        }

        public virtual bool Active()
        {
            return _watcher != null && _watcher.Enabled;
        }

        /// <summary>
        /// Stops synchronously so the watcher is disabled before returning, then suppresses the
        /// finalizer, which would otherwise request the same stop again.
        /// </summary>
        public void Dispose()
        {
            Stop(false);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Brings the watcher in line with the MergeScan setting. It starts the watcher on its
        /// current path when the setting is Yes and the watcher is inactive. It stops the watcher
        /// when the setting is not Yes and the watcher is active, and otherwise leaves it
        /// unchanged.
        /// </summary>
        public void Update(bool async)
        {
            if (_watcher == null)
                return;
            bool duChangeEnabled = SettingsService.GetValue(new SettingsGetArgs { Section = SettingsSections.Scanner, Key = ScannerKeys.MergeScan, Default = Defaults.MergeScan }).Value == DefaultValue.Yes;

            if (duChangeEnabled && !Active())
                Start(async, _watcher.Path);

            if (!duChangeEnabled && Active())
                Stop(async);
        }

        public abstract void Clear();

        public long CountChanges()
        {
            // An empty condition dictionary is passed so every row of the table is counted.
            return DatabaseService.SelectCount(_tableName, new Dictionary<string, string>());
        }

        public virtual void LockChanges(bool isLocked)
        {
            // Interlocked updates the count in place, so concurrent changes are not lost.
            if (isLocked) System.Threading.Interlocked.Increment(ref LockCount);
            else System.Threading.Interlocked.Decrement(ref LockCount);
        }

        /// <summary>
        /// Replaces any previously ignored event id; subclasses compare incoming events against it.
        /// </summary>
        public void IgnoreEvent(int eventId)
        {
            System.Threading.Interlocked.Exchange(ref SkipEventId, eventId);
        }
    }
}
