/*
 * Code-behind for a view whose data context is assigned through SetDataContext once Unity injects
 * the container.
 */
using Dalrotia.Optimizer.UI.Common;
using Microsoft.Practices.Unity;
using System.Windows.Controls;

namespace Dalrotia.Optimizer.UI.Views
{
  public partial class DefragmenterDone : UserControl, IHasDataContext
  {
    [Dependency]
    public IUnityContainer Container
    {
      set { this.SetDataContext(value); }
    }

    public DefragmenterDone()
    {
      InitializeComponent();
    }

    /// <summary>
    /// The explicit implementation lets IHasDataContext callers read and write the WPF DataContext.
    /// </summary>
    object IHasDataContext.DataContext { get { return DataContext; } set { DataContext = value; } }
  }
}
