using System.Windows;
using System.Windows.Controls;
using Dalrotia.Optimizer.Infrastructure.Common.Exceptions;
using Dalrotia.Optimizer.Infrastructure.Presentation.ViewModel;
using Dalrotia.Optimizer.UI.Common;
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.UI.Views.Pages
{
    /// <summary>
    /// Interaction logic for OneClickFixOptimizing.xaml
    /// </summary>
    public partial class OneClickFixOptimizing : UserControl, IHasDataContext
    {
        /// <summary>
        /// Constructor. Initialises the Windows components.
        /// </summary>
        public OneClickFixOptimizing()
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
            // Runs only when Unity resolves the view. Until then this optimizing page has no view
            // model from this path.
            set
            {
                // The container is passed on once and not stored by the view.
                this.SetDataContext(value);
            }
        }
    }
}
