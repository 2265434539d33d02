/*
 * Registry exclusions settings page. It takes its view model from the Unity container by a fixed
 * registration name once Unity injects the container.
 */
using Dalrotia.SystemSpeedup.UI.ViewModels;
using Microsoft.Practices.Unity;
using System.Windows.Controls;

namespace Dalrotia.SystemSpeedup.UI.Views.Pages.Settings.Pages
{
    public partial class SettingsExclusionRegistryPage : UserControl
    {
        [Dependency]
        public IUnityContainer Container
        {
            // Unity calls this setter after construction. If nothing is registered under the key,
            // DataContext keeps its previous value.
            set
            {
                string key = "SettingsExclusionsPageViewModel";
                if (value.IsRegistered<object>(key))
                {
                    this.DataContext = value.Resolve<object>(key, new ResolverOverride[0]);
                }
            }
        }

        public SettingsExclusionRegistryPage()
        {
            this.InitializeComponent();
        }
    }
}
