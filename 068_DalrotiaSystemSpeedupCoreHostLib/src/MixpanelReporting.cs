/*
 * Sends analytics events through a COM object created from a fixed class ID. SendEvent names the
 * event, copies any properties onto it, logs it and sends it, and SendError wraps that for error
 * reports.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using SpeedupInterface;

namespace Dalrotia.SystemSpeedup.Core.Host.Library {
    public class MixpanelReporting
    {
        public enum Events
        {
            Error,
        };

        public static void SendEvent(Events e,  System.Collections.Generic.Dictionary<string, string> properties = null)
        {

            // Each call creates a new instance from the CLSID, so no event object is reused
            // between sends.
            IMixpanelEvent eventInfo = (MixpanelEvent)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("8B163343-65B6-4183-8844-23EDF1F11479"))); ;
            // The enum name is appended, so Events.Error becomes the event name "Speedup Error".
            eventInfo.EventName = "Speedup " + e.ToString();
            if (properties != null)
            {
                foreach (var p in properties)
                {
                    eventInfo.AddProperty(p.Key, p.Value);
                }
            }

            Log.Info(LogModule.Mixpanel, "Send event report: " + e, false);
            eventInfo.Send();
        }

        public static void SendError(string message)
        {
            Log.Error(LogModule.Mixpanel, "Send error: " + message);
            // The process name goes with the message, so reports from different processes can be
            // told apart.
            var properties = new System.Collections.Generic.Dictionary<string, string>();
            properties.Add("Process", Process.GetCurrentProcess().ProcessName);
            properties.Add("Message", message);
            SendEvent(Events.Error, properties);
        }
    }

}
