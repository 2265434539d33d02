/*
 * Fields shared by every startup item: title, publisher, valid and system flags, icon file, and
 * three BootStoreItemState values for the current, optimized and recommended states.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface IStartupItemBase
    {
        string Title { get; set; }
        string Publisher { get; set; }
        bool IsValid { get; set; }
        bool IsSystem { get; set; }
        BootStoreItemState CurrentState { get; set; }
        BootStoreItemState OptimizedState { get; set; }
        BootStoreItemState RecommendedState { get; set; }
        string IconFileName { get; set; }
    }
}
