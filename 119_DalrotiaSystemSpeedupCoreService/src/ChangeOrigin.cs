namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Which module made a change.
    /// </summary>
    public enum ChangeOrigin
    {
        QuickOptimizer,
        AdvancedCleaner,
        BootOptimizer,
        // used by the host services (095), declared nowhere
        Scan,
        User,
        // used by the device optimization worker (123), declared nowhere
        ConsoleCleaner
    }
}
