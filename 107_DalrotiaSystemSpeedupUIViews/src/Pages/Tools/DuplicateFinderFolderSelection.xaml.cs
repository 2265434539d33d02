/*
 * Duplicate finder's folder selection page, identical to its base class.
 */
namespace Dalrotia.SystemSpeedup.UI.Views.Pages.Tools
{
    public class DuplicateFinderFolderSelection : Feature_Views.FolderSelection
    {
        public DuplicateFinderFolderSelection()
        {
        }
    }
}
