namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Which module made a change.
    /// </summary>
    public enum ChangeOrigin
    {
        QuickOptimizer,
        AdvancedCleaner,
        BootOptimizer
    }
}
