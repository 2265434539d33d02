namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Same members as BootOptimizerMode, but the two enums are separate types.
    /// </summary>
    public enum BootOptimizeMode
    {
        Normal,
        High,
        // used by the host services (095), declared nowhere
        Manual = 3,
        Safe,
        // used by the device optimization worker (123), declared nowhere
        Backup,
        // the host's name for High (the UI's mode with the boot defrag)
        Hyper = High
    }
}
