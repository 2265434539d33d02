/*
 * A WPF page with no logic of its own; its data context is set from the Unity container, which is
 * injected through a write-only property after construction.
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
    /// Interaction logic for RestartApp.xaml
    /// </summary>
    public partial class RestartApp : UserControl, IHasDataContext
    {
        /// <summary>
        /// Unity fills this during property injection, after InitializeComponent has loaded the
        /// markup.
        /// </summary>
        [Dependency]
        public IUnityContainer Container
        {
            set
            {
                this.SetDataContext(value);
            }
        }

        public RestartApp()
        {
            InitializeComponent();
        }
    }
}
