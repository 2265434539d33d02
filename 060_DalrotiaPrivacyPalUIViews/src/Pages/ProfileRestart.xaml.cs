/*
 * A WPF page with no logic of its own; its data context is set from the Unity container when Unity
 * injects it through the write-only Container property after construction.
 */
using System.Windows;
using System.Windows.Controls;
using Dalrotia.PrivacyPal.Core.CommonUtils;
using Dalrotia.PrivacyPal.Infrastructure.Presentation.ViewModel.Services;
using Dalrotia.PrivacyPal.UI.Common;
using Dalrotia.PrivacyPal.UI.ViewModels;
using Microsoft.Practices.Prism.PubSubEvents;
using Microsoft.Practices.Unity;

namespace Dalrotia.PrivacyPal.UI.Views.Pages
{
    /// <summary>
    /// Interaction logic for ProfileRestart.xaml
    /// </summary>
    public partial class ProfileRestart : UserControl, IHasDataContext
    {
        /// <summary>
        /// Unity calls this setter only when it resolves or builds up the page, so a page created
        /// with new gets no data context.
        /// </summary>
        [Dependency]
        public IUnityContainer Container { set { this.SetDataContext(value); } }

        public ProfileRestart()
        {
            InitializeComponent();
        }
    }
}
