namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Which module requested a defragmentation.
    /// </summary>
    public enum DefragRequester
    {
        DeviceOptimizer,
        BootOptimizer,
        DiskDefragmenter,
        Service
    }
}
