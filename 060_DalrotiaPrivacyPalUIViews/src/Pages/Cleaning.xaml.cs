/*
 * A WPF page with no logic of its own; its data context comes from the Unity container, which is
 * handed over through a write-only property after construction.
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
    /// Interaction logic for Cleaning.xaml
    /// </summary>
    public partial class Cleaning : UserControl, IHasDataContext
    {
        /// <summary>
        /// Unity calls this setter during property injection, so the data context is only set once
        /// the container resolves or builds up the page, not in the constructor.
        /// </summary>
        [Dependency]
        public IUnityContainer Container
        {
            set
            {
                this.SetDataContext(value);
            }
        }

        public Cleaning()
        {
            InitializeComponent();
        }
    }
}
