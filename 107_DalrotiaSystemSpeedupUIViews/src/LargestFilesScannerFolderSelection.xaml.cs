/*
 * Derives LargeFileFinderFolderSelection from FolderSelection and adds no members, constructor
 * logic or behaviour of its own.
 */
namespace Dalrotia.SystemSpeedup.UI.Views
{
    using System.Windows.Controls;

    using Dalrotia.SystemSpeedup.UI.Views.Pages.Tools.Feature_Views;

    public class LargeFileFinderFolderSelection : FolderSelection
    {
        public LargeFileFinderFolderSelection()
        {
        }
    }
}
