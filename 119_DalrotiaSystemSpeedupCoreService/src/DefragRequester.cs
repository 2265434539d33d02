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
        Service,
        // the defragmenter pages' (140) names for the disk tools' own requests
        Defragmenter = DiskDefragmenter,
        DEFRAG_REQUESTER_OPTIMIZER = DiskDefragmenter,
        // the optimize page's (140) name for a defragmentation the service started on its own
        System = Service
    }
}
