/*
 * Registry result entry; keys filter on path only, values on value followed by path.
 */
namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public class DetailedResultsListRegistryItem : DetailedResultsListItem
    {
        public string Value { get; set; }

        public string Path { get; set; }

        public bool IsKey { get; set; }

        public override string StringForFilter => !IsKey ? (Value + Path) : (Path);
    }
}
