/*
 * Shows the duplicate finder's main view: when Unity injects its container through the write-only
 * Container property, this control and the container go to
 * UnityResolutionExtensions.SetDataContext, and the IHasDataContext members read and write the
 * control's own DataContext.
 */
using System.Windows.Controls;
using Dalrotia.SystemSpeedup.UI.Common;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.Views.Pages.Tools.Feature_Views.DuplicateFinder
{
    /// <summary>
    /// Interaction logic for DuplicateFinderMain.xaml
    /// </summary>
    public partial class DuplicateFinderMain : UserControl, IHasDataContext
    {
        [Dependency]
        public IUnityContainer Container
        {
            set => UnityResolutionExtensions.SetDataContext(this, value);
        }

        public DuplicateFinderMain()
        {
            InitializeComponent();
        }

        object IHasDataContext.DataContext
        {
            get => DataContext;
            set => DataContext = value;
        }
    }
}
