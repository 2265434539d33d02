/*
 * Hosts the backup and restore board. When Unity builds the board up, the injected Container
 * setter calls SetDataContext. If the container has no registration under this board's own view
 * model name, the setter then puts the backup and recovery tools view model into DataContext.
 */
using System.Windows.Controls;
using Dalrotia.SystemSpeedup.Infrastructure.Common.Logger;
using Dalrotia.SystemSpeedup.UI.Common;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.Views {
    public partial class BackupRestoreBoard : UserControl, IHasDataContext, ISetScrollPosition {
        [Dependency]
        public IUnityContainer Container {
            set {
                this.SetDataContext(value);
                // No view model stands under this board's name; the backup and recovery tools board's one holds its tools.
                if (!value.IsRegistered(typeof(object), "BackupRestoreBoardViewModel"))
                    this.DataContext = value.Resolve(typeof(object), "BackupRecoveryToolsBoardViewModel");
            }
        }

        public BackupRestoreBoard() {
            InitializeComponent();
        }

        /// <summary>
        /// Scrolls to the top unless previousView starts with one of the three prefixes; for
        /// example "RevertChanges..." keeps the current position. previousView must not be null,
        /// because StartsWith is called on it.
        /// </summary>
        public void ScrollToTop(string previousView) {
            if (!previousView.StartsWith("RevertChanges") && !previousView.StartsWith("WindowsRestorePoints") && !previousView.StartsWith("UpgradeNow")) {
                this.scrollView.ScrollToHome();
            }
        }
    }
}
