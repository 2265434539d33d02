/*
 * Code-behind for a view that gets its data context when Unity property injection hands the
 * container to the write-only Container setter.
 */
using Dalrotia.Optimizer.UI.Common;
using Microsoft.Practices.Unity;
using System.Windows.Controls;

namespace Dalrotia.Optimizer.UI.Views
{
  public partial class BootOptimizerHyperBoost : UserControl, IHasDataContext
  {
    /// <summary>
    /// This is setter-only and runs when Unity builds the object, passing the container to
    /// SetDataContext.
    /// </summary>
    [Dependency]
    public IUnityContainer Container
    {
      set { this.SetDataContext(value); }
    }

    public BootOptimizerHyperBoost()
    {
      InitializeComponent();
    }

    /// <summary>
    /// The explicit implementation exposes the control's WPF DataContext through IHasDataContext.
    /// </summary>
    object IHasDataContext.DataContext { get { return DataContext; } set { DataContext = value; } }
  }
}
