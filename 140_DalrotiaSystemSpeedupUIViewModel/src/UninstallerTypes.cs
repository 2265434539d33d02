// The uninstaller's list item and done page, which the confirm and progress pages use and no first-commit file declares.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    /// <summary>An installed application as the uninstaller pages show it, with the outcome of its run.</summary>
    public class ApplicationViewItem : ApplicationItem
    {
        public bool? OperationSuccessful { get; set; }
    }

    /// <summary>The uninstaller's last page: how many of the applications were uninstalled (repaired, modified).</summary>
    public class UninstallerDoneViewModel : ViewModel2
    {
        private List<ApplicationViewItem> _items;

        public bool IsRepair { get; set; }
        public bool IsModify { get; set; }

        public List<ApplicationViewItem> Items
        {
            get { return _items; }
            set { _items = value; Update(nameof(Items)); Update(nameof(SucceededCount)); Update(nameof(FailedCount)); }
        }

        public int SucceededCount => Items?.Count(i => i.OperationSuccessful == true) ?? 0;

        public int FailedCount => Items?.Count(i => i.OperationSuccessful != true) ?? 0;

        public ICommand DoneCommand => GetCommand("DoneCommand", () =>
            ((MainWindowViewModel)Container.Resolve<object>("MainWindowViewModel")).SetContentView("SystemToolsBoard", PanelAnimationInfo.Animation.Slide, PanelAnimationInfo.Direction.Left));
    }
}

namespace Dalrotia.SystemSpeedup.UI.Common.Messaging
{
    /// <summary>Tells the main window what its taskbar button's progress shows.</summary>
    public class WindowProgressMessage
    {
        public System.Windows.Shell.TaskbarItemProgressState ProgressState { get; set; }
        public double ProgressValue { get; set; }
    }
}
