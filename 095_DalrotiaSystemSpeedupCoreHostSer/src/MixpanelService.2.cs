/*
 * Forwards analytics events to a backend resolved from the Unity container, sending each one on a
 * background task. A public SendEvent converts the request into an event name and a "key=value;"
 * parameter string, then the task hands them to the backend and flushes on success. A shared
 * counter of in-flight sends is raised before each task starts and lowered when it ends, and
 * Dispose polls it so that shutdown waits for pending sends. Heartbeat calls the backend
 * synchronously.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Threading;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Microsoft.Practices.Unity;
using Dalrotia.Optimizer.Common.Tools;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public partial class MixpanelService : HostBaseService
    {
        public IUnityContainer Container { get; set; }

        /// <summary>
        /// Lazily resolves and caches the backend; returns null, and retries next time, while none
        /// is registered.
        /// </summary>
        private IMixpanelBackend GetBackend()
        {
            if (_backend == null && Container.IsRegistered<IMixpanelBackend>())
            {
                _backend = Container.Resolve<IMixpanelBackend>();
            }

            return _backend;
        }

        /// <summary>
        /// Maps each event enum value to the display name sent to the backend; any value without a
        /// case throws, which happens inside the background task.
        /// </summary>
        private string GetEventName(MixpanelEventName name)
        {
            switch (name)
            {
                case MixpanelEventName.ScreenShow:
                    return "Show Screen";
                case MixpanelEventName.ButtonClick:
                    return "Button Click";
                case MixpanelEventName.AppOpen:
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
                default:
                    throw new NotImplementedException(String.Format("{0} is not implemented", name));
            }
        }

        /// <summary>
        /// Unknown maps to an empty string; every other key is sent under its enum member name.
        /// </summary>
        private string GetEventKey(MixpanelEventKey key)
        {
            if (key == MixpanelEventKey.Unknown)
            {
                return String.Empty;
            }

            return key.ToString();
        }

        private void SendEvent(MixpanelEventName name, Dictionary<MixpanelEventKey, string> parameters)
        {
            // The counter is raised before the task is queued so Dispose cannot see zero while
            // this send is still pending.
            Interlocked.Increment(ref _activeSendTasks);

            TaskFactory.Start(MethodBase.GetCurrentMethod().Name, () =>
                {
                    try
                    {
                        var eventName = GetEventName(name);

                        var eventParameters = new StringBuilder();

                        try
                        {
                            // Entries keyed Unknown are skipped; two entries with keys A and B and
                            // values x and y produce "A=x;B=y;".
                            foreach (var item in parameters)
                            {
                                if (item.Key != MixpanelEventKey.Unknown)
                                {
                                    eventParameters.AppendFormat("{0}={1};",
                                                                GetEventKey(item.Key),
                                                                item.Value);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            //Collection could be changed while we're iterating it
                            Log.Error(LogModule.Mix,
                                      string.Format("Can''t parse parameter list of the event {0}, error = {1}",
                                                    name, e.Message));

                            // Returning here skips the send, but the finally below still lowers
                            // the counter.
                            return;
                        }

                        Log.Verbose(LogModule.Mix, String.Format("Sending event {0}, {1}", eventName, eventParameters));

                        try
                        {

                            var backend = GetBackend();
                            // A NewEvent result of 0 is treated as success and triggers a flush;
                            // any other result, or no backend, only logs a warning.
                            if (backend != null && backend.NewEvent(eventName, eventParameters.ToString()) == 0)
                            {
                                Log.Verbose(LogModule.Mix, "Flushing events");
                                backend.FlushEvents();
                            }
                            else
                            {
                                Log.Warning(LogModule.Mix, "Sending event " + eventName + " failed");
                            }
                        }
                        catch (Exception e)
                        {
                            Log.Error(LogModule.Mix, "Unknown error while sending event " + eventName + ": " + e.Message);
                        }
                    }
                    finally
                    {
                        // Runs on every exit path of the task, including an exception from
                        // GetEventName, keeping the counter balanced.
                        Interlocked.Decrement(ref _activeSendTasks);
                    }
                });
        }

        /// <summary>
        /// Replies OK as soon as the task is queued, so the caller never learns whether the event
        /// reached the backend.
        /// </summary>
        public DefaultResponse SendEvent(MixpanelSendEventArgs args)
        {
            SendEvent(args.Name, args.GetParameters());

            return new DefaultResponse 
            {
                Response = EResponse.OK
            };
        }

        /// <summary>
        /// An unavailable backend still yields OK; only an exception from the backend call produces
        /// Error.
        /// </summary>
        public DefaultResponse Heartbeat()
        {
            try
            {
                var backend = GetBackend();
                if (backend != null)
                {
                    Log.Verbose(LogModule.Mix, "Updating heartbeat");
                    backend.Heartbeat();
                }
            }
            catch (Exception e)
            {
                //non fatal, things can go wrong (like the service is temporarily down ...)
                Log.Warning(LogModule.Mix, "Heartbeat update failed: " + e.Message);
                return new DefaultResponse
                {
                    Response = EResponse.Error
                };
            }

            return new DefaultResponse
            {
                Response = EResponse.OK
            };
        }


        /// <summary>
        /// Blocks by polling every 100 ms with no timeout until every background send has lowered
        /// the counter.
        /// </summary>
        public void Dispose()
        {
            if (_activeSendTasks > 0)
            {
                Log.Verbose(LogModule.Mix, "Waiting for all send tasks finished ...");
                while (_activeSendTasks > 0)
                {
                    Thread.Sleep(100);
                }
                Log.Verbose(LogModule.Mix, "All send tasks are finished");
            }
        }
    }
}
