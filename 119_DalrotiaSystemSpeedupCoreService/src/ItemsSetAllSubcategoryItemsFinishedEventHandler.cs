/*
 * Sender-style callback delivering an EResponse after all subcategory items are set.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public delegate void ItemsSetAllSubcategoryItemsFinishedEventHandler(object sender, EResponse e);
}
