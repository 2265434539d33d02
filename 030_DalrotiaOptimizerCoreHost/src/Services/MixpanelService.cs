/*
 * Sends analytics events to an IMixpanelBackend that is resolved lazily from the Unity container.
 * The public SendEvent returns success at once and queues a background task. That task maps the
 * event enum to its display name, builds a "key=value;" parameter string and passes both to the
 * backend, flushing when the backend returns zero. _activeSendTasks counts tasks in flight, and
 * Dispose blocks until it drops to zero. Heartbeat calls the backend synchronously.
 */
using System;
using System.Threading;

using Microsoft.Practices.Unity;

using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Common.Native;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Core.Common.Library;
using System.Text;
using System.Collections.Generic;
using System.Reflection;

namespace Dalrotia.Optimizer.Core.Host.Services
{
    public class MixpanelService : HostBaseService, IMixpanelServiceHost, IMixpanelServiceBase, IDisposable
    {
        [Dependency]
        public IUnityContainer Container { get; set; }

        /// <summary>
        /// Cached after the first successful resolve; if no backend is registered it stays null and
        /// the lookup is repeated on every call.
        /// </summary>
        private IMixpanelBackend _backend = null;
        /// <summary>
        /// Incremented before each task is queued and decremented in its finally block, so it
        /// counts tasks queued but not yet finished.
        /// </summary>
        private int _activeSendTasks = 0;

        private IMixpanelBackend GetBackend()
        {
            if (_backend == null)
            {
                if (Container.IsRegistered<IMixpanelBackend>())
                {
                    _backend = Container.Resolve<IMixpanelBackend>();
                }
            }

            return _backend;
        }

        private string GetEventName(MixpanelEventName name)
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
                default:
                    // Thrown inside the send task with no matching catch, so it escapes the task
                    // body; the finally block still decrements the counter.
                    throw new NotImplementedException(String.Format("{0} is not implemented", name));
            }
        }

        private string GetEventKey(MixpanelEventKey key)
        {
            return (key == MixpanelEventKey.Empty) ? string.Empty : key.ToString();
        }

        private void SendEvent(MixpanelEventName name, Dictionary<MixpanelEventKey, string> parameters)
        {
            // Counting before Start means a Dispose that runs right after this call already sees
            // the pending task and waits for it.
            Interlocked.Increment(ref _activeSendTasks);

            TaskFactory.Start(MethodBase.GetCurrentMethod().Name, () =>
            {
                try
                {
                    var strName = GetEventName(name);
                    var strParam = new StringBuilder();

                    try
                    {
                        foreach (var parameter in parameters)
                        {
                            // Entries with the Empty key are skipped; every other pair is appended
                            // as name=value; with a trailing semicolon and the value unescaped.
                            if (parameter.Key != MixpanelEventKey.Empty)
                            {
                                strParam.AppendFormat("{0}={1};", GetEventKey(parameter.Key), parameter.Value);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(LogModule.DATA, String.Format("Can''t parse parameter list of the event {0}, error = {1}", name, ex.Message));
                        // A failure while building the parameters drops the event without
                        // contacting the backend; the outer finally still runs.
                        return;
                    }

                    Log.Verbose(LogModule.DATA, String.Format("Sending event {0}, {1}", strName, strParam.ToString()));

                    try
                    {
                        var backend = GetBackend();
                        // A zero return counts as accepted and triggers an immediate flush. A
                        // missing backend or any other return value only logs a warning.
                        if (backend != null && backend.NewEvent(strName, strParam.ToString()) == 0)
                        {
                            Log.Verbose(LogModule.DATA, "Flushing events");
                            backend.FlushEvents();
                        }
                        else
                        {
                            Log.Warning(LogModule.DATA, "Sending event " + strName + " failed");
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(LogModule.DATA, "Unknown error while sending event " + strName + ": " + ex.Message);
                    }
                }
                finally
                {
                    Interlocked.Decrement(ref _activeSendTasks);
                }
            });
        }

        public DefaultResponse SendEvent(MixpanelSendEventArgs args)
        {
            // Success is reported before the event is sent; delivery failures appear only in the
            // log.
            SendEvent(args.Name, args.GetParameters());
            return new DefaultResponse() { Response = EResponse.Success };
        }

        /// <summary>
        /// Runs on the caller's thread, unlike SendEvent, and turns any exception into an Error
        /// response.
        /// </summary>
        public DefaultResponse Heartbeat()
        {
            try
            {
                var backend = GetBackend();
                if (backend != null)
                {
                    Log.Verbose(LogModule.DATA, "Updating heartbeat");
                    backend.Heartbeat();
                }
                return new DefaultResponse() { Response = EResponse.Success };
            }
            catch (Exception ex)
            {
                Log.Warning(LogModule.DATA, "Heartbeat update failed: " + ex.Message);
                return new DefaultResponse() { Response = EResponse.Error };
            }
        }

        public void Dispose()
        {
            // Polls every 100 ms with no timeout, so disposal waits as long as any send task is
            // still running.
            if (_activeSendTasks > 0)
            {
                Log.Verbose(LogModule.DATA, "Waiting for all send tasks finished ...");
                while (_activeSendTasks > 0)
                {
                    Thread.Sleep(100);
                }

                Log.Verbose(LogModule.DATA, "All send tasks are finished");
            }
        }
    }
}
