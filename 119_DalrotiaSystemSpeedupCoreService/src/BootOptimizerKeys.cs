/*
 * String keys under which the boot optimizer's settings are stored and read. They cover display
 * options, startup guard notifications, restart counting, restore points, scheduling and boot time
 * measurement. The values are compile-time constants, so changing a value changes the key that
 * stored settings are looked up by.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public static class BootOptimizerKeys
    {
        #region Setting keys

        /// <summary>
        /// The stored key is HideMicrosoft, which differs from the constant's name.
        /// </summary>
        public const string HideMicrosoftApps = "HideMicrosoft";
        public const string ShowBootTime      = "ShowBootTime";

        public const string StartupGuardNotifications = "StartupGuardNotifications";
        public const string StartupGuardNotifyDelay   = "StartupGuardNotifyDelay";

        public const string RestartsLeft       = "RestartsLeft";
        public const string NumberOfRestarts   = "NumberOfRestarts";
        public const string SecondsToRestart   = "SecondsToRestart";
        public const string GuardOptimizedEntries = "GuardOptimizedEntries";


        public const string CreateRestorePoint = "CreateRestorePoint";

        /// <summary>
        /// Sheduled startup optimization has been enabled
        /// </summary>
        public const string ScheduledStartup = "ScheduledStartup";
        /// <summary>
        /// Last stored value indicating if we did a startup optimization 
        /// </summary>
        public const string Optimized = "Optimized";

        public const string TriesToGetImprovedTime = "TriesToGetImprovedTime";

        public const string TaskSchedulerDelayTimeInMin = "TaskSchedulerDelayTimeInMin";

        public const string CalculateBootTime = "CalculateBootTime";
        #endregion
    }
}
