/*
 * A WPF page with no logic of its own; its data context is set when Unity injects the container
 * through a write-only property after construction.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Dalrotia.PrivacyPal.UI.Common;
using Dalrotia.PrivacyPal.UI.ViewModels;
using Microsoft.Practices.Prism.PubSubEvents;
using Microsoft.Practices.Unity;

namespace Dalrotia.PrivacyPal.UI.Views.Pages
{
    /// <summary>
    /// Interaction logic for ProfileQuestionaire.xaml
    /// </summary>
    public partial class ProfileQuestionaire : UserControl, IHasDataContext
    {
        /// <summary>
        /// Property injection runs after the constructor, so InitializeComponent has already loaded
        /// the markup by then.
        /// </summary>
        [Dependency]
        public IUnityContainer Container { set { this.SetDataContext(value); } }

        public ProfileQuestionaire()
        {
            InitializeComponent();
        }
    }
}
