/*
 * Code-behind for the uninstall completion view. It follows the same pattern as the confirmation
 * view: the injected container sets the data context, and IHasDataContext forwards to DataContext.
 */
using System.Windows.Controls;
using Dalrotia.SystemSpeedup.UI.Common;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.Views
{
    /// <summary>
    /// Interaction logic for UnInstallerDone.xaml
    /// </summary>
    public partial class UninstallerDone : UserControl, IHasDataContext
    {
        [Dependency]
        public IUnityContainer Container
        {
            // Write-only; Unity sets it by property injection after construction.
            set { this.SetDataContext(value); }
        }

        public UninstallerDone()
        {
            InitializeComponent();
        }

        #region IHasDataContext

        object IHasDataContext.DataContext
        {
            get
            {
                return this.DataContext;
            }
            set
            {
                this.DataContext = value;
            }
        }

        #endregion
    }
}
