/*
 * Turns a firewall block event, passed as eight command-line arguments, into a log entry, an
 * intrusion-prevention telemetry event and a launcher notification naming the blocked destination;
 * any other argument count is only logged, one argument per line.
 */
using System;
using Dalrotia.FirewallManager.Core.Utils;
using Dalrotia.FirewallManager.NotificationManager;
using NLog;

namespace Dalrotia.FirewallManager.NotificationHandler
{
    public class Program
    {
        static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public static void Main(string[] args)
        {
            // Positions follow the log text: index 3 is the destination address shown to the user.
            if (args.Length == 8)
            {
                Logger.Error(
               "FW Notification raised. ProcessID: " + args[0] + " |ThreadID: " + args[1] + "|Direction: " + args[2] +
               " |DestAddress: " + args[3] + " |DestPort: " + args[4] + " |Protocol: " + args[5] + " |SourcePort: " +
               args[6] + " |Application: " + args[7]);

                // Failures are logged, not rethrown; a telemetry failure also skips the
                // notification.
                try
                {
                    var telemetry = new Telemetry();
                    telemetry.SendEventToMixpanel(Telemetry.SendMode.TelemetryDisabled, Telemetry.EventId.IntrusionPrevention);

                    //show default ui
                    var notify = new LauncherNotify();
                    notify.SendNotification(30, string.Format("The firewall blocked a connection to {0}", args[3]),
                        "aoe://showgui?service=firewall");
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
            }
            else
            {
                //wrong number of parameters
                Logger.Error("FW notification event recieved. Number of Args = " + args.Length);
                for (var i = 0; i < args.Length; i++)
                {
                    // The trailing pipe shows where each value ends, exposing empty or
                    // space-padded arguments.
                    Logger.Error("Arg " + i + " value=" + args[i] + "|");
                }
            }
        }
    }
}
