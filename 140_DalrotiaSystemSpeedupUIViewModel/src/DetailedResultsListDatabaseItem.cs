/*
 * Result list entry pairing a database with a value; the filter text concatenates both.
 */
namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public class DetailedResultsListDatabaseItem : DetailedResultsListItem
    {
        public string Database { get; set; }

        public string Value { get; set; }

        public override string StringForFilter => Database + Value;
    }
}
