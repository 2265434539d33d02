using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using Dalrotia.Optimizer.Infrastructure.Common.Exceptions;
using Dalrotia.Optimizer.Infrastructure.Presentation.ViewModel;
using Dalrotia.Optimizer.UI.Common;
using Microsoft.Practices.Unity;
using Dalrotia.Optimizer.UI.Windows;
using Dalrotia.Optimizer.UI.Resources.Text;
using Dalrotia.Optimizer.UI.ViewModels.Pages.OneClickFix;
using Dalrotia.Optimizer.UI.Resources;

namespace Dalrotia.Optimizer.UI.Views.Pages
{
    /// <summary>
    /// Interaction logic for OneClickFixDone.xaml
    /// </summary>
    public partial class OneClickFixDone : UserControl, IHasDataContext
    {
        /// <summary>
        /// Constructor. Initialises the Windows components.
        /// </summary>
        public OneClickFixDone()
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
            // Unity calls this setter when it builds the view, because of the Dependency
            // attribute. An instance created with new gets no view model from here.
            set
            {
                // The container is not kept; it is only used to hand this done page its data
                // context.
                this.SetDataContext(value);
            }
        }
    }
}
