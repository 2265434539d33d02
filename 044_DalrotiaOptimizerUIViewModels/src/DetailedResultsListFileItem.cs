/*
 * Row types for the detailed results list. Each concrete item builds the text a filter is matched
 * against by joining its main fields with no separator.
 */
namespace Dalrotia.Optimizer.UI.ViewModels
{
    /// <summary>
    /// Intermediate base that adds a Size; in this code only the file item derives from it.
    /// </summary>
    public abstract class DetailedResultListItemWithSize : DetailedResultsListItem
    {
        public long Size { get; set; }
    }

    public class DetailedResultsListFileItem : DetailedResultListItemWithSize
    {
        public string FileName { get; set; }
        public string Path { get; set; }
        public bool IsDirectory { get; set; }

        public override string StringForFilter
        {
            // With no separator, a filter can also match text that spans the end of FileName and
            // the start of Path.
            get { return FileName + Path; }
        }
    }

    public class DetailedResultsListDatabaseItem : DetailedResultsListItem
    {
        public string Database { get; set; }
        public string Value { get; set; }

        public override string StringForFilter
        {
            get { return Database + Value; }
        }
    }

    public class DetailedResultsListRegistryItem : DetailedResultsListItem
    {
        public string Value { get; set; }
        public string Path { get; set; }
        public bool IsKey { get; set; }

        public override string StringForFilter
        {
            get
            {
                // A key matches on its path alone, while a value matches on value plus path. For
                // example, Value "A" with Path "B" gives "AB" when IsKey is false, and just "B"
                // when it is true.
                return IsKey ? Path : Value + Path;
            }
        }
    }

    public class DetailedResultsListStartupItem : DetailedResultsListItem
    {
        public string Name { get; set; }
        public string Publisher { get; set; }
        public string CurrentStatus { get; set; }
        public string NewStatus { get; set; }

        public override string StringForFilter
        {
            get { return Name + Publisher; }
        }
    }
}
