/*
 * Extension methods that turn UI actions into analytics events: each builds a
 * MixpanelSendEventArgs with an event name and one or more key/value pairs and passes it to the
 * service client's SendEvent. Extra pairs are added by appending to the Keys and Values lists
 * together. The static SendEventThroughMaintenanceExe instead launches a separate maintenance
 * executable through the optimizer host, quoting the value for its command line, and logs rather
 * than throws on any exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Common.Tools.OptimizerHostClient;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public static class MixpanelHelper
    {
        public static void SendGeneralEvent(this IMixpanelServiceClient service, string value)
        {
            service.SendEvent(new MixpanelSendEventArgs(MixpanelEventName.General, MixpanelEventKey.Reason, value));
        }

        public static void SendGeneralEvent(this IMixpanelServiceClient service, string reason, string data)
        {
            // The dictionary form carries two pairs in one event: the reason and its extra data.
            service.SendEvent(new MixpanelSendEventArgs(MixpanelEventName.General, new Dictionary<MixpanelEventKey, string>
            {
                {MixpanelEventKey.Reason, reason},
                {MixpanelEventKey.Data, data}
            }));
        }

        public static void SendClickEvent(this IMixpanelServiceClient service, string value)
        {
            service.SendEvent(new MixpanelSendEventArgs(MixpanelEventName.ButtonClick, MixpanelEventKey.Value, value));
        }

        public static void SendClickEvent(this IMixpanelServiceClient service, string value, string source)
        {
            var mixpanelSendEventArgs = new MixpanelSendEventArgs(MixpanelEventName.ButtonClick, MixpanelEventKey.Value, value);
            // Keys and Values are appended together so Source stays at the same index as its
            // value; adding to only one list would misalign every later pair.
            mixpanelSendEventArgs.Keys.Add(MixpanelEventKey.Source);
            mixpanelSendEventArgs.Values.Add(source);

            service.SendEvent(mixpanelSendEventArgs);
        }

        public static void SendUpgradeShowEvent(this IMixpanelServiceClient service, string page)
        {
            // Same "upgrade now" value as the click event below; the Screen event name is what
            // marks it as a display rather than a click.
            var mixpanelSendEventArgs = new MixpanelSendEventArgs(MixpanelEventName.Screen, MixpanelEventKey.Value, "upgrade now");
            mixpanelSendEventArgs.Keys.Add(MixpanelEventKey.Source);
            mixpanelSendEventArgs.Values.Add(page);

            service.SendEvent(mixpanelSendEventArgs);
        }

        public static void SendUpgradeClickEvent(this IMixpanelServiceClient service, string page)
        {
            var mixpanelSendEventArgs = new MixpanelSendEventArgs(MixpanelEventName.ButtonClick, MixpanelEventKey.Value, "upgrade now");
            mixpanelSendEventArgs.Keys.Add(MixpanelEventKey.Source);
            mixpanelSendEventArgs.Values.Add(page);

            service.SendEvent(mixpanelSendEventArgs);
        }

        public static void SendSkipUpgradeClickEvent(this IMixpanelServiceClient service, string page)
        {
            var mixpanelSendEventArgs = new MixpanelSendEventArgs(MixpanelEventName.ButtonClick, MixpanelEventKey.Value, "skip upgrade now");
            mixpanelSendEventArgs.Keys.Add(MixpanelEventKey.Source);
            mixpanelSendEventArgs.Values.Add(page);

            service.SendEvent(mixpanelSendEventArgs);
        }

        public static void SendShowScreenEvent(this IMixpanelServiceClient service, string value)
        {
            service.SendEvent(new MixpanelSendEventArgs(MixpanelEventName.Screen, MixpanelEventKey.Value, value));
        }

        public static void SendAppOpenedEvent(this IMixpanelServiceClient service, string value)
        {
            service.SendEvent(new MixpanelSendEventArgs(MixpanelEventName.AppOpened, MixpanelEventKey.Value, value));
        }

        public static void SendAdvertismentShowEvent(this IMixpanelServiceClient service, string url)
        {
            service.SendEvent(new MixpanelSendEventArgs(MixpanelEventName.AdvertismentShow, MixpanelEventKey.Source, url));
        }

        public static void SendAdvertismentClickEvent(this IMixpanelServiceClient service, string href)
        {
            service.SendEvent(new MixpanelSendEventArgs(MixpanelEventName.AdvertismentClick, MixpanelEventKey.Href, href));
        }

        public static void NotifyFeatureUsed(this IMixpanelServiceClient service, FeatureUsedFeature feature)
        {
            var mixpanelData = FeatureUsedTracker.GetMixpanelData(feature);
            // Features with no analytics mapping yield null and send nothing.
            if (mixpanelData == null)
            {
                return;
            }

            service.SendEvent(new MixpanelSendEventArgs(mixpanelData.EventName, mixpanelData.EventKey, mixpanelData.EventValue));
        }

        public static void SendEventThroughMaintenanceExe(MixpanelEventName eventName, MixpanelEventKey eventKey, string eventValue)
        {
            try
            {
                Log.Verbose(LogModule.SystemSpeedup, string.Format("Sending {0} event with values {1}={2} via maintenance executable", eventName, eventKey, eventValue));
                var optimizerHostCommandsClient = new OptimizerHostCommandsClient();
                // If the host cannot be reached, no event is sent and nothing beyond the verbose
                // line is logged.
                if (optimizerHostCommandsClient.Connect())
                {
                    // The executable is expected in the same folder as the running assembly.
                    var maintenanceExeFullPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), @"Dalrotia.SystemSpeedup.Maintenance.exe");
                    // Doubles any backslashes before a quote and escapes the quote, so the value
                    // survives command-line parsing: a"b becomes a\"b, and a\"b becomes a\\\"b.
                    var escapedValue = Regex.Replace(eventValue ?? string.Empty, @"(\\*)""", @"$1$1\""");
                    // Trailing backslashes are doubled so they do not escape the closing quote
                    // added below: C:\dir\ becomes C:\dir\\, which wrapped in quotes parses back
                    // to C:\dir\.
                    escapedValue = Regex.Replace(escapedValue, @"(\\+)$", @"$1$1");
                    var arguments = string.Format(@"-sendmixpanelevent {0} {1} ""{2}""", eventName, eventKey, escapedValue);

                    // The process id is built from a fixed prefix by the host client, giving each
                    // launch its own id.
                    optimizerHostCommandsClient.StartProcess(optimizerHostCommandsClient.CreateUniqueProcId("SystemSpeedupSendMixpanelEvent"), maintenanceExeFullPath, arguments, 0);
                    optimizerHostCommandsClient.Disconnect();
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged; the caller never sees the failure.
                Log.Error(LogModule.SystemSpeedup, "Tracking error: " + ex.Message);
            }
        }
    }
}
