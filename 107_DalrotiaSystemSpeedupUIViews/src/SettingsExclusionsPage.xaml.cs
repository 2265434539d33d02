/*
 * Exclusions settings page that, once Unity injects its container, calls SetDataContext and then
 * looks up a view model registered under the page's type name plus ViewModel.
 */
using System.Windows.Controls;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.ViewModels;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.Views
{
    public partial class SettingsExclusionsPage : IHasDataContext
    {
        public SettingsExclusionsPage()
        {
            InitializeComponent();
        }

        [Dependency]
        public IUnityContainer Container
        {
            set
            {
                (this as IHasDataContext).SetDataContext(value);
                // GetType() gives the runtime type, so for this page the name is
                // "SettingsExclusionsPageViewModel".
                string viewModelName = this.GetType().Name + "ViewModel";
                if (value.IsRegistered<object>(viewModelName))
                {
                    this.DataContext = value.Resolve<object>(viewModelName);
                }
            }
        }
    }
}
