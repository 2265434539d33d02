/*
 * Defines the duplicate finder's done page as a DonePage subclass that adds nothing.
 */
using Dalrotia.SystemSpeedup.UI.Views.User_Controls;

namespace Dalrotia.SystemSpeedup.UI.Views.Pages.Tools.Feature_Views.DuplicateFinder
{
    public class DuplicateFinderDone : DonePage
    {
        public DuplicateFinderDone()
        {
        }
    }
}
