using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Dalrotia.SystemSpeedup.UI.Common;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.Views
{
	public partial class SettingsSystemCarePage : UserControl, IHasDataContext
	{
        /// <summary>
        /// This property should be set BEFORE the view is initialized, that's why we connect it to the data context in the setter
        /// </summary>
        [Dependency]
        public IUnityContainer Container
        {
            // Set by Unity property injection; it must run before the view is shown so the data
            // context is in place first.
            set
            {
                this.SetDataContext(value);
                // The view model is found by naming convention: this page resolves
                // "SettingsSystemCarePageViewModel" when registered, else the earlier context
                // stays.
                var viewModelName = this.GetType().Name + "ViewModel";
                if (value.IsRegistered<object>(viewModelName))
                {
                    this.DataContext = value.Resolve<object>(viewModelName);
                }
            }
        }

        #region Scroll to top when the vies is shown

        // Scroll to top on Tabs change
        private void IsVisibleChangedHandler(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Runs only on becoming visible, so returning to the tab starts at the top.
            if ((bool)e.NewValue)
            {
                this.ScrollViewer.ScrollToTop();
            }
        }
        #endregion
        public SettingsSystemCarePage()
        {
            this.InitializeComponent();

            // Scroll to top on Tabs change
            IsVisibleChanged += IsVisibleChangedHandler;
        }
    }
}
