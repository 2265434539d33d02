// The code of the pages the view models open that no first-commit file gives a view.
// A page takes the view model registered under its name plus "ViewModel", as the first-commit views do; the
// exclusion tabs show inside the exclusions page and bind to its view model.
using System.Windows.Controls;
using Dalrotia.Optimizer.UI.Common;
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.UI.Views
{
    public partial class AdvancedCleaner : UserControl, IHasDataContext
    {
        /// <summary>
        /// Unity runs this constructor before injecting properties, so the controls built by
        /// InitializeComponent exist when the Container setter runs.
        /// </summary>
        public AdvancedCleaner() { InitializeComponent(); }

        /// <summary>
        /// Write-only: Unity's property injection calls the setter after construction and the value
        /// goes straight to SetDataContext, with no field kept here; a view made with new alone
        /// gets no data context from this code.
        /// </summary>
        [Dependency]
        public IUnityContainer Container { set { this.SetDataContext(value); } }
    }

    public partial class AdvancedCleanerResults : UserControl, IHasDataContext
    {
        /// <summary>
        /// Same order as the page above: the markup loads in the constructor, the data context
        /// arrives with the injected container.
        /// </summary>
        public AdvancedCleanerResults() { InitializeComponent(); }

        [Dependency]
        public IUnityContainer Container { set { this.SetDataContext(value); } }
    }

    public partial class AdvancedCleanerDone : UserControl, IHasDataContext
    {
        public AdvancedCleanerDone() { InitializeComponent(); }

        [Dependency]
        public IUnityContainer Container { set { this.SetDataContext(value); } }
    }

    public partial class CleanerScanning : UserControl, IHasDataContext
    {
        /// <summary>
        /// The constructor only loads the markup; bindings have no source until Unity injects the
        /// container.
        /// </summary>
        public CleanerScanning() { InitializeComponent(); }

        [Dependency]
        public IUnityContainer Container { set { this.SetDataContext(value); } }
    }

    public partial class CleanerOptimizing : UserControl, IHasDataContext
    {
        public CleanerOptimizing() { InitializeComponent(); }

        [Dependency]
        public IUnityContainer Container { set { this.SetDataContext(value); } }
    }

    public partial class BootOptimizer : UserControl, IHasDataContext
    {
        /// <summary>
        /// Built and bound the same way; nothing in this class touches its view model directly.
        /// </summary>
        public BootOptimizer() { InitializeComponent(); }

        [Dependency]
        public IUnityContainer Container { set { this.SetDataContext(value); } }
    }

    public partial class BootOptimizerScanning : UserControl, IHasDataContext
    {
        public BootOptimizerScanning() { InitializeComponent(); }

        [Dependency]
        public IUnityContainer Container { set { this.SetDataContext(value); } }
    }

    public partial class BootOptimizerProgress : UserControl, IHasDataContext
    {
        public BootOptimizerProgress() { InitializeComponent(); }

        [Dependency]
        public IUnityContainer Container { set { this.SetDataContext(value); } }
    }

    public partial class BootOptimizerRestarts : UserControl, IHasDataContext
    {
        public BootOptimizerRestarts() { InitializeComponent(); }

        [Dependency]
        public IUnityContainer Container { set { this.SetDataContext(value); } }
    }

    public partial class DiskToolsBoardProxy : UserControl, IHasDataContext
    {
        /// <summary>
        /// This view also takes its data context from the injected container, never from its markup
        /// loading.
        /// </summary>
        public DiskToolsBoardProxy() { InitializeComponent(); }

        [Dependency]
        public IUnityContainer Container { set { this.SetDataContext(value); } }
    }

    public partial class DiskToolsBoard : UserControl, IHasDataContext
    {
        public DiskToolsBoard() { InitializeComponent(); }

        [Dependency]
        public IUnityContainer Container { set { this.SetDataContext(value); } }
    }

    public partial class DiskToolsBoardDiskOptimizer : UserControl, IHasDataContext
    {
        public DiskToolsBoardDiskOptimizer() { InitializeComponent(); }

        [Dependency]
        public IUnityContainer Container { set { this.SetDataContext(value); } }
    }

    public partial class DefragmenterMain : UserControl, IHasDataContext
    {
        /// <summary>
        /// Unity must build this view for the Container setter to run; otherwise its bindings stay
        /// without a source.
        /// </summary>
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

    public partial class DefragmenterAnalyze : UserControl, IHasDataContext
    {
        public DefragmenterAnalyze() { InitializeComponent(); }

        [Dependency]
        public IUnityContainer Container { set { this.SetDataContext(value); } }
    }

    public partial class DefragmenterDefragDrives : UserControl, IHasDataContext
    {
        public DefragmenterDefragDrives() { InitializeComponent(); }

        [Dependency]
        public IUnityContainer Container { set { this.SetDataContext(value); } }
    }

    public partial class Shredder : UserControl, IHasDataContext
    {
        /// <summary>
        /// The injected container gives this page its data context; the class adds no other logic.
        /// </summary>
        public Shredder() { InitializeComponent(); }

        [Dependency]
        public IUnityContainer Container { set { this.SetDataContext(value); } }
    }

    public partial class DetailedResultsList : UserControl, IHasDataContext
    {
        /// <summary>
        /// Like the pages above, the data context is set once, when the container is injected.
        /// </summary>
        public DetailedResultsList() { InitializeComponent(); }

        [Dependency]
        public IUnityContainer Container { set { this.SetDataContext(value); } }
    }

    public partial class ActivateOnWatch : UserControl, IHasDataContext
    {
        public ActivateOnWatch() { InitializeComponent(); }

        [Dependency]
        public IUnityContainer Container { set { this.SetDataContext(value); } }
    }

    public partial class SmartStatusViewer : UserControl, IHasDataContext
    {
        /// <summary>
        /// The constructor loads the markup; the container setter then binds the view.
        /// </summary>
        public SmartStatusViewer() { InitializeComponent(); }

        [Dependency]
        public IUnityContainer Container { set { this.SetDataContext(value); } }
    }

    public partial class SettingsSystemCarePage : UserControl, IHasDataContext
    {
        /// <summary>
        /// Settings pages follow the same pattern: markup in the constructor, data context from the
        /// injected container.
        /// </summary>
        public SettingsSystemCarePage() { InitializeComponent(); }

        [Dependency]
        public IUnityContainer Container { set { this.SetDataContext(value); } }
    }

    public partial class SettingsDesktopCleanerPage : UserControl, IHasDataContext
    {
        public SettingsDesktopCleanerPage() { InitializeComponent(); }

        [Dependency]
        public IUnityContainer Container { set { this.SetDataContext(value); } }
    }

    public partial class SettingsExclusionsFileFolderPage : UserControl
    {
        /// <summary>
        /// No Container property and no IHasDataContext, so nothing in this class sets a
        /// DataContext and WPF gives the tab the one inherited from the element that hosts it.
        /// </summary>
        public SettingsExclusionsFileFolderPage() { InitializeComponent(); }
    }

    public partial class SettingsExclusionRegistryPage : UserControl
    {
        /// <summary>
        /// Only loads its markup; the data context comes from the hosting element.
        /// </summary>
        public SettingsExclusionRegistryPage() { InitializeComponent(); }
    }

    public partial class SettingsExclusionCookiesPage : UserControl
    {
        public SettingsExclusionCookiesPage() { InitializeComponent(); }
    }

    public partial class SettingsExclusionsBootPage : UserControl
    {
        /// <summary>
        /// Also sets no data context of its own and relies on the inherited one.
        /// </summary>
        public SettingsExclusionsBootPage() { InitializeComponent(); }
    }

    public partial class SettingsPrivacyBrowsersTab : UserControl
    {
        /// <summary>
        /// Like the exclusion tabs, this tab only loads its markup and inherits its data context.
        /// </summary>
        public SettingsPrivacyBrowsersTab() { InitializeComponent(); }
    }
}
