/*
 * Hosts the file-shredder progress view. Unity injects its container through a write-only setter
 * that calls SetDataContext, and the explicit IHasDataContext property reads and writes the
 * control's WPF DataContext.
 */
using Dalrotia.SystemSpeedup.UI.Common;
using Microsoft.Practices.Unity;
using System.Windows.Controls;

namespace Dalrotia.SystemSpeedup.UI.Views.Pages.Tools
{
    public partial class FileShredderProgress : UserControl, IHasDataContext
    {
        [Dependency]
        // ReSharper disable once UnusedMember.Global
        // ReSharper disable once MemberCanBePrivate.Global
        // ReSharper disable once UnusedAutoPropertyAccessor.Global
        public IUnityContainer Container { set { this.SetDataContext(value); } }

        object IHasDataContext.DataContext { get { return DataContext; } set { DataContext = value; } }

        public FileShredderProgress() { InitializeComponent(); }
    }
}
