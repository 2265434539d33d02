/*
 * Queues analytics events for a backend resolved lazily from the Unity container, and forwards
 * heartbeats to it. The public SendEvent turns its arguments into an event name and a "key=value;"
 * message, hands delivery to a background task and returns success at once. The backend is flushed
 * only after it accepts an event. A shared counter of running send tasks goes up before each task
 * is queued and down when it ends, and Dispose blocks until it reaches zero.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Threading;

using Dalrotia.Optimizer.Common.Tools;

using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;

using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public class MixpanelService : HostBaseService, IMixpanelServiceHost, IDisposable
    {
        [Dependency]
        public IUnityContainer Container { get; set; }

        /// <summary>
        /// Cached backend; it stays null until the container has a registration, so GetBackend
        /// tries again on every call until then.
        /// </summary>
        IMixpanelBackend _backend;

        /// <summary>
        /// Number of send tasks queued but not yet finished; changed only through Interlocked and
        /// polled by Dispose.
        /// </summary>
        int _activeSendTasks;

        #region Private Methods

        /// <summary>
        /// Resolves the backend once and reuses it afterwards; while none is registered it returns
        /// null, and callers then skip sending or the heartbeat.
        /// </summary>
        IMixpanelBackend GetBackend()
        {
            if (_backend == null && Container.IsRegistered<IMixpanelBackend>())
            {
                _backend = Container.Resolve<IMixpanelBackend>();
            }

            return _backend;
        }

        /// <summary>
        /// Maps each event enum value to the display name sent to the backend; a value without a
        /// case throws NotImplementedException, and SendEvent's task then still passes through its
        /// finally block, so the counter is lowered.
        /// </summary>
        string GetEventName(MixpanelEventName name)
        {
            switch (name)
            {
                case MixpanelEventName.ShowScreen:
                    return "Show Screen";
                case MixpanelEventName.ButtonClick:
                    return "Button Click";
                case MixpanelEventName.AppOpened:
                    return "App Opened";
                case MixpanelEventName.ErrorReport:
                    return "Error Report";
                case MixpanelEventName.AdvertismentShow:
                    return "Advertisment Show";
                case MixpanelEventName.AdvertismentClick:
                    return "Advertisment Click";
                case MixpanelEventName.General:
                    return "General";
                case MixpanelEventName.ActiveProduct:
                    return "Active Product";
                case MixpanelEventName.Optimized:
                    return "Optimized";
                default:
                    throw new NotImplementedException(String.Format("{0} is not implemented", name));
            }    
        }

        /// <summary>
        /// None becomes an empty string and any other key becomes its enum member name; SendEvent
        /// already drops None entries before calling this.
        /// </summary>
        string GetEventKey(MixpanelEventKey key)
        {
            if (key == MixpanelEventKey.None)
            {
                return String.Empty;
            }
            else
            {
                return key.ToString();
            }
        }

        void SendEvent(MixpanelEventName name, Dictionary<MixpanelEventKey, string> parameters)
        {
            // Counted before the task is queued, so a Dispose that runs before the task starts
            // still waits for it.
            Interlocked.Increment(ref _activeSendTasks);

            // The task name is "SendEvent", because GetCurrentMethod is evaluated here and not
            // inside the lambda.
            TaskFactory.Start(MethodBase.GetCurrentMethod().Name, () =>
                {
                    try
                    {
                        string eventName = GetEventName(name);

                        StringBuilder message = new StringBuilder();
                        try
                        {
                            // Adds one "key=value;" pair per entry, e.g. two entries give
                            // "A=1;B=2;"; a null dictionary or any other exception here logs the
                            // error and abandons the event.
                            foreach (var param in parameters)
                            {
                                if (param.Key != MixpanelEventKey.None)
                                {
                                    message.AppendFormat("{0}={1};", GetEventKey(param.Key), param.Value);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Error(LogModule.LogModuleMixpanel, String.Format("Can''t parse parameter list of the event {0}, error = {1}", name, ex.Message));
                            return;
                        }

                        Log.Verbose(LogModule.LogModuleMixpanel, String.Format("Sending event {0}, {1}", eventName, message));
                        try
                        {
                            var backend = GetBackend();
                            // A return of 0 from NewEvent counts as accepted and triggers a flush;
                            // any other value, or a missing backend, only logs a warning.
                            if (backend != null && backend.NewEvent(eventName, message.ToString()) == 0)
                            {
                                Log.Verbose(LogModule.LogModuleMixpanel, "Flushing events");
                                backend.FlushEvents();
                            }
                            else
                            {
                                Log.Warning(LogModule.LogModuleMixpanel, "Sending event " + eventName + " failed");
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Error(LogModule.LogModuleMixpanel, "Unknown error while sending event " + eventName + ": " + ex.Message);
                        }
                    }
                    finally
                    {
                        // Runs on every path, including the early return above, so each queued
                        // task lowers the counter exactly once.
                        Interlocked.Decrement(ref _activeSendTasks);
                    }
                }, null);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Reports Success as soon as the task is queued; delivery failures appear only in the log.
        /// </summary>
        public DefaultResponse SendEvent(MixpanelSendEventArgs args)
        {
            SendEvent(args.Name, args.GetParameters());
            return new DefaultResponse
            {
                Response = EResponse.Success
            };
        }

        /// <summary>
        /// Also returns Success when no backend is registered; it returns Fail only if the
        /// backend's Heartbeat throws.
        /// </summary>
        public DefaultResponse Heartbeat()
        {
            try
            {
                var backend = GetBackend();
                if (backend != null)
                {
                    Log.Verbose(LogModule.LogModuleMixpanel, "Updating heartbeat");
                    backend.Heartbeat();
                }
            }
            catch (Exception ex)
            {
                Log.Warning(LogModule.LogModuleMixpanel, "Heartbeat update failed: " + ex.Message);
                return new DefaultResponse
                {
                    Response = EResponse.Fail
                };
            }

            return new DefaultResponse
            {
                Response = EResponse.Success
            };
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Polls every 100 ms and returns only once the counter reads zero, so events already
        /// queued get their chance to be sent.
        /// </summary>
        public void Dispose()
        {
            if (_activeSendTasks > 0)
            {
                Log.Verbose(LogModule.LogModuleMixpanel, "Waiting for all send tasks finished ...");

                while (_activeSendTasks > 0)
                {
                    Thread.Sleep(100);
                }

                Log.Verbose(LogModule.LogModuleMixpanel, "All send tasks are finished");
            }
        }

        #endregion
    }
}
