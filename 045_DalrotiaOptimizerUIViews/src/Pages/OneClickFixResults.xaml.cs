using System.Windows;
using System.Windows.Controls;
using Dalrotia.Optimizer.Infrastructure.Common.Exceptions;
using Dalrotia.Optimizer.Infrastructure.Presentation.ViewModel;
using Dalrotia.Optimizer.UI.Common;
using Dalrotia.Optimizer.UI.ViewModels;
using Dalrotia.Optimizer.UI.ViewModels.Pages.OneClickFix;
using Dalrotia.Optimizer.UI.ViewModels.Settings;
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.UI.Views.Pages
{
    /// <summary>
    /// Interaction logic for OneClickFixResults.xaml
    /// </summary>
    public partial class OneClickFixResults : UserControl, IHasDataContext
    {
        /// <summary>
        /// Constructor. Initialises the Windows components.
        /// </summary>
        public OneClickFixResults()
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
            // The Dependency attribute makes Unity call this during resolution. Without Unity, the
            // results page receives no view model from this setter.
            set
            {
                // The container is used once for the data context and then dropped.
                this.SetDataContext(value);
            }
        }
    }
}
