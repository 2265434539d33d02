/*
 * Counts open sessions and, when the last one closes, stops and releases every service whose
 * lifetime manager was registered here. Register records each manager together with its current
 * value. Release first stops pipe services and then clears each manager's value: plain managers go
 * straight to a pending-removal list, while session-controlled ones join it only when they raise
 * OnRelease. CleanUp drains that list, disposing the stored services, dropping them from the
 * registry and forcing a full garbage collection. Separate locks guard the registry and the
 * pending list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Practices.Unity;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Pipes;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public class ServiceLifetimeSessionManager : IServiceLifetimeSession
    {
        /// <summary>
        /// Maps each lifetime manager to the value it held when registered, so the instance can
        /// still be stopped or disposed after the manager's own value is removed.
        /// </summary>
        readonly Dictionary<LifetimeManager, object> _managers = new Dictionary<LifetimeManager, object>();
        private List<LifetimeManager> _toRemove = new List<LifetimeManager>();
        private int _openedSessions = 0;
        private bool _releasing = false;

        public void OpenSession()
        {
            Log.Spam(LogModule.Host, "Session opened");
            _openedSessions++;
        }

        public void CloseSession()
        {
            Log.Spam(LogModule.Host, "Session closed");
            _openedSessions--;
            // For example, two OpenSession calls followed by two CloseSession calls take the count
            // from 2 to 1 to 0, and only the second close triggers Release.
            if (_openedSessions <= 0)
            {
                Release();
            }
        }

        public void Register(LifetimeManager manager)
        {
            Log.Spam(LogModule.Host, "Registering service: " + manager.GetValue().GetType().Name);
            lock (_managers)
            {
                if (!_managers.ContainsKey(manager))
                {
                    _managers.Add(manager, manager.GetValue());
                }
                else
                {
                    // Registering the same manager again overwrites the stored value with its
                    // current one.
                    _managers[manager] = manager.GetValue();
                }   
            }
        }

        private void Release()
        {
            _releasing = true;
            lock (_managers)
            {
                // Every pipe service is stopped in this first pass, walking the registry in
                // reverse enumeration order, before the second pass removes any value.
                foreach (var pair in _managers.Reverse())
                {
                    var service = pair.Value;
                    if (service is IHostPipeService)
                    {
                        Log.Spam(LogModule.Host, "Stopping service: " + service.GetType().Name);
                        (service as IHostPipeService).Stop();
                    }
                }

                foreach (var pair in _managers.Reverse())
                {
                    var manager = pair.Key;
                    Log.Spam(LogModule.Host, "Releasing service: " + pair);
                    // Session-controlled managers are marked for cleanup only once they report
                    // release through the event, while all others are marked at once.
                    if (manager is SessionControlledLifetimeManager)
                    {
                        (manager as SessionControlledLifetimeManager).OnRelease += ServiceLifetimeSessionManager_OnRelease;
                    }
                    else
                    {
                        MarkForCleanup(manager);
                    }

                    manager.RemoveValue();
                }
            }

            // The flag is reset before CleanUp so that releases reported from now on schedule
            // their own cleanup.
            _releasing = false;
            CleanUp();
        }

        public void CleanUp()
        {
            List<LifetimeManager> toRemove;
            lock (_toRemove)
            {
                // Swapping in a fresh list under the lock lets other threads keep marking managers
                // while this batch is processed.
                toRemove = _toRemove;
                _toRemove = new List<LifetimeManager>();
            }
            Log.Spam(LogModule.Host, "Releasing memory");
            foreach (var manager in toRemove)
            {
                lock (_managers)
                {
                    if (_managers.ContainsKey(manager))
                    {
                        var service = _managers[manager];
                        Log.Spam(LogModule.Host, "Releasing service: " + service.GetType().Name);
                        if (service is IDisposable)
                        {
                            (service as IDisposable).Dispose();
                        }

                        _managers.Remove(manager);
                    }
                }
            }

            toRemove.Clear();
            System.GC.Collect(System.GC.MaxGeneration, System.GCCollectionMode.Forced);
        }

        private void MarkForCleanup(LifetimeManager manager)
        {
            lock (_toRemove)
            {
                Log.Spam(LogModule.Host, "MarkForCleanup "+manager);
                _toRemove.Add(manager);
            }
        }

        private void ServiceLifetimeSessionManager_OnRelease(SessionControlledLifetimeManager manager)
        {
            manager.OnRelease -= ServiceLifetimeSessionManager_OnRelease;
            MarkForCleanup(manager);
            if (!_releasing)
            {
                // During Release, the CleanUp call at its end handles this mark, so a separate
                // background cleanup is scheduled only outside Release.
                Common.Library.TaskFactory.Start("Remove manager " + manager, delegate
                                                                                  {
                                                                                      CleanUp();
                                                                                  });
            }
        }

        public bool IsRegistered<TT>()
        {
            lock (_managers)
            {
                // A type counts as registered while any manager, live or pending removal, still
                // returns a value of that type.
                if (_managers.Any(item => item.Key.GetValue() is TT))
                {
                    return true;
                }
            }
            lock (_toRemove)
            {
                if (_toRemove.Any(item => item.GetValue() is TT))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
