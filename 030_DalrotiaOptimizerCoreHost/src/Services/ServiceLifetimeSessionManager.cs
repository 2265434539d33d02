/*
 * Counts open sessions and, when the last one closes, tears down the services held by registered
 * Unity lifetime managers. Register records each manager together with its current value. Release
 * first stops every pipe service, then strips the values from the managers and queues them for
 * disposal, either at once or, for session-controlled managers, when they raise OnRelease. CleanUp
 * disposes and forgets the queued entries, then forces a full garbage collection. _managers and
 * _toRemove are each guarded by a lock on the collection itself.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Infrastructure.Communication.Pipes;
using Microsoft.Practices.Unity;

#endregion

namespace Dalrotia.Optimizer.Core.Host.Services
{
    public class ServiceLifetimeSessionManager : IServiceLifetimeSession
    {
        /// <summary>
        /// Keeps the instance each manager held when registered, so CleanUp can still dispose it
        /// after RemoveValue has cleared the manager.
        /// </summary>
        private readonly Dictionary<LifetimeManager, object> _managers = new Dictionary<LifetimeManager, object>();
        /// <summary>
        /// Managers waiting for CleanUp; CleanUp swaps in a fresh list under the lock, so marks
        /// made while it runs go to the next pass.
        /// </summary>
        private List<LifetimeManager> _toRemove = new List<LifetimeManager>();

        private int _openedSessions;
        /// <summary>
        /// True only while Release walks the managers, so an OnRelease raised during that walk only
        /// marks the manager and leaves the work to the single CleanUp at the end of Release.
        /// </summary>
        private bool _releasing;

        public void OpenSession()
        {
            Log.Spam(LogModule.Host, "Session opened");

            _openedSessions++;
        }

        public void CloseSession()
        {
            Log.Spam(LogModule.Host, "Session closed");

            _openedSessions--;

            // Release runs when the count reaches zero; since the count is not clamped, every
            // further close below zero runs it again.
            if (_openedSessions <= 0)
            {
                Release();
            }
        }

        public void Register(LifetimeManager manager)
        {
            // GetValue() is dereferenced for the log, so the manager must already hold a value.
            Log.Spam(LogModule.Host, "Registering service: " + manager.GetValue().GetType().Name);

            lock (_managers)
            {
                // Registering the same manager again overwrites its stored value, keeping one
                // entry per manager.
                if (!_managers.ContainsKey(manager))
                {
                    _managers.Add(manager, manager.GetValue());
                }
                else
                {
                    _managers[manager] = manager.GetValue();
                }
            }
        }

        private void Release()
        {
            _releasing = true;
            lock (_managers)
            {
                // Every pipe service is stopped in a pass of its own before any manager drops its
                // value; both passes walk the dictionary's enumeration order backwards.
                foreach (var item in _managers.Reverse())
                {
                    var service = item.Value;
                    if (service is IHostPipeService)
                    {
                        Log.Spam(LogModule.Host, "Stopping service: " + service.GetType().Name);

                        ((IHostPipeService)service).Stop();
                    }
                }

                foreach (var manager in _managers.Reverse())
                {
                    var lifetimeManager = manager.Key;
                    Log.Spam(LogModule.Host, "Releasing service: " + manager);

                    // Session-controlled managers are queued only when they raise OnRelease; every
                    // other manager is queued here at once.
                    if (lifetimeManager is SessionControlledLifetimeManager)
                    {
                        (lifetimeManager as SessionControlledLifetimeManager).OnRelease += ServiceLifetimeSessionManager_OnRelease;
                    }
                    else
                    {
                        MarkForCleanup(lifetimeManager);
                    }

                    lifetimeManager.RemoveValue();
                }
            }

            _releasing = false;

            // Runs after _releasing is reset, so it handles everything queued during the walk in
            // one pass.
            CleanUp();
        }

        public void CleanUp()
        {
            List<LifetimeManager> list;
            lock (_toRemove)
            {
                list = _toRemove;
                _toRemove = new List<LifetimeManager>();
            }

            Log.Spam(LogModule.Host, "Releasing memory");

            foreach (var lifetimeManager in list)
            {
                // Entries already gone from _managers are skipped, so a manager queued twice is
                // disposed only once.
                lock (_managers)
                {
                    if (_managers.ContainsKey(lifetimeManager))
                    {
                        var item = _managers[lifetimeManager];
                        Log.Spam(LogModule.Host, "Releasing service: " + item.GetType().Name);

                        if (item is IDisposable)
                        {
                            ((IDisposable)item).Dispose();
                        }

                        _managers.Remove(lifetimeManager);
                    }
                }
            }

            list.Clear();

            // A forced full collection follows every cleanup, even when the list was empty.
            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
        }

        private void MarkForCleanup(LifetimeManager manager)
        {
            lock (_toRemove)
            {
                Log.Spam(LogModule.Host, "MarkForCleanup " + manager);

                _toRemove.Add(manager);
            }
        }

        private void ServiceLifetimeSessionManager_OnRelease(SessionControlledLifetimeManager manager)
        {
            // Unsubscribing first makes each manager trigger this handler at most once.
            manager.OnRelease -= ServiceLifetimeSessionManager_OnRelease;

            MarkForCleanup(manager);

            // Outside Release, the cleanup is handed to TaskFactory.Start under a name built from
            // the manager.
            if (!_releasing)
            {
                var name = "Remove manager " + manager;
                TaskFactory.Start(name, CleanUp, null);
            }
        }

        public bool IsRegistered<TT>()
        {
            lock (_managers)
            {
                // Tests each manager's current value rather than the stored one, so a manager
                // whose value was removed no longer counts here.
                if (_managers.Any(item => item.Key.GetValue() is TT))
                {
                    return true;
                }
            }

            lock (_toRemove)
            {
                // Managers queued but not yet cleaned up still count as registered while their
                // value is of type TT.
                if (_toRemove.Any(item => item.GetValue() is TT))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
