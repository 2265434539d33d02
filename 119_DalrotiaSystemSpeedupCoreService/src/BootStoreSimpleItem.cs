/*
 * One boot item with a title and two BootStoreItemState values, one before and one after
 * optimization.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [System.Serializable]
    public class BootStoreSimpleItem
    {
        public string Title { get; set; }
        public BootStoreItemState OriginalState { get; set; }
        public BootStoreItemState OptimizedState { get; set; }
    }
}
