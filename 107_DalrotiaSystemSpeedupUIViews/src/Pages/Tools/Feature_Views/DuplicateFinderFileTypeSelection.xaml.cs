/*
 * Holds the file type selection view, whose Container setter hands this control and the injected
 * Unity container to UnityResolutionExtensions.SetDataContext and whose IHasDataContext members
 * read and write its DataContext. It also holds a duplicate finder subclass that adds no members.
 */
using System.Windows.Controls;
using Dalrotia.SystemSpeedup.UI.Common;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.Views.Pages.Tools.Feature_Views
{
    public class DuplicateFinderFileTypeSelection : FileTypeSelection
    {
        public DuplicateFinderFileTypeSelection()
        {
        }
    }

    /// <summary>
    /// Interaction logic for FileTypeSelection.xaml
    /// </summary>
    public partial class FileTypeSelection : UserControl, IHasDataContext
    {
        [Dependency]
        public IUnityContainer Container
        {
            set => UnityResolutionExtensions.SetDataContext(this, value);
        }

        public FileTypeSelection()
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
