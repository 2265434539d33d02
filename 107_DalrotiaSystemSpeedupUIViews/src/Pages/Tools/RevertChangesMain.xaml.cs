/*
 * Revert-changes page whose view model is set only by the shared SetDataContext helper when Unity
 * injects the container. The explicit IHasDataContext member exposes the control's DataContext
 * through that interface.
 */
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.ViewModels;
using Microsoft.Practices.Unity;
using System.Windows.Controls;

namespace Dalrotia.SystemSpeedup.UI.Views.Pages.Tools
{
    public partial class RevertChangesMain : UserControl, IHasDataContext
    {
        [Dependency]
        public IUnityContainer Container
        {
            set { this.SetDataContext(value); }
        }

        public RevertChangesMain()
        {
            InitializeComponent();
        }

        object IHasDataContext.DataContext
        {
            get { return DataContext; }
            set { DataContext = value; }
        }
    }
}
