// The code of the pages that the view models switch to and the first commit has no view for (DashBoard,
// Scanning, Settings with its general tab, ProfileFineTunings, FileShredderChoose): like the other pages, the view
// model registered as the page's name plus "ViewModel" is its data context.
using System.Windows.Controls;
using Dalrotia.PrivacyPal.UI.Common;
using Microsoft.Practices.Unity;

namespace Dalrotia.PrivacyPal.UI.Views
{
    public partial class FileShredderChoose : UserControl, IHasDataContext
    {
        [Dependency]
        public IUnityContainer Container { set { this.SetDataContext(value); } }

        public FileShredderChoose() { InitializeComponent(); }
    }
}

namespace Dalrotia.PrivacyPal.UI.Views.Pages
{
    public partial class DashBoard : UserControl, IHasDataContext
    {
        [Dependency]
        public IUnityContainer Container { set { this.SetDataContext(value); } }

        public DashBoard() { InitializeComponent(); }
    }

    public partial class Scanning : UserControl, IHasDataContext
    {
        [Dependency]
        public IUnityContainer Container { set { this.SetDataContext(value); } }

        public Scanning() { InitializeComponent(); }
    }

    public partial class Settings : UserControl, IHasDataContext
    {
        [Dependency]
        public IUnityContainer Container { set { this.SetDataContext(value); } }

        public Settings() { InitializeComponent(); }
    }

    public partial class SettingsGeneralPage : UserControl, IHasDataContext
    {
        [Dependency]
        public IUnityContainer Container { set { this.SetDataContext(value); } }

        public SettingsGeneralPage() { InitializeComponent(); }

        /// <summary>A choice the user makes (not the binding's first value) runs the row's ChangeActiveItem.</summary>
        private void Combobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var box = (ComboBox)sender;
            if (e.RemovedItems.Count > 0 && (box.IsDropDownOpen || box.IsKeyboardFocusWithin))
                ((SettingsParameterComboboxInfo)box.DataContext).ChangeActiveItem.Execute(null);
        }
    }

    public partial class ProfileFineTunings : UserControl, IHasDataContext
    {
        [Dependency]
        public IUnityContainer Container { set { this.SetDataContext(value); } }

        public ProfileFineTunings() { InitializeComponent(); }
    }
}
