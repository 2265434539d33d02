/*
 * General settings page that scrolls its content back to the top whenever it becomes visible. It
 * picks its view model from the injected Unity container by naming convention.
 */
using System.Windows.Controls;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.ViewModels;
using Microsoft.Practices.Unity;
using System.Windows;

namespace Dalrotia.SystemSpeedup.UI.Views
{
    public partial class SettingsGeneralPage:UserControl, IHasDataContext
    {
        private void IsVisibleChangedHandler(object sender, DependencyPropertyChangedEventArgs e)
        {
            // NewValue is the boxed new IsVisible value; only the change to visible resets the
            // scroll, and hiding leaves it untouched.
            if ((bool) e.NewValue)
            {
                this.ScrollViewer.ScrollToTop();
            }
        }

        public SettingsGeneralPage()
        {
            InitializeComponent();
            IsVisibleChanged += IsVisibleChangedHandler;
        }

        [Dependency]
        public IUnityContainer Container
        {
            set
            {
                (this as IHasDataContext).SetDataContext(value);
                string viewModelName = this.GetType().Name + "ViewModel";
                // If no registration named SettingsGeneralPageViewModel exists for type object,
                // DataContext is not assigned here.
                if (value.IsRegistered<object>(viewModelName))
                {
                    this.DataContext = value.Resolve<object>(viewModelName);
                }
            }
        }
    }
}
