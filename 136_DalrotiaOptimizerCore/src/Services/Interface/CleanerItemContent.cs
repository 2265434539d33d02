namespace Dalrotia.Optimizer.Core.Services.Interface
{
    /// <summary>
    /// Tells which kind of store a cleaner item comes from, so callers know which derived item
    /// interface to cast to.
    /// </summary>
    public enum CleanerItemContent
    {
        File,
        Registry,
        Database,
        Startup,
        // Added: members the code uses.
        CONTENT_DATABASE = Database,
        CONTENT_FILE = File,
        CONTENT_REGISTRY = Registry
    };
}
