/*
 * Defragmenter tool page that loads its XAML and gets its data context from a Unity container that
 * is injected through the IHasDataContext contract.
 */
namespace Dalrotia.SystemSpeedup.UI.Views.Pages.Tools
{
    using System.Windows.Controls;
    using Dalrotia.SystemSpeedup.UI.Common;
    using Microsoft.Practices.Unity;

    /// <summary>
    /// Interaction logic for DefragmenterOptimize.xaml
    /// </summary>
    public partial class DefragmenterOptimize : UserControl, IHasDataContext
    {
        [Dependency]
        public IUnityContainer Container
        {
            // The container is not stored; it is passed straight to SetDataContext.
            set { this.SetDataContext(value); }
        }

        public DefragmenterOptimize()
        {
            this.InitializeComponent();
        }
    }
}
