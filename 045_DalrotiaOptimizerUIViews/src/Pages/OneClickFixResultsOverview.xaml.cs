using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Dalrotia.Optimizer.Infrastructure.Common.Exceptions;
using Dalrotia.Optimizer.Infrastructure.Presentation.ViewModel;
using Dalrotia.Optimizer.UI.Common;
using Dalrotia.Optimizer.UI.ViewModels.Pages.OneClickFix;
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.UI.Views.Pages
{
    /// <summary>
    /// Interaction logic for OneClickFixResultsOverview.xaml
    /// </summary>
    public partial class OneClickFixResultsOverview : UserControl, IHasDataContext
    {
        /// <summary>
        /// Constructor. Initialises the Windows components.
        /// </summary>
        public OneClickFixResultsOverview()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sets the data context to a value built by Unity.
        /// </summary>
        /// <param name="value">The ViewModel value built by Unity.</param>
        [Dependency]
        public IUnityContainer Container
        {
            // The Dependency attribute makes Unity call this while building the results overview.
            // Instances made without Unity skip it and get no view model here.
            set
            {
                // Only the data context is kept; the container is not stored.
                this.SetDataContext(value);
            }
        }
    }
}
