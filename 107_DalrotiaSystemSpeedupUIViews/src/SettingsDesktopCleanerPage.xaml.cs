/*
 * Page whose data context comes from the injected Unity container, optionally replaced by a view
 * model registered under a name.
 */
using System.Windows.Controls;
using Dalrotia.SystemSpeedup.UI.Common;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.Views
{
    public partial class SettingsDesktopCleanerPage : IHasDataContext
    {
        public SettingsDesktopCleanerPage()
        {
            InitializeComponent();
        }
        
        [Dependency]
        public IUnityContainer Container
        {
            set
            {
                this.SetDataContext(value);

                // The key is the runtime type name plus "ViewModel". A matching object
                // registration is assigned after SetDataContext runs, so it takes precedence over
                // any data context set there.
                var vmKeyName = GetType().Name + "ViewModel";
                if (value.IsRegistered<object>(vmKeyName))
                {
                    DataContext = value.Resolve<object>(vmKeyName);
                }
            }
        }
    }
}
