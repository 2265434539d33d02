/*
 * Modal input dialog. Unity injects a container, which is passed to SetDataContext, and OK closes
 * the window with a true result. The entered value is not stored here, so callers read it from the
 * bound data context.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Dalrotia.Optimizer.UI.Common;
using Dalrotia.Optimizer.UI.ViewModels;
using Dalrotia.Optimizer.Infrastructure.Common.Log;
using Dalrotia.Optimizer.Infrastructure.Exception;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;
using System.Windows.Threading;

namespace Dalrotia.Optimizer.UI.Views
{
   /// <summary>
   /// Interaction logic for InputBoxDialog.xaml
   /// </summary>
   public partial class InputBoxDialog : Window, IShow, IHasDataContext, IHasOwner
   {
      /// <summary>
      /// Unity sets this after construction during resolution. There is no getter, and the
      /// container is only forwarded to SetDataContext.
      /// </summary>
      [Dependency]
      public IUnityContainer Container
      {
         set
         {
            this.SetDataContext(value);
         }
      }

      public InputBoxDialog()
      {
         InitializeComponent();
      }

      public void SetOwner(object owner)
      {
          // The as-cast turns a non-Window owner into null instead of throwing.
          Owner = owner as Window;
      }

      /// <summary>
      /// Only OK sets DialogResult. Closing any other way makes ShowDialog return false.
      /// </summary>
      private void OnOk(object sender, RoutedEventArgs e) => DialogResult = true;
   }
}
