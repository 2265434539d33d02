/*
 * Startup program entry with current and new status; filter text is name followed directly by
 * publisher.
 */
namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public class DetailedResultsListStartupItem : DetailedResultsListItem
    {
        public string Name { get; set; }

        public string Publisher { get; set; }

        public string CurrentStatus { get; set; }

        public string NewStatus { get; set; }

        public override string StringForFilter => Name + Publisher;
    }
}
