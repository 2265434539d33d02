#region Using Directives

using System.Windows.Controls;
using Dalrotia.PrivacyPal.UI.Common;
using Dalrotia.PrivacyPal.UI.ViewModels;
using Microsoft.Practices.Unity;
#endregion

namespace Dalrotia.PrivacyPal.UI.Views
{
    /// <summary>
    /// Interaction logic for CloseApplications.xaml
    /// </summary>
    public partial class CloseApplications : UserControl, IHasDataContext
    {
        /// <summary>
        /// Unity injects the container after construction; the view model is attached here rather
        /// than in XAML.
        /// </summary>
        [Dependency]
        public IUnityContainer Container
        {
            set
            {
                // Uses the shared IHasDataContext extension to choose and assign the view model.
                this.SetDataContext(value);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CloseApplications"/> class.
        /// </summary>
        public CloseApplications()
        {
            // Initialize component
            InitializeComponent();
        }
    }
}
