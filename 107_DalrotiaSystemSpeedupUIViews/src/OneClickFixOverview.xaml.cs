#region using directives

using Dalrotia.SystemSpeedup.UI.Common;
using Microsoft.Practices.Unity;
using System.Windows.Controls;

#endregion

namespace Dalrotia.SystemSpeedup.UI.Views
{
    /// <summary>
    /// Interaction logic for OneClickFixOverview.xaml
    /// </summary>
    public partial class OneClickFixOverview : UserControl, IHasDataContext
    {
        #region Construction

        /// <summary>
        /// Unity sets this property after construction and the data context is resolved from it;
        /// the getter is left out on purpose.
        /// </summary>
        [Dependency]
        public IUnityContainer Container
        {
            set { this.SetDataContext(value); }
        }

        /// <summary>
        /// Creates an instance of the OneClickFixOverview user control
        /// </summary>
        public OneClickFixOverview()
        {
            InitializeComponent();
        }

		#endregion
    }
}
