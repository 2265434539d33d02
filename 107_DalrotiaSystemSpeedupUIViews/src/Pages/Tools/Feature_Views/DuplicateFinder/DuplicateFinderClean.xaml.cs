/*
 * Defines the duplicate finder's clean page as a ProgressPage subclass that adds nothing.
 */
using Dalrotia.SystemSpeedup.UI.Views.User_Controls;

namespace Dalrotia.SystemSpeedup.UI.Views.Pages.Tools.Feature_Views.DuplicateFinder
{
    public class DuplicateFinderClean : ProgressPage
    {
        public DuplicateFinderClean()
        {
        }
    }
}
