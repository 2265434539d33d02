/*
 * Restore-points progress view with no logic of its own: the container Unity injects after
 * construction goes to SetDataContext to supply its data.
 */
using System.Windows.Controls;

using Dalrotia.SystemSpeedup.UI.Common;

using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.Views
{
    /// <summary>
    /// Interaction logic for WindowsRestorePointsProgress.xaml
    /// </summary>
    public partial class WindowsRestorePointsProgress : UserControl, IHasDataContext
    {
        [Dependency]
        public IUnityContainer Container { set { this.SetDataContext(value); } }
        public WindowsRestorePointsProgress()
        {
            InitializeComponent();
        }
    }
}
