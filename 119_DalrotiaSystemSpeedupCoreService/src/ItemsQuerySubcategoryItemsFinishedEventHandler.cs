/*
 * Sender-style callback delivering a QuerySubcategoryItemsResponse when a subcategory items query
 * finishes.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public delegate void ItemsQuerySubcategoryItemsFinishedEventHandler(object sender, QuerySubcategoryItemsResponse e);
}
