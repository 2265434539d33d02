using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using Dalrotia.Optimizer.Infrastructure.Common.Exceptions;
using Dalrotia.Optimizer.Infrastructure.Presentation.ViewModel;
using Dalrotia.Optimizer.UI.Common;
using Microsoft.Practices.Unity;
using Dalrotia.Optimizer.UI.Windows;

namespace Dalrotia.Optimizer.UI.Views.Pages
{
    /// <summary>
    /// Interaction logic for OneClickFixScanning.xaml
    /// </summary>
    public partial class OneClickFixScanning : UserControl, IHasDataContext
    {
        /// <summary>
        /// Constructor. Initialises the Windows components.
        /// </summary>
        public OneClickFixScanning()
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
            // Unity calls this while resolving the scanning page. Built any other way, the view
            // gets no view model through this setter.
            set
            {
                // The data context is set once; the container is not held.
                this.SetDataContext(value);
            }
        }
    }
}
