/*
 * Sender-style callback delivering an EResponse after a subcategory export finishes.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public delegate void ItemsSubcategoryExportFinishedEventHandler(object sender, EResponse e);
}
