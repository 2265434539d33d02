/*
 * A Unity-built user control: once the container is injected, its setter passes it to
 * SetDataContext, and the explicit IHasDataContext property reads and writes the control's own
 * DataContext.
 */
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.UI.Common;
using Microsoft.Practices.Unity;
using System.Windows.Controls;

namespace Dalrotia.SystemSpeedup.UI.Views.Pages
{
    /// <summary>
    /// Interaction logic for DesktopCleanerFeatureDescription.xaml
    /// </summary>
    public partial class DesktopCleanerFeatureDescription : UserControl, IHasDataContext
    {
        public DesktopCleanerFeatureDescription()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Write-only; Unity sets it after the constructor, so the XAML is already loaded.
        /// </summary>
        [Dependency]
        public IUnityContainer Container
        {
            set
            {
                this.SetDataContext(value);
            }
        }
        object IHasDataContext.DataContext
        {
            get
            {
                return this.DataContext;
            }
            set
            {
                this.DataContext = value;
            }
        }
    }
}
