#region using directives

using Dalrotia.SystemSpeedup.UI.Common;
using Microsoft.Practices.Unity;
using System.Windows;
using System.Windows.Controls;

#endregion

namespace Dalrotia.SystemSpeedup.UI.Views
{
    /// <summary>
    /// Interaction logic for CleanerOptimizing.xaml
    /// </summary>
    public partial class CleanerOptimizing : UserControl, IHasDataContext
    {
        #region Construction

        [Dependency]
        public IUnityContainer Container
        {
            // Unity injects the container after construction, and the data context is assigned
            // from it.
            set { this.SetDataContext(value); }
        }

        /// <summary>
        /// Creates a new instance of Cleaner Optimizing page
        /// </summary>
        public CleanerOptimizing()
        {
            InitializeComponent();
        }

		#endregion
    }
}
