/*
 * Privacy settings page that gets its view model from the injected Unity container and scrolls
 * back to the top each time it becomes visible. On injection it first applies the shared
 * SetDataContext helper. It then replaces that result when a registration named after the runtime
 * type exists.
 */
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.ViewModels;
using Microsoft.Practices.Unity;
using System.Windows;
using System.Windows.Controls;

namespace Dalrotia.SystemSpeedup.UI.Views.Pages.Settings.Pages
{
    public partial class SettingsPrivacyPage : UserControl, IHasDataContext
    {
        [Dependency]
        public IUnityContainer Container
        {
            set
            {
                this.SetDataContext(value);
                // GetType() gives the runtime type, so here the key is "SettingsPrivacyPage" +
                // "ViewModel" = "SettingsPrivacyPageViewModel".
                string key = this.GetType().Name + "ViewModel";
                if (value.IsRegistered<object>(key))
                {
                    this.DataContext = value.Resolve<object>(key, new ResolverOverride[0]);
                }
            }
        }

        /// <summary>
        /// Explicit interface member that forwards reads and writes to the control's own
        /// DataContext.
        /// </summary>
        object IHasDataContext.DataContext
        {
            get { return DataContext; }
            set { DataContext = value; }
        }

        private void IsVisibleChangedHandler(object sender, DependencyPropertyChangedEventArgs e)
        {
            // NewValue is true only when the page turns visible. Becoming hidden does not scroll.
            if ((bool)e.NewValue)
                this.ScrollViewer.ScrollToTop();
        }

        public SettingsPrivacyPage()
        {
            this.InitializeComponent();
            this.IsVisibleChanged += IsVisibleChangedHandler;
        }
    }
}
