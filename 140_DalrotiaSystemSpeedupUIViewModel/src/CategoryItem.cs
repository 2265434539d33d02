/*
 * Extends ListItem with settable category, subcategory and selected-size values and adds no logic
 * of its own.
 */
namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    using Dalrotia.SystemSpeedup.UI.Common;

    public partial class CategoryItem : ListItem
    {
        public long SelectedSize { get; set; }
        public string Category { get; set; }

        public string Subcategory { get; set; }

        public CategoryItem(){}
    }
}
