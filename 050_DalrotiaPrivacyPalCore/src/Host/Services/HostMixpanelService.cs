/*
 * Passes analytics events and heartbeats to an IMixpanelBackend that is resolved from the Unity
 * container on first use. The public SendEvent returns OK at once, and the private overload builds
 * a "key=value;" parameter string on a background task, sends it, and flushes when the backend
 * returns 0. If no backend is registered, events are logged as failed and heartbeats return OK.
 * GetEventName turns the enum into display names.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using Dalrotia.PrivacyPal.Core.BackendInterfaces;
using Dalrotia.PrivacyPal.Core.CommonUtils;
using Dalrotia.PrivacyPal.Core.Contracts;
using Dalrotia.Optimizer.Common.Tools;
using Microsoft.Practices.Unity;

namespace Dalrotia.PrivacyPal.Core.Host.Services
{
    public class HostMixpanelService : HostBaseService, IMixpanelServiceHost
    {
        #region Properties
        
        [Dependency]
        public IUnityContainer Container { get; set; }
        
        #endregion

        #region Variables

        /// <summary>
        /// Cached after the first successful resolve; it stays null while nothing is registered, so
        /// each later call tries again.
        /// </summary>
        private IMixpanelBackend _backend;

        #endregion

        #region Methods

        private IMixpanelBackend GetBackend()
        {
            // Resolves only when a backend is registered, so the method returns null instead of
            // throwing.
            if (_backend == null && Container.IsRegistered<IMixpanelBackend>())
            {
                _backend = Container.Resolve<IMixpanelBackend>();
            }

            return _backend;
        }

        private void SendEvent(MixpanelEventName name, Dictionary<MixpanelEventKey, string> parameters)
        {
            // The work runs on a task named after this method, so the caller does not wait and
            // failures are only logged.
            TaskFactory.Start(MethodBase.GetCurrentMethod().Name,
                () => 
                { 
                    // GetEventName runs before either try block, so its NotImplementedException
                    // for an unmapped name is not caught by this lambda's handlers.
                    string eventName = GetEventName(name);
                    StringBuilder eventParameters = new StringBuilder();
                    try
                    {
                        foreach (var param in parameters)
                        {
                            // Entries with the Unknown key are dropped: {A:"x", Unknown:"y"} gives
                            // "A=x;".
                            if (param.Key != MixpanelEventKey.Unknown)
                            {
                                eventParameters.AppendFormat("{0}={1};", GetEventKey(param.Key), param.Value);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(LogModule.MixpanelHostService, String.Format("Can't parse parameter list of the event {0}, error = {1}", name, ex.Message));
                        return;
                    }

                    Log.Verbose(LogModule.MixpanelHostService, String.Format("Sending event {0}, {1}", eventName, eventParameters));
                    try
                    {
                        IMixpanelBackend backend = GetBackend();
                        // A 0 result counts as success and flushes after every event; a missing
                        // backend or any other result logs a warning.
                        if (backend != null && backend.NewEvent(eventName, eventParameters.ToString()) == 0)
                        {
                            Log.Verbose(LogModule.MixpanelHostService, "Flushing events");
                            backend.FlushEvents();
                        }
                        else
                        {
                            Log.Warning(LogModule.MixpanelHostService, "Sending event " + eventName + " failed");
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(LogModule.MixpanelHostService, "Unknown error while sending event " + eventName + ": " + ex.Message);
                        return;
                    }
                }, 
                null);
        }

        private string GetEventKey(MixpanelEventKey key)
        {
            if (key == MixpanelEventKey.Unknown)
            {
                // SendEvent already skips Unknown keys, so this branch is not reached from there.
                return String.Empty;
            }
            else
            {
                return key.ToString();
            }
        }

        private string GetEventName(MixpanelEventName name)
        {
            switch(name)
            {
                case MixpanelEventName.ScreenView:
                    return "Show Screen";
                case MixpanelEventName.ButtonClick:
                    return "Button Click";
                case MixpanelEventName.AppOpened:
                    return "App Opened";
                case MixpanelEventName.ErrorReporting:
                    return "Error Report";
                case MixpanelEventName.General:
                    return "General";
				case MixpanelEventName.ActiveProduct:
                    return "Active Product";
				// Any name not listed above throws.
				default:
                    throw new NotImplementedException(String.Format("{0} is not implemented", name));
            }
        }

        #endregion
        
        #region Contract methods
        
        public DefaultResponse SendEvent(MixpanelSendEventArgs args)
        {
            // Returns OK whatever the background send later does.
            SendEvent(args.Name, args.GetParameters());

            return new DefaultResponse() { Response = EResponse.OK };
        }

        public DefaultResponse Heartbeat()
        {
            try
            {
                IMixpanelBackend backend = GetBackend();

                // With no backend registered, nothing is done and the method still returns OK.
                if (backend != null)
                {
                    Log.Verbose(LogModule.MixpanelHostService, "Updating heartbeat");
                    backend.Heartbeat();
                }
            }
            catch(Exception ex)
            {
                Log.Warning(LogModule.MixpanelHostService, "Heartbeat update failed: " + ex.Message);

                // Only an exception from resolving or from the backend's Heartbeat gives Faulted.
                return new DefaultResponse() { Response = EResponse.Faulted };
            }     

            return new DefaultResponse() { Response = EResponse.OK };
        }

        #endregion
    }
}
