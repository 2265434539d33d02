/*
 * A dialog view whose only behaviour is loading its XAML and passing the Unity-injected container
 * to SetDataContext.
 */
using System.Windows.Controls;
using Dalrotia.Optimizer.UI.Common;
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.UI.Views.Windows
{
	public partial class CloseBrowsersDialog : UserControl, IHasDataContext
	{
		public CloseBrowsersDialog()
		{
			this.InitializeComponent();
		}

		[Dependency]
		public IUnityContainer Container
		{
			set { this.SetDataContext(value); }
		}
	}
}
