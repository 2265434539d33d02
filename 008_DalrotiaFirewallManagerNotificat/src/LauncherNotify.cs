/*
 * Builds a notification message, serializes it to JSON and sends it to the launcher over a named
 * pipe, reporting whether the launcher answered. LauncherNotification wraps a command string and a
 * NotificationDetails payload. SendNotification fills both, gets a pipe client from the shared
 * NamedPipeToLauncher instance, and returns true only when the pipe call yields a non-null
 * response.
 */
using Dalrotia.Shared.Core;
using NLog;
using ServiceStack.Text;
using System;
using System.Runtime.Serialization;

namespace Dalrotia.FirewallManager.NotificationManager
{
    /// <summary>
    /// The DataMember names, not the property names, are the JSON keys sent to the launcher.
    /// Renaming a property is harmless, but changing a Name changes what the launcher receives.
    /// </summary>
    [DataContract]
    public class NotificationDetails
    {
        [DataMember(Name = "a")]
        public int Duration { get; set; }

        [DataMember(Name = "d")]
        public string NotificationType { get; set; }

        [DataMember(Name = "m")]
        public string MessageText { get; set; }

        [DataMember(Name = "icon")]
        public string Icon { get; set; }

        [DataMember(Name = "action")]
        public string Action { get; set; }
    }

    [DataContract]
    public class LauncherNotification
    {
        [DataMember(Name = "c")]
        public string Command { get; set; }

        [DataMember(Name = "p")]
        public NotificationDetails Details { get; set; }
    }

    public class LauncherNotify
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Returns false when no pipe client is obtained, when building or sending the message
        /// throws, or when the launcher's response is null. Exceptions are logged, not rethrown.
        /// </summary>
        public bool SendNotification(int duration, string message, string action)
        {
            Logger.Debug("Sending notification to Launcher...");

            NamedPipeClient namedPipeClient = NamedPipeToLauncher.Instance.GetNamedPipeToLauncher(null);

            if (namedPipeClient != null)
            {
                Logger.Debug("namedPipeClient created");

                try
                {
                    // A duration of 0 means use the default, so 0 is sent as 30, while 15 is sent
                    // as 15 unchanged.
                    LauncherNotification notification = new LauncherNotification()
                    {
                        Command = "NOTIF.MESSAGE",
                        Details = new NotificationDetails()
                        {
                            Duration = duration != 0 ? duration : 30,
                            NotificationType = "notification",
                            MessageText = message,
                            Icon = "updater",
                            Action = action
                        }
                    };

                    // send message to launcher over pipe ..
                    string jsonNotification = JsonSerializer.SerializeToString(notification);

                    Logger.Debug("Command to Launcher: " + jsonNotification);

                    string response = namedPipeClient.SendMessage(jsonNotification, false);

                    // Any non-null response counts as success; its content is not inspected.
                    if (response != null)
                    {
                        Logger.Debug("Call to launcher successful");
                        return true;
                    }
                    else
                    {
                        Logger.Debug("Call to launcher returned null");
                    }
                }
                catch (Exception e)
                {
                    Logger.Error("Send notification via launcher - Error from Pipe {0}", e.Message);
                }
            }

            Logger.Error("Failed to create namedPipeClient");

            return false;
        }
    }
}
