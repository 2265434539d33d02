/*
 * Power schemes settings page with the same two behaviors: each time it is shown, its named
 * ScrollViewer returns to the top, and Unity injection supplies its view model.
 */
using System.Windows;
using System.Windows.Controls;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.ViewModels;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.Views
{
    public partial class SettingsPowerSchemesPage:IHasDataContext
    {
        private void IsVisibleChangedHandler(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                this.ScrollViewer.ScrollToTop();
            }
        }

        public SettingsPowerSchemesPage()
        {
            InitializeComponent();
            // Subscribed after InitializeComponent, which creates the ScrollViewer field the
            // handler uses.
            IsVisibleChanged += IsVisibleChangedHandler;
        }

        [Dependency]
        public IUnityContainer Container
        {
            set
            {
                (this as IHasDataContext).SetDataContext(value);
                string viewModelName = this.GetType().Name + "ViewModel";
                if (value.IsRegistered<object>(viewModelName))
                {
                    // Assigned after SetDataContext, so a resolved
                    // SettingsPowerSchemesPageViewModel is what the page ends up bound to.
                    this.DataContext = value.Resolve<object>(viewModelName);
                }
            }
        }
    }
}
