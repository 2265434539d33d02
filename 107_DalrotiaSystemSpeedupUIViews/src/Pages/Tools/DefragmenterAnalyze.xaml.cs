/*
 * Hosts the defragmenter analysis view. When Unity injects its container, the setter passes it to
 * SetDataContext, and the explicit IHasDataContext property exposes the control's WPF DataContext
 * through that interface.
 */
using System.Windows;
using System.Windows.Controls;
using Dalrotia.SystemSpeedup.UI.Common;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.Views.Pages.Tools
{
    public partial class DefragmenterAnalyze : UserControl, IHasDataContext
    {
        [Dependency]
        // ReSharper disable once UnusedMember.Global
        // ReSharper disable once MemberCanBePrivate.Global
        // ReSharper disable once UnusedAutoPropertyAccessor.Global
        public IUnityContainer Container { set { this.SetDataContext(value); } }

        object IHasDataContext.DataContext { get { return DataContext; } set { DataContext = value; } }

        public DefragmenterAnalyze() { InitializeComponent(); }
    }
}
