/*
 * Settings page control that loads its XAML and, when Unity injects a container through the
 * write-only property, takes its view model from that container.
 */
namespace Dalrotia.SystemSpeedup.UI.Views.Pages.Settings.Pages
{
    using System.Windows.Controls;
    using Microsoft.Practices.Unity;

    /// <summary>
    /// Interaction logic for SettingsExclusionCookiesPage.xaml
    /// </summary>
    public partial class SettingsExclusionCookiesPage : UserControl
    {
        [Dependency]
        public IUnityContainer Container
        {
            set
            {
                const string settingsExclusionsPageViewModel = "SettingsExclusionsPageViewModel";
                // The resolve is guarded, so a missing named registration just leaves DataContext
                // as it was.
                if (value.IsRegistered<object>(settingsExclusionsPageViewModel))
                {
                    this.DataContext = value.Resolve<object>(settingsExclusionsPageViewModel);
                }
            }
        }

        public SettingsExclusionCookiesPage()
        {
            this.InitializeComponent();
        }
    }
}
