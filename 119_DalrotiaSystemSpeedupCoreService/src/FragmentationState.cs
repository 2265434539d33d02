namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Coarse fragmentation level ordered from least to most fragmented.
    /// </summary>
    public enum FragmentationState
    {
        Low,
        Med,
        High,
        // the names the view models (140) use
        FRAGMENTED_LOW = Low,
        FRAGMENTED_MIDDLE = Med
    }
}
