/*
 * Result list item base that adds a settable Size for subclasses.
 */
namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public abstract class DetailedResultListItemWithSize : DetailedResultsListItem
    {
        public long Size { get; set; }
    }
}
