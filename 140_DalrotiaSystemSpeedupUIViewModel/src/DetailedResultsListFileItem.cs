/*
 * Sized result list entry for a file or directory; filter text is name followed directly by path.
 */
namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public class DetailedResultsListFileItem : DetailedResultListItemWithSize
    {
        public string FileName { get; set; }

        public string Path { get; set; }

        public bool IsDirectory { get; set; }

        public long ItemsCount { get; set; }

        public override string StringForFilter => FileName + Path;
    }
}
