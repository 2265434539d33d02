namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Kind of entry held in an exclusion list.
    /// </summary>
    public enum ExclusionType
    {
        File,
        RegKey,
        CookieKeep,
        CookieRemove,
        Boot
    }
}
