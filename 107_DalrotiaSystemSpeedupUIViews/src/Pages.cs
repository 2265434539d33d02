// The code of the written pages (the pages the view models open that no first-commit file gives a view).
// A page takes the view model registered under its name plus "ViewModel", as the first-commit views do; the module
// registers each under its type name. The category results show the results page's view model; the browsers tab
// shows inside the exclusions page and binds to its view model; the scanner and real-time optimizer tabs have none.
using System.Windows;
using System.Windows.Controls;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.ViewModels;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.Views
{
    public partial class BootOptimizerStartPage : UserControl, IHasDataContext
    {
        /// <summary>
        /// InitializeComponent builds the tree declared in XAML. Unity runs this parameterless
        /// constructor first and only sets Container afterwards, so the page's bindings start with
        /// no DataContext and update once it is assigned.
        /// </summary>
        public BootOptimizerStartPage() { InitializeComponent(); }

        /// <summary>
        /// This is a write-only injection point. Unity's Dependency attribute makes the container
        /// set this property to itself while building the page, and the setter passes the container
        /// to SetDataContext. A page created with plain new, outside the container, never gets a
        /// view model.
        /// </summary>
        [Dependency]
        public IUnityContainer Container { set { this.SetDataContext(value); } }
    }

    public partial class Dashboard : UserControl, IHasDataContext
    {
        public Dashboard() { InitializeComponent(); }

        [Dependency]
        public IUnityContainer Container { set { this.SetDataContext(value); } }
    }

    public partial class Optimization : UserControl, IHasDataContext
    {
        public Optimization() { InitializeComponent(); }

        [Dependency]
        public IUnityContainer Container { set { this.SetDataContext(value); } }
    }

    public partial class Scanning : UserControl, IHasDataContext
    {
        public Scanning() { InitializeComponent(); }

        [Dependency]
        public IUnityContainer Container { set { this.SetDataContext(value); } }
    }

    public partial class DefragmenterMain : UserControl, IHasDataContext
    {
        public DefragmenterMain() { InitializeComponent(); }

        [Dependency]
        public IUnityContainer Container { set { this.SetDataContext(value); } }
    }

    public partial class DefragmenterSelectDrives : UserControl, IHasDataContext
    {
        public DefragmenterSelectDrives() { InitializeComponent(); }

        [Dependency]
        public IUnityContainer Container { set { this.SetDataContext(value); } }
    }

    public partial class DefragmenterDefragDrives : UserControl, IHasDataContext
    {
        public DefragmenterDefragDrives() { InitializeComponent(); }

        [Dependency]
        public IUnityContainer Container { set { this.SetDataContext(value); } }
    }

    public partial class DiskToolsBoard : UserControl, IHasDataContext
    {
        public DiskToolsBoard() { InitializeComponent(); }

        [Dependency]
        public IUnityContainer Container { set { this.SetDataContext(value); } }
    }

    public partial class DiskToolsBoardProxy : UserControl, IHasDataContext
    {
        public DiskToolsBoardProxy() { InitializeComponent(); }

        [Dependency]
        public IUnityContainer Container { set { this.SetDataContext(value); } }
    }

    public partial class DiskToolsBoardDiskOptimizer : UserControl, IHasDataContext
    {
        public DiskToolsBoardDiskOptimizer() { InitializeComponent(); }

        [Dependency]
        public IUnityContainer Container { set { this.SetDataContext(value); } }
    }

    public partial class FileShredderMain : UserControl, IHasDataContext
    {
        public FileShredderMain() { InitializeComponent(); }

        [Dependency]
        public IUnityContainer Container { set { this.SetDataContext(value); } }
    }

    public partial class ShreddingBoard : UserControl, IHasDataContext
    {
        public ShreddingBoard() { InitializeComponent(); }

        [Dependency]
        public IUnityContainer Container { set { this.SetDataContext(value); } }
    }

    public partial class SystemToolsBoard : UserControl, IHasDataContext
    {
        public SystemToolsBoard() { InitializeComponent(); }

        [Dependency]
        public IUnityContainer Container { set { this.SetDataContext(value); } }
    }

    public partial class SettingsStartupPage : UserControl, IHasDataContext
    {
        public SettingsStartupPage() { InitializeComponent(); }

        [Dependency]
        public IUnityContainer Container { set { this.SetDataContext(value); } }
    }

    public partial class SettingsFileSearchPage : UserControl, IHasDataContext
    {
        public SettingsFileSearchPage() { InitializeComponent(); }

        [Dependency]
        public IUnityContainer Container { set { this.SetDataContext(value); } }
    }

    public partial class CategoryResults : UserControl, IHasDataContext
    {
        public CategoryResults() { InitializeComponent(); }

        /// <summary>
        /// Unlike the other pages, this one resolves a fixed registration name instead of one
        /// derived from its own type. The IsRegistered check means DataContext is assigned only
        /// when that registration exists; otherwise the page keeps the DataContext it inherits from
        /// its parent element.
        /// </summary>
        [Dependency]
        public IUnityContainer Container { set { if (value.IsRegistered<object>("ScannerResultsViewModel")) DataContext = value.Resolve<object>("ScannerResultsViewModel"); } }
    }

    public partial class SettingsScannerPage : UserControl, IHasDataContext
    {
        public SettingsScannerPage() { InitializeComponent(); }

        [Dependency]
        public IUnityContainer Container { set { this.SetDataContext(value); } }
    }

    public partial class SettingsRealTimeOptimizerPage : UserControl, IHasDataContext
    {
        public SettingsRealTimeOptimizerPage() { InitializeComponent(); }

        [Dependency]
        public IUnityContainer Container { set { this.SetDataContext(value); } }
    }

    public partial class SettingsPrivacyBrowsersTab : UserControl
    {
        /// <summary>
        /// This tab has no Container property, so Unity injects nothing into it. Its bindings run
        /// against whatever DataContext WPF passes down from the element that hosts it.
        /// </summary>
        public SettingsPrivacyBrowsersTab() { InitializeComponent(); }
    }

    /// <summary>The harmful-items confirmation (DialogService shows it with its view model): Yes confirms, No or closing refuses.</summary>
    public partial class HarmfullItemsConfirmationDialog : Window
    {
        public HarmfullItemsConfirmationDialog() { InitializeComponent(); }

        /// <summary>
        /// This is a routed-event handler whose DataContext must be a
        /// HarmfullItemsConfirmationDialogViewModel. With any other object the cast throws
        /// InvalidCastException, and with null it throws NullReferenceException.
        /// </summary>
        private void OnYes(object sender, RoutedEventArgs e)
        {
            ((HarmfullItemsConfirmationDialogViewModel)DataContext).Result = UI.Common.MessageBoxResult.Yes;
            // Setting DialogResult on a window opened with ShowDialog closes it and makes
            // ShowDialog return true. Result is written first, so the caller can read it as soon
            // as ShowDialog returns.
            DialogResult = true;
        }
    }
}
