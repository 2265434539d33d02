/*
 * Code-behind for a view whose data context is set when Unity injects the container into the
 * Container property.
 */
using Dalrotia.Optimizer.UI.Common;
using Microsoft.Practices.Unity;
using System.Windows.Controls;

namespace Dalrotia.Optimizer.UI.Views
{
  public partial class OneClickFixNoData : UserControl, IHasDataContext
  {
    [Dependency]
    public IUnityContainer Container
    {
      // This runs only through Unity's [Dependency] injection, because the property has no getter.
      set { this.SetDataContext(value); }
    }

    public OneClickFixNoData()
    {
      InitializeComponent();
    }

    object IHasDataContext.DataContext { get { return DataContext; } set { DataContext = value; } }
  }
}
