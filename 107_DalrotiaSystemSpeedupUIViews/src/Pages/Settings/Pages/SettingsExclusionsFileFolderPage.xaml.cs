/*
 * File and folder exclusions settings page. It asks the container for the same named view model
 * registration as the registry exclusions page.
 */
using Dalrotia.SystemSpeedup.UI.ViewModels;
using Microsoft.Practices.Unity;
using System.Windows.Controls;

namespace Dalrotia.SystemSpeedup.UI.Views.Pages.Settings.Pages
{
    public partial class SettingsExclusionsFileFolderPage : UserControl
    {
        [Dependency]
        public IUnityContainer Container
        {
            // If the key is not registered, this setter leaves DataContext unchanged.
            set
            {
                string key = "SettingsExclusionsPageViewModel";
                if (value.IsRegistered<object>(key))
                {
                    this.DataContext = value.Resolve<object>(key, new ResolverOverride[0]);
                }
            }
        }

        public SettingsExclusionsFileFolderPage()
        {
            this.InitializeComponent();
        }
    }
}
