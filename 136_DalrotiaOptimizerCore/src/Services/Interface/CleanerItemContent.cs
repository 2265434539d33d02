/*
 * Tags which kind of target a cleaner item refers to.
 */
namespace Dalrotia.Optimizer.Core.Services.Interface
{
    public enum CleanerItemContent
    {
        File,
        Registry,
        Database,
        Startup,
    };
}
