/*
 * A view that does nothing beyond loading its XAML and, once Unity injects the container, passing
 * it to SetDataContext.
 */
using System.Windows.Controls;
using Dalrotia.Optimizer.UI.Common;
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.UI.Views
{
	public partial class Settings : UserControl, IHasDataContext
	{
		[Dependency]
		public IUnityContainer Container
		{
			set { this.SetDataContext(value); }
		}

		public Settings()
		{
			this.InitializeComponent();
		}
	}
}
