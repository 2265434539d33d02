/*
 * Runs one self-update check through UpdateChecker and logs its start and end. Any exception
 * thrown by the check is caught and logged here, so it does not end the process with an unhandled
 * error.
 */
using System;
using NLog;

namespace Dalrotia.FirewallManager.Updater
{
    public class Program
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public static void Main(string[] args)
        {
            try
            {
                Logger.Info("Updater: Checking for self update");
                var updateChecker = new UpdateChecker();
                updateChecker.CheckAndStartSelfUpdate();
                Logger.Info("Updater: Checking for self update - DONE");
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
    }
}
