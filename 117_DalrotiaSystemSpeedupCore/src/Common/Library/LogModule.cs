using System;

namespace Dalrotia.SystemSpeedup.Core.Common.Library
{
    [Flags]
    public enum LogModule : uint
    {
        General = 1 << 0,
        Startup = 1 << 1,
        Communication = 1 << 2,
        Mixpanel = 1 << 3,
        JunkCleaner = 1 << 4,
        RegCleaner = 1 << 5,
        PrivacyCleaner = 1 << 6,
        WinServices = 1 << 7,
        License = 1 << 8,
        Sentry = 1 << 9,
        /// <summary>
        /// Includes the Startup bit, so enabling Startup also lets Unity messages through.
        /// </summary>
        Unity = 1 << 10 | Startup,
        Settings = 1 << 11,
        PowerModes = 1 << 12,
        BootOptimizer = 1 << 13,
        Application = 1 << 14,
        Server = 1 << 15,
        Thread = 1 << 16,
        SystemRestore = 1 << 17,
        ProductUpdate = 1 << 18,
        PrivacyBrowserInfo = 1 << 19,
        /// <summary>
        /// Scheduler, Defrag and Shredder reuse the bits of Thread, SystemRestore and
        /// ProductUpdate, so each pair is filtered together.
        /// </summary>
        Scheduler = 1 << 16,
        Defrag = 1 << 17,
        Shredder = 1 << 18,

        // used by the code, declared nowhere
        Core = 1 << 20,
        Common = 1 << 21,
        Service = 1 << 22,
        Session = 1 << 23,
        HostTasks = 1 << 24,
        SystemSpeedup = 1 << 25,
        Database = 1 << 26,
        // used by the UI parts (091, 112, 100, 079), declared nowhere
        UI = Application,
        View = Application,
        GlassUI = Application,
        ServiceProfiler = WinServices,
        GlassSvcProfiler = WinServices,
        All = 0xFFFFFFFF,

        // combined
        ProfileLog = 1 << 10,
        LogModuleServices = 1 << 27,
        GeneralLog = 1 << 28,
        Hostlibrary = 1 << 29,
        Spw = 1 << 30,
        ExclusionList = General,
        Cleaner = General,
        PlatformWrapper = General,
        SystemCleaner = General,
        Any = 0xFFFFFFFF
    }
}
