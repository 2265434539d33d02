namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Same members as BootOptimizerMode, but the two enums are separate types.
    /// </summary>
    public enum BootOptimizeMode
    {
        Normal,
        High
    }
}
