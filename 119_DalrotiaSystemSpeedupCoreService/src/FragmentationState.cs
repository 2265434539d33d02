namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Coarse fragmentation level ordered from least to most fragmented.
    /// </summary>
    public enum FragmentationState
    {
        Low,
        Med,
        High
    }
}
