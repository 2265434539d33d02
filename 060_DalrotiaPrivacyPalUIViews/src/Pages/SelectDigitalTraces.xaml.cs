/*
 * A WPF page with no logic of its own; its data context is set when Unity injects the container
 * through the write-only Container property after construction.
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
    /// Interaction logic for SelectDigitalTraces.xaml
    /// </summary>
    public partial class SelectDigitalTraces : UserControl, IHasDataContext
    {
        /// <summary>
        /// Unity sets this during property injection, so the data context exists only once the page
        /// has been resolved or built up by the container.
        /// </summary>
        [Dependency]
        public IUnityContainer Container
        {
            set
            {
                this.SetDataContext(value);
            }
        }

        public SelectDigitalTraces()
        {
            InitializeComponent();
        }
    }
}
