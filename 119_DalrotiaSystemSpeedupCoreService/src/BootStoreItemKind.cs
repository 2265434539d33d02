/*
 * Kinds of startup entries the boot store tracks: autorun and startup entries for all users or the
 * current one, services and scheduler tasks, then further registry, file, task and trigger kinds.
 * The first six have fixed values 0 to 5.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public enum BootStoreItemKind
    {
        AutorunAll          = 0,
        AutorunCurrent      = 1,

        StartupAll          = 2,
        StartupCurrent      = 3,

        Service             = 4,
        Scheduler           = 5,
        // used by the host services (095), declared nowhere
        AutorunsTask,
        /// <summary>
        /// Unnumbered members count up from Scheduler's 5, so File is 7 and Scheduled is 37;
        /// inserting a member shifts every later value.
        /// </summary>
        File,
        FileCommon,
        FileUser,
        Lnk,
        POLICY_RUN,
        RUN,
        RUN_ONCE,
        RegKeyValue32Bit,
        RegKeyValue64Bit,
        RegMachine,
        RegUser,
        RegistryRun,
        RegistryRunOnce,
        RunKey,
        STARTUP,
        SchedulerTask,
        StartupCurrentUserFolder,
        StartupCurrentUserRun,
        StartupLocalMachineFolder,
        StartupLocalMachineRun,
        StartupServices,
        Task,
        Unknown,
        LogonFile,
        LogonRegistry,
        RunOnceRegistry,
        SchedTaskFile,
        // used by the starter (109), declared nowhere
        Reboot,
        Delayed,
        Logon,
        Scheduled
    }
}
