namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Explicit numbers keep stored values stable. Do not renumber existing entries.
    /// </summary>
    public enum BootTimeSystemState
    {
        Booting = 0,
        Running = 1,
        // used by the host services (095), declared nowhere
        Ready,
        Wait,
        // the view models' (140) name for Booting
        StartingUp = Booting
    }

    /// <summary>
    /// Why the boot time was measured.
    /// </summary>
    public enum BootTimeReason
    {
        Unknown,
        WindowsUpdate,
        HyperBoost,
        RegularOptimization,
        // used by the host services (095), declared nowhere
        Update,
        // read by the boot optimizer dashboard's tooltips (107), declared nowhere
        HibernationResume,
        FreshInstall,
        Regular
    }
}
