/*
 * A WPF page with no logic of its own; its data context is set from the Unity container, which is
 * injected after construction.
 */
using Dalrotia.PrivacyPal.UI.Common;
using Dalrotia.PrivacyPal.UI.ViewModels;
using Microsoft.Practices.Prism.PubSubEvents;
using Microsoft.Practices.Unity;
using System.Windows;
using System.Windows.Controls;

namespace Dalrotia.PrivacyPal.UI.Views.Pages
{
    /// <summary>
    /// Interaction logic for Loading.xaml
    /// </summary>
    public partial class Loading : UserControl, IHasDataContext
    {
        /// <summary>
        /// Unity sets this during property injection, so the data context is not set yet when the
        /// constructor runs.
        /// </summary>
        [Dependency]
        public IUnityContainer Container
        {
            set
            {
                this.SetDataContext(value);
            }
        }

        public Loading()
        {
            InitializeComponent();
        }
    }
}
