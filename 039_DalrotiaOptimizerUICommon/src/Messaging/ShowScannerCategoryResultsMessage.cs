/*
 * Message asking to show scanner results for a category and subcategory. It also carries the
 * previous view key, an icon character and a flag for disabling the list.
 */
namespace Dalrotia.Optimizer.UI.Common.Messaging
{
    public class ShowScannerCategoryResultsMessage
    {
        public string PreviousViewKey { get; set; }
        public string Category { get; set; }
        public string Subcategory { get; set; }
        public bool DisableList { get; set; }
        public char Icon { get; set; }

        public ShowScannerCategoryResultsMessage()
        {
            DisableList = false;
        }
    }
}
