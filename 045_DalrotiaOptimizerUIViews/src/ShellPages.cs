// The code of the main window's button bar (MainMenu, shown in its "ButtonBar" region by MainWindowViewModel)
// and of the system tools board it opens; no first-commit file gives either a view.
using System.Windows.Controls;
using Dalrotia.Optimizer.UI.Common;
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.UI.Views
{
    /// <summary>The main menu: its buttons are the main window view model's ShowPageCommand.</summary>
    public partial class MainMenu : UserControl
    {
        public MainMenu() { InitializeComponent(); }

        [Dependency]
        public IUnityContainer Container { set { DataContext = value.Resolve<object>("MainWindowViewModel"); } }
    }

    public partial class SystemToolsBoard : UserControl, IHasDataContext
    {
        public SystemToolsBoard() { InitializeComponent(); }

        [Dependency]
        public IUnityContainer Container { set { this.SetDataContext(value); } }
    }
}
