/*
 * Installs, removes and checks scheduled tasks tied to a firewall event id, delegating the
 * scheduler work to TaskSchedulerHelper. InstallTask loads an embedded XML template, fills it
 * through PrepareTemplateData and registers it. Every public method builds the task name from the
 * event id in the same way. Each one also catches any exception, logs it and returns false.
 */
using Dalrotia.Shared.Core.TaskScheduler;
using NLog;
using System;
using System.IO;

namespace Dalrotia.FirewallManager.NotificationManager
{
    public class ScheduledTasks
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Must match the embedded template's manifest resource name exactly. Otherwise the loader
        /// returns null, string.Format throws on the null template, and InstallTask returns false.
        /// </summary>
        private static readonly string TemplateRessourceName = "Dalrotia.FirewallManager.NotificationManager.SchedTaskTemplate.xml";

        /// <summary>
        /// The task name is "DalrotiaCatchFWE" plus the event id, so the same id must be used to
        /// remove or query it.
        /// </summary>
        public bool InstallTask(string eventId)
        {
            bool success = false;

            try
            {
                var resourceLoader = new ResourceLoader();

                string rawTemplate = resourceLoader.LoadStringResource(ScheduledTasks.TemplateRessourceName);

                string template = PrepareTemplateData(rawTemplate, eventId);

                TaskSchedulerHelper helper = new TaskSchedulerHelper();

                success = helper.InstallTask("DalrotiaCatchFWE" + eventId, template);
            }
            catch (Exception exception)
            {
                Logger.Error("Error creating scheduled task for event (" + eventId + "). Exception: {0}", exception.Message);
                return success;
            }

            return success;
        }

        public bool RemoveTask(string eventId)
        {
            bool success = false;

            try
            {
                TaskSchedulerHelper helper = new TaskSchedulerHelper();

                success = helper.RemoveTask("DalrotiaCatchFWE" + eventId);
            }
            catch (Exception exception)
            {
                Logger.Error("Error removing scheduled task for event (" + eventId + "). Exception: {0}", exception.Message);
                return success;
            }

            return success;
        }

        public bool IsTaskInstalled(string eventId)
        {
            bool success = false;

            try
            {
                TaskSchedulerHelper helper = new TaskSchedulerHelper();

                success = helper.IsTaskInstalled("DalrotiaCatchFWE" + eventId);
            }
            catch (Exception exception)
            {
                Logger.Error("Error querying for scheduled task for event (" + eventId + "). Exception: {0}", exception.Message);
                return success;
            }

            return success;
        }

        /// <summary>
        /// The template's placeholders are filled by position: {0} is the UserId element for the
        /// SYSTEM account, {1} is the handler executable's path under this application's base
        /// directory, {2} is the current local time in sortable form (yyyy-MM-ddTHH:mm:ss), and {3}
        /// is the event id. Any literal braces in the template XML must be doubled, or
        /// string.Format throws FormatException.
        /// </summary>
        internal string PrepareTemplateData(string rawTemplate, string eventId)
        {
            return string.Format(
                rawTemplate,
                "<UserId>NT AUTHORITY\\SYSTEM</UserId>",
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.FirewallManager.NotificationHandler.exe"),
                DateTime.Now.ToString("s"), eventId);
        }
    }
}
