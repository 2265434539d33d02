using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using Dalrotia.Optimizer.Infrastructure.Common.Exceptions;
using Dalrotia.Optimizer.Infrastructure.Presentation.ViewModel;
using Dalrotia.Optimizer.UI.Common;
using Dalrotia.Optimizer.UI.ViewModels.Pages.OneClickFix;
using Microsoft.Practices.Unity;
using Dalrotia.Optimizer.UI.Windows;

namespace Dalrotia.Optimizer.UI.Views.Pages
{
    /// <summary>
    /// Interaction logic for OneClickFixOverview.xaml
    /// </summary>
    public partial class OneClickFixOverview : UserControl, IHasDataContext
    {
        /// <summary>
        /// Constructor. Initialises the Windows components.
        /// </summary>
        public OneClickFixOverview()
        {
            // Only the generated components are created here; the view model arrives later through
            // the Container setter.
            InitializeComponent();
        }

        /// <summary>
        /// Sets the data context to a value built by Unity.
        /// </summary>
        /// <param name="value">The ViewModel value built by Unity.</param>
        [Dependency]
        public IUnityContainer Container
        {
            // Unity calls this when resolving the overview page, because of the Dependency
            // attribute. Created with new, the page gets no view model from here.
            set
            {
                // The container is used once for the data context and is not stored.
                this.SetDataContext(value);
            }
        }
    }
}
