/*
 * Derives LargeFolderFinderFolderSelection from FolderSelection and adds no members or behaviour
 * of its own.
 */
namespace Dalrotia.SystemSpeedup.UI.Views
{
    using Dalrotia.SystemSpeedup.UI.Views.Pages.Tools.Feature_Views;

    public class LargeFolderFinderFolderSelection : FolderSelection
    {
        public LargeFolderFinderFolderSelection()
        {
        }
    }
}
